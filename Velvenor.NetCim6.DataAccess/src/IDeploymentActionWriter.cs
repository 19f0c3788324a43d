using System.Collections.Generic;
using Velvenor.NetCim6.Common.DeploymentActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for deployment actions; each action is linked to a package.
    /// </summary>
    public interface IDeploymentActionWriter
    {
        int AddDeploymentAction(IDeploymentActionAttributes attributes, string packageID);
        bool UpdateDeploymentAction(int id, IDeploymentActionAttributes attributes);
        void DeleteDeploymentAction(IEnumerable<int> ids, out List<string> packageIDs);
    }
}
