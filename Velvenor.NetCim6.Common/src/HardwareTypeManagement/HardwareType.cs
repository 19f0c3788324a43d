/*
 * Represents a stored hardware type: the name and description from HardwareTypeAttributes, plus an
 * ID, a creation time, and counts of referencing driver collections and hosts. Equals checks the
 * inherited fields through base.Equals before comparing these four, and GetHashCode XORs the base
 * hash with theirs.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HardwareTypeManagement
{
    [DataContract]
    public class HardwareType : HardwareTypeAttributes
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public int ReferencedDriverCollections { get; set; }

        [DataMember]
        public int ReferencedHosts { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            HardwareType hardwareType = obj as HardwareType;
            if (hardwareType == null)
            {
                return false;
            }

            // base.Equals receives the already cast object and accepts it, because HardwareType
            // derives from HardwareTypeAttributes.
            if (!base.Equals(hardwareType) ||
                hardwareType.ID != this.ID ||
                hardwareType.CreationTime != this.CreationTime ||
                hardwareType.ReferencedDriverCollections != this.ReferencedDriverCollections ||
                hardwareType.ReferencedHosts != this.ReferencedHosts)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                this.ID.GetHashCode() ^
                this.CreationTime.GetHashCode() ^
                this.ReferencedDriverCollections.GetHashCode() ^
                this.ReferencedHosts.GetHashCode();
        }
    }
}
