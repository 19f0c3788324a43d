using Velvenor.NetCim6.Common.DeploymentSequenceManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for deployment sequences with their variables and actions.
    /// </summary>
    public interface IDeploymentSequenceWriter
    {
        int AddDeploymentSequence(IDeploymentSequenceAttributes attributes);
        bool UpdateDeploymentSequence(int id, IDeploymentSequenceAttributes attributes);
        void DeleteDeploymentSequence(int id);
    }
}
