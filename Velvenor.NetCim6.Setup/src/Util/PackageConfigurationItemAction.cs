/*
 * Action to take on a package, with Unknown as the default zero value.
 */
namespace Velvenor.NetCim6.Setup.Util
{
    public enum PackageConfigurationItemAction
    {
        Unknown,
        Present,
        Repair,
        Absent
    }
}
