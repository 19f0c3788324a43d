/*
 * Bundles what a host needs at boot: its Host record, an optional job status and the default boot
 * image, sent over a data contract. The Host and the boot image must each match through their own
 * Equals, or both be null. The nullable JobStatus must match under the lifted == operator.
 */
using System;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.BootImageManagement;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// This class is needed for a host to boot up the operating system.
    /// </summary>
    [DataContract]
    public class HostBootParams
    {
        [DataMember]
        public Host Host
        {
            get;
            set;
        }

        [DataMember]
        public JobStatus? JobStatus
        {
            get;
            set;
        }

        [DataMember]
        public BootImage DefaultBootImage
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

            HostBootParams dataObj = obj as HostBootParams;
            if (dataObj == null)
            {
                return false;
            }

            // Lifted == on JobStatus? is true when both are null or both hold the same value, and
            // false when only one side is null.
            return (dataObj.Host != null && dataObj.Host.Equals(this.Host) ||
                dataObj.Host == null && this.Host == null) && dataObj.JobStatus == this.JobStatus && 
                (dataObj.DefaultBootImage != null && dataObj.DefaultBootImage.Equals(DefaultBootImage) ||
                dataObj.DefaultBootImage == null && DefaultBootImage == null);
        }

        public override int GetHashCode()
        {
            // Nullable<T>.GetHashCode returns 0 when JobStatus has no value, so no null check is
            // needed for that term.
            return (Host == null ? 0 : Host.GetHashCode()) ^ JobStatus.GetHashCode() ^ (DefaultBootImage == null ? 0 : DefaultBootImage.GetHashCode());
        }
    }
}
