/*
 * Contract for an initialization step that receives a registry helper and the current execution
 * context.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IInit
    {
        void Init(IWindowsRegistryHelper windowsRegistryHelper, ExecContext execContext);
    }
}
