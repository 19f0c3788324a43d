/*
 * Reads license information and returns it as a LicenseInfo.
 */
using Velvenor.NetCim6.Common.Licensing;

namespace Velvenor.NetCim6.Core
{
    internal interface ILicenseInfoReader
    {
        LicenseInfo ReadLicense();
    }
}
