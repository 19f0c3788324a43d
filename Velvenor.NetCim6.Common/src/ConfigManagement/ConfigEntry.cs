/*
 * Represents a stored configuration entry: the base Value plus an ID, a Name and a read-only flag.
 * Equality and the hash combine the base result with these three fields.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ConfigManagement
{

    [DataContract]
    public class ConfigEntry : ConfigAttributes
    {

        #region Properties

        [DataMember]
        public int ID { get; set; }


        [DataMember]
        public string Name { get; set; }


        [DataMember]
        public bool IsReadOnly { get; set; }


        #endregion

        #region Object Handling

        // Equals()
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ConfigEntry otherConfigEntry = obj as ConfigEntry;
            if (otherConfigEntry == null)
            {
                return false;
            }
            // base.Equals receives the object that already passed the type check and compares
            // Value first; any mismatch short-circuits the remaining checks.
            return base.Equals(otherConfigEntry) &&
                   otherConfigEntry.ID == ID && 
                   string.Compare(otherConfigEntry.Name, Name) == 0 &&
                   otherConfigEntry.IsReadOnly == IsReadOnly;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // ID 3, read-only true, a null Name and a null Value give 0 ^ 3 ^ 0 ^ 1 = 2.
            return base.GetHashCode() ^ 
                   ID.GetHashCode() ^                    
                   (Name != null ? Name.GetHashCode() : 0) ^ 
                   IsReadOnly.GetHashCode();
        }

        #endregion

    }

}
