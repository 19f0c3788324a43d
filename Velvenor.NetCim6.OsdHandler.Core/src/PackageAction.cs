/*
 * Three package actions, with Add as the zero value.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public enum PackageAction
    {
        Add,
        Update,
        Delete
    }
}
