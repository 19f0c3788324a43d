/*
 * Declares validation for creating deployment and rapid recovery jobs from their configs, and for
 * moving a batch of host jobs to one goal state.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IHostJobValidation
    {
        void ValidateCreateDeploymentJob(DeploymentJobConfig jobConfig);
        void ValidateCreateRapidRecoveryJob(RapidRecoveryJobConfig jobConfig);
        void ValidateUpdateHostJobStates(IEnumerable<int> ids, HostJobState goalState);
    }
}
