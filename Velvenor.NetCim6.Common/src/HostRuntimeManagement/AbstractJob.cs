using System;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// Common base for all host jobs.
    /// </summary>
    [Serializable]
    [KnownType(typeof(DeploymentJob))]
    [KnownType(typeof(RapidRecoveryJob))]
    [DataContract]
    public abstract class AbstractJob
    {
        /// <summary>
        /// Each subclass passes its fixed job type.
        /// </summary>
        protected AbstractJob(HostJobType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// The host ID this job is related to.
        /// </summary>
        [DataMember]
        public int HostID
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the host of this job.
        /// </summary>
        [DataMember]
        public String HostName
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the host group of this job.
        /// </summary>
        [DataMember]
        public String HostGroupName
        {
            get;
            set;
        }

        /// <summary>
        /// The ID of the job.
        /// </summary>
        [DataMember]
        public int JobID
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the job.
        /// </summary>
        [DataMember]
        public String JobName
        {
            get;
            set;
        }

        /// <summary>
        /// The type of the job.
        /// </summary>
        [DataMember]
        public HostJobType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag indicating whether the host should shut down.
        /// </summary>
        [DataMember]
        public bool Shutdown
        {
            get;
            set;
        }

        /// <summary>
        /// Deserializes a serialized job. This method should be used on the host side.
        /// </summary>
        /// <param name="stream">The stream containing the serialized job instance.</param>
        /// <returns>The deserialized job.</returns>
        public static AbstractJob Deserialize(System.IO.Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Returns the concrete subtype recorded in the stream; only the types listed by
            // KnownType can be read.
            return (AbstractJob) (new DataContractSerializer(typeof(AbstractJob))).ReadObject(stream);  
        }

        /// <summary>
        /// Serializes this job. This method should be used on the server side.
        /// </summary>
        /// <param name="stream">The stream to serialize this instance to.</param>
        public void Serialize(System.IO.Stream stream)
        {
             // Writes with the same root type that Deserialize reads, so both sides agree on the
             // contract.
             if (stream == null)
             {
                 throw new ArgumentNullException("stream");
             }

             (new DataContractSerializer(typeof(AbstractJob))).WriteObject(stream, this);        
        }

        /// <summary>
        /// HostName is not compared, so jobs that differ only in host name are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AbstractJob dataObj = obj as AbstractJob;
            if (dataObj == null)
            {
                return false;
            }

            // Equality requires the same Type, so jobs of different kinds are never equal.
            return dataObj.Type == this.Type &&
                dataObj.HostID == this.HostID &&
                dataObj.HostGroupName == this.HostGroupName &&
                dataObj.JobID == this.JobID &&
                String.Compare(dataObj.JobName, this.JobName) == 0 &&
                dataObj.Shutdown == this.Shutdown;
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals and leaves out HostName.
            return Type.GetHashCode() ^ HostID.GetHashCode() ^ (HostGroupName == null ? 0 : HostGroupName.GetHashCode()) 
                    ^ JobID.GetHashCode() ^ (JobName == null ? 0 : JobName.GetHashCode()) ^ Shutdown.GetHashCode();
        }
    }
}
