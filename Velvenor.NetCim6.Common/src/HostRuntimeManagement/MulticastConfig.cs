/*
 * Holds multicast session settings: command port, connection timeout, retransmission limit and
 * minimum file size. Value equality covers all four.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// Multicast configuration configuration object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MulticastConfig
    {
        [DataMember]
        public int CommandPort
        {
            get;
            set;
        }

        [DataMember]
        public TimeSpan ConnectionTimeout
        {
            get;
            set;
        }

        [DataMember]
        public int RetransmissionLimit
        {
            get;
            set;
        }

        [DataMember]
        public long MinimumFileSize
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

            MulticastConfig dataObj = obj as MulticastConfig;

            if (dataObj == null)
            {
                return false;
            }

            // TimeSpan equality compares ticks, so a timeout built as 60 seconds equals one built
            // as 1 minute.
            return dataObj.CommandPort == this.CommandPort &&
                dataObj.ConnectionTimeout == this.ConnectionTimeout &&
                dataObj.RetransmissionLimit == this.RetransmissionLimit &&
                dataObj.MinimumFileSize == this.MinimumFileSize;
        }

        public override int GetHashCode()
        {
            // Each field's hash is XORed. long.GetHashCode folds the upper and lower 32 bits
            // together, so MinimumFileSize values beyond int range still change the result.
            return this.CommandPort.GetHashCode() ^ this.ConnectionTimeout.GetHashCode()
                ^ this.RetransmissionLimit.GetHashCode() ^ this.MinimumFileSize.GetHashCode();
        }        
    }
}
