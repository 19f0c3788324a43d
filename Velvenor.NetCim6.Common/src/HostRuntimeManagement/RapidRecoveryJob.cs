/*
 * Represents a rapid recovery job, fixed to HostJobType.RapidRecovery by its constructor and
 * carrying a collection of deployment sequence IDs. Equals and GetHashCode here read only
 * DeploymentSequenceIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// This job is executed when a host should be recovered via the rapid recovery procedure.
    /// </summary>
    [DataContract]
    public class RapidRecoveryJob : AbstractJob
    {
        /// <summary>
        /// The base constructor stores RapidRecovery as Type, whose setter is private.
        /// </summary>
        public RapidRecoveryJob()
            : base(HostJobType.RapidRecovery)
        {
        }

        [DataMember]
        public ICollection<int> DeploymentSequenceIDs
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

            RapidRecoveryJob dataObj = obj as RapidRecoveryJob;
            if (dataObj == null)
            {
                return false;
            }

            // Both ID collections must be null, or both set with the same IDs in the same
            // enumeration order. Lists {1,2} and {2,1} are unequal.
            return dataObj.DeploymentSequenceIDs != null && DeploymentSequenceIDs != null &&
                dataObj.DeploymentSequenceIDs.SequenceEqual(DeploymentSequenceIDs) ||
                dataObj.DeploymentSequenceIDs == null && DeploymentSequenceIDs == null;                
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            if (DeploymentSequenceIDs != null)
            {
                foreach (int id in DeploymentSequenceIDs)
                {
                    // int.GetHashCode returns the value itself, so IDs 3 and 5 give 3^5 = 6.
                    hashCode ^= id.GetHashCode();
                }
            }
            return hashCode;
        }   
    }
}
