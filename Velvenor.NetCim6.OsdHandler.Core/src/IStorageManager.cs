/*
 * Contract for persisting deployment state under a settable root path: the current deployment job,
 * which sequences to rebuild, marks of completed sequences, and a map from int to bool read back
 * as sequence states.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IStorageManager
    {
        void SetRootPath(string path);

        DeploymentJob GetCurrentDeploymentJob();

        void SetDeploymentJob(DeploymentJob deploymentJob, IEnumerable<DeploymentSequenceConfig> sequencesToRebuild);

        void SetDeploymentSequenceCompleted(DeploymentSequenceConfig sequence);

        IDictionary<int, bool> GetDeploymentSequenceStates();
    }
}
