/*
 * Detected install state of a package, including whether an older or newer version was found.
 */
namespace Velvenor.NetCim6.Setup.Util
{
    public enum PackageConfigurationItemState
    {
        Unknown,
        Installed,
        Older,
        Newer,
        NotInstalled
    }
}
