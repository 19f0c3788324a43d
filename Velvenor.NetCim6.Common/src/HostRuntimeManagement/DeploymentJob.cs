using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// This job is executed when a host should be deployed.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeploymentJob : AbstractJob
    {
        /// <summary>
        /// Fixes the job type to Deployment; Type has a private setter, so callers cannot change
        /// it.
        /// </summary>
        public DeploymentJob()
            : base(HostJobType.Deployment)
        {
        }

        /// <summary>
        /// Indicates whether a host will be completely rebuilt, ie its deployment sequences
        /// will be deleted.
        /// </summary>
        [DataMember]
        public bool Rebuild
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates (if the Host Config server setting was set to true) if a multicast session
        /// will be initiated for the packages (if any) specified in one of the deployment sequences
        /// of the host.
        /// </summary>
        [DataMember]
        public bool MulticastEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// The multicast configuration.
        /// </summary>
        [DataMember]
        public MulticastConfig MulticastConfig
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the native boot menu (F8) should be enabled.
        /// </summary>
        [DataMember]
        public bool NativeBootEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// The boot menu timeout in seconds.
        /// </summary>
        [DataMember]
        public int BootMenuTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// If not-null, the boot menu will be protected by a password which was provided by the user
        /// through the management console.
        /// </summary>
        [DataMember]
        public string HostPasswordHash
        {
            get;
            set;
        }

        /// <summary>
        /// The list of deployment sequences of the host.
        /// </summary>
        [DataMember]
        public List<DeploymentSequenceConfig> Sequences
        {
            get;
            set;
        }

        [DataMember]
        public BootImageConfig BootImage
        {
            get;
            set;
        }

        /// <summary>
        /// Compares the base job fields, then the settings specific to deployment; MulticastConfig
        /// is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DeploymentJob dataObj = obj as DeploymentJob;
            if (dataObj == null)
            {
                return false;
            }

            if (!base.Equals(dataObj) ||
                dataObj.Rebuild != this.Rebuild ||
                dataObj.MulticastEnabled != this.MulticastEnabled ||
                dataObj.NativeBootEnabled != this.NativeBootEnabled ||
                dataObj.BootMenuTimeout != this.BootMenuTimeout ||
                String.Compare(dataObj.HostPasswordHash, this.HostPasswordHash) != 0)
            {
                return false;
            }
 
            // Sequences are compared in order; both lists null counts as equal, and only one null
            // counts as unequal.
            if (!((dataObj.Sequences != null && Sequences != null &&
                dataObj.Sequences.SequenceEqual(this.Sequences)) || 
                (dataObj.Sequences == null && this.Sequences == null)))
            {
                return false;
            }

            // Boot images are compared; both null counts as equal, and only one null counts as unequal.
            return dataObj.BootImage == null ? this.BootImage == null : dataObj.BootImage.Equals(BootImage);
        }

        /// <summary>
        /// Hashing includes MulticastConfig in neither direction, so it stays consistent with
        /// Equals. XOR over the sequences ignores their order.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode() ^ Rebuild.GetHashCode() ^ MulticastEnabled.GetHashCode() ^
                NativeBootEnabled.GetHashCode() ^ BootMenuTimeout.GetHashCode() ^
                (HostPasswordHash == null ? 0 : HostPasswordHash.GetHashCode()) ^
                (BootImage == null ? 0 : BootImage.GetHashCode());
            if (Sequences != null)
            {
                foreach (DeploymentSequenceConfig sequenceConfig in Sequences)
                {
                    hashCode ^= sequenceConfig.GetHashCode();
                }
            }
            return hashCode;
        }
    }
}
