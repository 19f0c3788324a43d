/*
 * Describes a deployment's data partition by drive letter and size, with value equality over both
 * fields.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// The configuration of the data partition which should be present during a deployment.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DataPartitionConfig
    {
        [DataMember]
        public char DriveLetter
        {
            get;
            set;
        }

        [DataMember]
        public int Size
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

            DataPartitionConfig dataObj = obj as DataPartitionConfig;
            if (dataObj == null)
            {
                return false;
            }

            // Both the drive letter and the size must match. Char comparison is exact, so 'd' and
            // 'D' differ.
            return dataObj.DriveLetter.Equals(this.DriveLetter) && dataObj.Size == this.Size;
        }

        public override int GetHashCode()
        {
            // XOR of the two field hashes, each following that field's own equality.
            return this.DriveLetter.GetHashCode() ^ this.Size.GetHashCode();
        }   
    }
}
