using System;
using Velvenor.NetCim6.Common.Licensing;

namespace Velvenor.NetCim6.Core.Licensing
{
    /// <summary>
    /// Serves the licence information it was given at construction; it never reloads it.
    /// </summary>
    internal class LicenseManager : ILicenseManager
    {
        private readonly LicenseInfo licenseInfo;

        public LicenseManager(LicenseInfo licenseInfo)
        {
            if (licenseInfo == null)
                throw new ArgumentNullException("licenseInfo");

            this.licenseInfo = licenseInfo;
        }

        /// <summary>
        /// Returns an object containing information about the current license.
        /// </summary>
        /// <returns>
        /// A <see cref="LicenseInfo" /> instance with information about the current license.
        /// </returns>
        public LicenseInfo GetLicenseInfo()
        {
            // The same instance is returned on every call.
            return licenseInfo;
        }
    }
}
