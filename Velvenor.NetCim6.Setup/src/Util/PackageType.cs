/*
 * Installer file kinds, with Unknown as the zero default for unset values.
 */
namespace Velvenor.NetCim6.Setup.Util
{
    public enum PackageType
    {
        Unknown,
        Exe,
        Msi,
        Msu,
        Msp
    }
}
