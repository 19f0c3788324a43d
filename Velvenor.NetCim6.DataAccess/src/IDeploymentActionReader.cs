/*
 * Declares the read side that DeploymentActionDataAccess implements: paged listing, lookup by ID,
 * existence checks and a name uniqueness check.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for deployment actions.
    /// </summary>
    public interface IDeploymentActionReader
    {
        ListResult<DeploymentAction> ListDeploymentActions(DeploymentActionFilter filter = null, IEnumerable<OrderDefinition<DeploymentActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        DeploymentAction GetDeploymentAction(int id);
        /// <summary>
        /// DeploymentActionDataAccess implements the single-ID check by calling the batch check
        /// with one ID.
        /// </summary>
        bool DeploymentActionExists(int id);
        bool DeploymentActionsExist(IEnumerable<int> ids, out ICollection<int> unknownDeploymentActionIDs);
        bool DeploymentActionNameExists(string name, int? idToExclude = null);
    }
}
