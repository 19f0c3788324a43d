/*
 * Carries the context for running a job on a host: an optional host ID, an optional
 * already-running flag, and the job as an AbstractJob. AbstractJob's known types let a
 * DeploymentJob or RapidRecoveryJob travel in that slot.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// The context object needed to execute a job on a host.
    /// </summary>
    [DataContract]
    public class HostJobData
    {
        [DataMember]
        public int? HostID
        {
            get;
            set;
        }

        [DataMember]
        public bool? JobAlreadyRunning
        {
            get;
            set;
        }

        [DataMember]
        public AbstractJob Job
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            HostJobData dataObj = obj as HostJobData;
            if (dataObj == null)
            {
                return false;
            }

            // Nullable fields use lifted ==, which is true for two nulls. The job is compared
            // through the other side's Equals override, or both jobs must be null.
            return dataObj.HostID == this.HostID && dataObj.JobAlreadyRunning == this.JobAlreadyRunning &&
                (dataObj.Job != null && dataObj.Job.Equals(Job) || dataObj.Job == null && this.Job == null);
        }

        public override int GetHashCode()
        {
            // Nullable values with no value hash to 0, as does a null job.
            return HostID.GetHashCode() ^ JobAlreadyRunning.GetHashCode() ^ (Job == null ? 0 : Job.GetHashCode());
        }         
    }
}
