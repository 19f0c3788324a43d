/*
 * Enforces the licence. Validate checks validity, version and the current counts, while the two
 * Assert methods check whether adding more hosts or content servers would exceed the licensed
 * numbers.
 */
using System;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Checks the licence against this build's version and the numbers of all hosts and content
    /// servers. Validate reports a failure as a NetCimLicensingException whose message is the error
    /// code; the limit checks report theirs as a NetCimBusinessException.
    /// </summary>
    internal class LicenseValidation : ILicenseValidation
    {
        private readonly LicenseInfo licenseInfo;
        private readonly IRuntimePermissionReader runtimePermissionReader;
        private readonly IContentServerReader contentServerReader;

        public LicenseValidation(LicenseInfo licenseInfo, IRuntimePermissionReader runtimePermissionReader, IContentServerReader contentServerReader)
        {
            // All three dependencies are required, so a null one fails at construction rather than
            // at the first check.
            if (licenseInfo == null)
                throw new ArgumentNullException("licenseInfo");

            if (runtimePermissionReader == null)
                throw new ArgumentNullException("runtimePermissionReader");

            if (contentServerReader == null)
                throw new ArgumentNullException("contentServerReader");

            this.licenseInfo = licenseInfo;
            this.runtimePermissionReader = runtimePermissionReader;
            this.contentServerReader = contentServerReader;
        }

        /// <summary>
        /// The checks run in order and the first failure throws, so an expired licence reports
        /// LicenseExpired even when the limits are also exceeded.
        /// </summary>
        public void Validate()
        {
            if (!licenseInfo.IsValid)
                throw new NetCimLicensingException(ErrorCode.LicenseExpired);

            // A licence serves the minor versions up to its own within its major version.
            var version = typeof(LicenseValidation).Assembly.GetName().Version;
            // Example: a 6.3 licence accepts builds 6.0 to 6.3 but not 6.4 or 7.0.
            if (licenseInfo.MajorVersionNumber != version.Major || licenseInfo.MinorVersionNumber < version.Minor)
                throw new NetCimLicensingException(ErrorCode.LicenseNotValidForVersion);

            // The test is strictly greater, so a count equal to the licensed number still passes.
            if (runtimePermissionReader.GetHostCount() > licenseInfo.NumHosts)
                throw new NetCimLicensingException(ErrorCode.LicensedNumberOfHostsExceeded);

            if (GetContentServerCount() > licenseInfo.NumContentServers)
                throw new NetCimLicensingException(ErrorCode.LicensedNumberOfContentServersExceeded);
        }

        public void AssertAddingHostsIsAllowed(int numberOfHostsToAdd)
        {
            // The long cast keeps the sum from overflowing int. Example: 95 hosts plus 10 against
            // a limit of 100 throws, while 95 plus 5 passes.
            if ((long)runtimePermissionReader.GetHostCount() + numberOfHostsToAdd > licenseInfo.NumHosts)
                throw new NetCimBusinessException(ErrorCode.LicensedNumberOfHostsExceeded);
        }

        public void AssertAddingContentServersIsAllowed(int numberOfContentServersToAdd)
        {
            if ((long)GetContentServerCount() + numberOfContentServersToAdd > licenseInfo.NumContentServers)
                throw new NetCimBusinessException(ErrorCode.LicensedNumberOfContentServersExceeded);
        }

        /// <summary>
        /// Only NumItemsTotal, the count before paging, is used; the returned items are ignored.
        /// </summary>
        private int GetContentServerCount()
        {
            return contentServerReader.ListContentServers(runtimePermissionReader, null, null, 0, 1).NumItemsTotal;
        }
    }
}
