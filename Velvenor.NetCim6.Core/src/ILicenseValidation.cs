using Velvenor.NetCim6.Common.Permission;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// All restrictions allready count towards the returned limits.
    /// So all restrictions are added to the limits.
    /// </summary>
    internal interface ILicenseLimitValidation
    {
        /// <summary>
        /// Counts requested additions against the licence limit for hosts.
        /// </summary>
        void AssertAddingHostsIsAllowed(int numberOfHostsToAdd);
        /// <summary>
        /// Same check as for hosts, applied to content servers.
        /// </summary>
        void AssertAddingContentServersIsAllowed(int numberOfContentServersToAdd);
    }

    /// <summary>
    /// Adds a full licence check to the limit checks.
    /// </summary>
    internal interface ILicenseValidation : ILicenseLimitValidation
    {
        void Validate();
    }
}
