/*
 * Two processor architecture values, with x64 as the zero default.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public enum ComputerArchitecture
    {
        x64 = 0,
        x86 = 1
    }
}
