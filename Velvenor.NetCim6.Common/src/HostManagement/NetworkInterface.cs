/*
 * Adds a stored ID and creation time to the network interface attributes. Equality requires the
 * base attributes and both extra fields to match, and the hash XORs the base hash with them.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class NetworkInterface : NetworkInterfaceAttributes
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            NetworkInterface param = obj as NetworkInterface;

            if (param == null)
                return false;

            // Only another NetworkInterface can be equal, since the cast above already fails for a
            // plain attributes object.
            if (base.Equals(param)
                && param.ID == ID
                && param.CreationTime.Equals(CreationTime))
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            int code =
              base.GetHashCode()
              ^ ID.GetHashCode()
              ^ CreationTime.GetHashCode();

            return code;
        }
    }
}
