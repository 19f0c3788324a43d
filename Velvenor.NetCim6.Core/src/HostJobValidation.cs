/*
 * Runs the checks HostJobManager requires before it creates jobs or changes job states. Each
 * public method either returns normally or throws a NetCimBusinessException carrying an error
 * code, stopping at the first failed check. Checks that need no lookup, such as the config's own
 * Validate or the ID range, run before checks that query the readers. The three readers only
 * answer questions: whether IDs exist, which states jobs are in, and whether sequences are
 * assigned to hosts.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.DataAccess;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Provides validation methods for a host job object.
    /// </summary>
    internal class HostJobValidation : IHostJobValidation
    {
        //*************************
        // Constant

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //*************************
        // Instance

        private readonly IHostJobReader hostJobReader;
        private readonly IHostReader hostReader;
        private readonly IDeploymentSequenceReader deploymentSequenceReader;

        /// <summary>
        /// Rejects a null value for any of the three readers.
        /// </summary>
        public HostJobValidation(IHostJobReader hostJobReader, IHostReader hostReader, IDeploymentSequenceReader deploymentSequenceReader)
        {
            if (hostJobReader == null) { throw new System.ArgumentNullException("hostJobReader"); }
            if (hostReader == null) { throw new System.ArgumentNullException("hostReader"); }
            if (deploymentSequenceReader == null) { throw new System.ArgumentNullException("deploymentSequenceReader"); }

            this.hostJobReader = hostJobReader;
            this.hostReader = hostReader;
            this.deploymentSequenceReader = deploymentSequenceReader;
        }

        /// <summary>
        /// The config's own rules are checked before host existence. An invalid config therefore
        /// never reaches the host reader.
        /// </summary>
        public void ValidateCreateDeploymentJob(DeploymentJobConfig jobConfig)
        {
            CheckValidJobConfig(jobConfig);
            CheckJobConfig(jobConfig);
        }

        /// <summary>
        /// Same order as deployment jobs, with the extra deployment sequence checks in
        /// CheckRapidRecoveryJobConfig.
        /// </summary>
        public void ValidateCreateRapidRecoveryJob(RapidRecoveryJobConfig jobConfig)
        {
            CheckValidRapidRecoveryJobConfig(jobConfig);
            CheckRapidRecoveryJobConfig(jobConfig);
        }

        /// <summary>
        /// Because of this order, a list such as {5, 0} fails with InvalidHostJobID for 0 before
        /// any lookup, rather than with UnknownHostJobID.
        /// </summary>
        public void ValidateUpdateHostJobStates(IEnumerable<int> ids, HostJobState goalState)
        {
            CheckValidIDs(ids, "InvalidHostJobID");
            CheckHostJobIDsExist(ids);
            CheckValidStateTransition(ids, goalState);
        }

        //*************************

        private static void CheckValidIDs(IEnumerable<int> ids, string errorCode)
        {
            // Any ID of zero or below is invalid. The query is lazy and is evaluated again by
            // string.Join. For example, {3, -1, 0} gives the message "-1,0".
            var invalidIDs = ids.Where(x => x <= 0);
            if (invalidIDs.Any())
            {
                throw new NetCimBusinessException(errorCode, string.Join(",", invalidIDs));
            }
        }

        private static void CheckValidJobConfig(DeploymentJobConfig jobConfig)
        {
            // Any validation result at all rejects the config. Only the generic code is thrown;
            // the individual results are not part of the exception.
            var validationResults = jobConfig.Validate();

            if (validationResults.Any())
            {
                throw new NetCimBusinessException("InvalidDeploymentJobConfig");
            }
        }

        private static void CheckValidRapidRecoveryJobConfig(RapidRecoveryJobConfig jobConfig)
        {
            var validationResults = jobConfig.Validate();

            if (validationResults.Any())
            {
                throw new NetCimBusinessException("InvalidRapidRecoveryJobConfig");
            }
        }

        private void CheckHostJobIDsExist(IEnumerable<int> hostJobIDs)
        {
            ICollection<int> unknownHostJobIDs;
            // The reader returns the unknown IDs through the out parameter, and they are joined
            // into the exception message.
            if (!hostJobReader.HostJobsExist(hostJobIDs, out unknownHostJobIDs))
            {
                throw new NetCimBusinessException("UnknownHostJobID", string.Join(",", unknownHostJobIDs));
            }
        }

        private void CheckHostIDsExist(IEnumerable<int> hostIDs)
        {
            ICollection<int> unknownHostIDs;
            if (!hostReader.HostsExist(hostIDs, out unknownHostIDs))
            {
                throw new NetCimBusinessException("UnknownHostID", string.Join(",", unknownHostIDs));
            }
        }

        private void AssertDeploymentSequencesExist(IEnumerable<int> deploymentSequenceIDs)
        {
            ICollection<int> unknownDeploymentSequenceIDs;
            if (!deploymentSequenceReader.DeploymentSequencesExist(deploymentSequenceIDs, out unknownDeploymentSequenceIDs))
            {
                throw new NetCimBusinessException("UnknownDeploymentSequenceID", string.Join(",", unknownDeploymentSequenceIDs));
            }
        }

        private void CheckJobConfig(DeploymentJobConfig jobConfig)
        {
            CheckHostIDsExist(jobConfig.HostIDs);
        }

        private void CheckRapidRecoveryJobConfig(RapidRecoveryJobConfig jobConfig)
        {
            CheckHostIDsExist(jobConfig.HostIDs);
            // Sequence existence is checked only for a non-null, non-empty list. The assignment
            // check below runs in every case and receives the list as it is.
            if (jobConfig.DeploymentSequencesToRecover != null && jobConfig.DeploymentSequencesToRecover.Any())
            {
                AssertDeploymentSequencesExist(jobConfig.DeploymentSequencesToRecover);
            }
            IEnumerable<System.Tuple<int, int>> invalidDeploymentSequences;
            // On failure only the error code is thrown. The offending sequence and host pairs are
            // not part of the exception.
            if (!deploymentSequenceReader.AreDeploymentSequencesAssignedToHosts(jobConfig.DeploymentSequencesToRecover, jobConfig.HostIDs, out invalidDeploymentSequences))
            {
                throw new NetCimBusinessException("DeploymentSequenceNotAssignedToHost");
            }
        }

        private void CheckValidStateTransition(IEnumerable<int> hostJobIDs, HostJobState goalState)
        {
            ICollection<int> invalidHostJobIDs;
            bool validTransition;
            
            // Allowed moves: Pending to Running; Pending or Running to Cancelled; Running to
            // Succeeded or Failed. Any other goal state, including Pending, is always rejected.
            switch (goalState)
            {
                case HostJobState.Running:
                    validTransition = hostJobReader.HostJobsAreInStates(hostJobIDs, new[] { HostJobState.Pending}, out invalidHostJobIDs);
                    break;
                case HostJobState.Cancelled:
                    validTransition = hostJobReader.HostJobsAreInStates(hostJobIDs, new[] { HostJobState.Pending, HostJobState.Running}, out invalidHostJobIDs);
                    break;
                case HostJobState.Succeeded:
                case HostJobState.Failed:
                    validTransition = hostJobReader.HostJobsAreInStates(hostJobIDs, new[] { HostJobState.Running }, out invalidHostJobIDs);
                    break;
                default:
                    validTransition = false;
                    break;
            }

            // The exception reports the requested goal state, not the IDs of the jobs that blocked
            // it.
            if (!validTransition)
            {
                throw new NetCimBusinessException("InvalidHostJobStateTransition", goalState.ToString());
            }
        }
    }
}
