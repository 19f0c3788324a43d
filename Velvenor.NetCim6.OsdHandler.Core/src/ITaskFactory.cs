/*
 * Contract building task lists for four cases: full deployment, an update deployment that compares
 * the current and new jobs using sequence states, rapid recovery of chosen sequences, and a boot
 * image update.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface ITaskFactory
    {
        List<AbstractTask> CreateFullDeploymentTasks(DeploymentJob newDeploymentJob, PackageAnalyseResult packageAnalyseResult);

        List<AbstractTask> CreateUpdateDeploymentTasks(DeploymentJob currentDeploymentJob, DeploymentJob newDeploymentJob, IDictionary<int, bool> sequenceStates, PackageAnalyseResult packageAnalyseResult);

        /// <summary>
        /// With params, a call that passes no IDs receives an empty array.
        /// </summary>
        List<AbstractTask> CreateRapidRecoveryTasks(DeploymentJob currentDeploymentJob, params int[] sequenceIDsToRecover);

        List<AbstractTask> CreateUpdateBootImageTasks(DeploymentJob newDeploymentJob, PackageAnalyseResult packageAnalyseResult);
    }
}
