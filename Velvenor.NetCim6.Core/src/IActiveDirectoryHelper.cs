using System.Collections.Generic;
using Velvenor.NetCim6.Common.Permission;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Provides an interface for accessing the Active Directory of the domain in which the local server engine computer is hosted.
    /// </summary>
    internal interface IActiveDirectoryHelper
    {
        /// <summary>
        /// Validates the specified account name against the Active Directory in which the local server engine computer is hosted.
        /// </summary>
        /// <param name="name">The account name to validate.</param>
        /// <returns>
        /// An <see cref="Account" /> instance containing additional information about the specified account if successfully validated, otherwise <c>null</c>.
        /// </returns>
        Account CheckAccountName(string name);

        /// <summary>
        /// Finds the specified account in the Active Directory in which the local server engine computer is hosted.
        /// </summary>
        /// <param name="sid">The SID of the account to find.</param>
        /// <returns>
        /// An <see cref="Account" /> instance containing information about the specified account if found, otherwise <c>null</c>.
        /// </returns>
        Account FindAccountBySid(string sid);

        /// <summary>
        /// Finds the specified accounts in the Active Directory in which the local server engine computer is hosted.
        /// </summary>
        /// <param name="sids">The SIDs of the accounts to find.</param>
        /// <returns>
        /// An enumerable list containing information about the specified accounts if found, otherwise an empty enumerable list.
        /// </returns>
        IEnumerable<Account> FindAccountsBySids(IEnumerable<string> sids);

        /// <summary>
        /// Finds accounts in the Active Directory in which the local server engine computer is hosted based on the specified search value.
        /// </summary>
        /// <param name="searchValue">A string contained in name, logon name, or description of the accounts to find.</param>
        /// <param name="resultLimit">The maximum number of accounts to return.</param>
        /// <returns>
        /// A list of accounts matching the specified search value.
        /// </returns>
        IEnumerable<Account> FindAccounts(string searchValue, int resultLimit);
    }
}
