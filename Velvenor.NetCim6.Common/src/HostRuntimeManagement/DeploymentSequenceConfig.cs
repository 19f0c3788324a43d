/*
 * Describes one deployment sequence for a host. It holds identity fields, unattend XML, optional
 * data partition, virtual OS and driver collection settings, an ordered list of actions, and a
 * name-to-value variable map. Equals checks the scalar fields first, then each nested object and
 * collection, and returns false at the first difference. Nested objects are compared through their
 * own Equals overrides and collections with Enumerable.SequenceEqual. GetHashCode XORs a hash from
 * each of the same parts, treating a null part as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// The configuration of a deployment sequence for a host.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeploymentSequenceConfig
    {
        [DataMember]
        public int ID
        {
            get;
            set;
        }

        [DataMember]
        public String Name
        {
            get;
            set;
        }

        [DataMember]
        public bool AutoRecoveryEnabled
        {
            get;
            set;
        }

        [DataMember]
        public String HostName
        {
            get;
            set;
        }

        [DataMember]
        public String UnattendXml
        {
            get;
            set;
        }

        [DataMember]
        public DataPartitionConfig DataPartition
        {
            get;
            set;
        }

        [DataMember]
        public VirtualOSConfig VirtualOS
        {
            get;
            set;
        }

        [DataMember]
        public List<DeploymentActionConfig> Actions
        {
            get;
            set;
        }

        [DataMember]
        public Dictionary<String,String> Variables 
        {
            get;
            set;
        }
        
        [DataMember]
        public DriverCollectionConfig DriverCollection 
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

            DeploymentSequenceConfig dataObj = obj as DeploymentSequenceConfig;
            if (dataObj == null)
            {
                return false;
            }

            // ID and the flag compare by value. The three strings use String.Compare, which treats
            // two nulls as equal and one null as different.
            if(dataObj.ID != this.ID ||
                  String.Compare(dataObj.Name, this.Name) != 0 ||
                  dataObj.AutoRecoveryEnabled != this.AutoRecoveryEnabled ||
                  String.Compare(dataObj.HostName, this.HostName) != 0 ||
                  String.Compare(dataObj.UnattendXml, this.UnattendXml) != 0)
            {
                return false;
            }

            // Each nested object is equal when both sides are null, or when the other side's
            // object reports Equals with this one. DataPartitionConfig.Equals and
            // DriverCollectionConfig.Equals return false for null, so a one-sided null never
            // matches for those two.
            if (! ((dataObj.DataPartition != null && dataObj.DataPartition.Equals(this.DataPartition)) ||
                  (dataObj.DataPartition == null && this.DataPartition == null)))
            {
                return false;
            }

            if (!((dataObj.VirtualOS != null && dataObj.VirtualOS.Equals(this.VirtualOS)) ||
                  (dataObj.VirtualOS == null && this.VirtualOS == null)))
            {
                return false;
            }

            // Actions are compared element by element in list order, using each
            // DeploymentActionConfig.Equals. The same actions in another order make the sequences
            // unequal.
            if (! ((dataObj.Actions != null && this.Actions != null &&
                    dataObj.Actions.SequenceEqual(Actions)) ||
                  (dataObj.Actions == null && Actions == null)))
            {
                return false;
            }

            // SequenceEqual on the dictionaries walks key/value pairs in enumeration order and
            // compares them with the default equality of KeyValuePair<string,string>.
            if (!((dataObj.Variables != null && Variables != null && 
                dataObj.Variables.SequenceEqual(Variables)) ||
                 (dataObj.Variables == null && Variables == null)))
            {
                return false;
            }

            if( !((dataObj.DriverCollection != null && dataObj.DriverCollection.Equals(this.DriverCollection)) ||
                  (dataObj.DriverCollection == null && this.DriverCollection == null)))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Variables contributes a hash of its entries, combined without regard to order, so two
        /// equal sequences holding distinct dictionary instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // Null parts add 0. A variable with a null value adds only its key's hash, and
            // dictionary keys cannot be null. For entries a=x and b=y the variable term is
            // hash(a)^hash(x)^hash(b)^hash(y).
            int hashCode =  ID.GetHashCode() ^
                 (Name == null ? 0 : Name.GetHashCode()) ^
                 AutoRecoveryEnabled.GetHashCode() ^
                 (HostName == null ? 0 : HostName.GetHashCode()) ^
                 (UnattendXml == null ? 0 : UnattendXml.GetHashCode()) ^
                 (DataPartition == null ? 0 : DataPartition.GetHashCode()) ^
                 (VirtualOS == null ? 0 : VirtualOS.GetHashCode()) ^
                 (Variables == null ? 0 : Variables.Aggregate(0, (h, kv) => h ^ kv.Key.GetHashCode() ^ (kv.Value == null ? 0 : kv.Value.GetHashCode()))) ^
                 (DriverCollection == null ? 0 : DriverCollection.GetHashCode());
            // Action hashes are XORed in after the other terms. XOR does not depend on order, so
            // reordering actions leaves the hash unchanged even though Equals then reports false.
            // Unequal objects are allowed to share a hash.
            if (Actions != null)
            {
                foreach (DeploymentActionConfig actionConfig in Actions)
                {
                    hashCode ^= actionConfig.GetHashCode();
                }
            }
			return hashCode;
        }
    }
}
