/*
 * Holds the editable string value of a configuration entry. ConfigEntry adds identity fields on
 * top of it, and KnownType lets one be serialized where this type is declared.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ConfigManagement
{

    [DataContract]
    [KnownType(typeof (ConfigEntry))]
    public class ConfigAttributes : IConfigAttributes
    {

        #region Properties
        
        [DataMember]
        public string Value { get; set; }

        #endregion

        #region Object Handling

        // Equals()
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ConfigAttributes otherAttributes = obj as ConfigAttributes;
            if (otherAttributes == null)
            {
                return false;
            }
            // string.Compare is case-sensitive and treats two null values as equal, so two entries
            // without a value compare equal.
            return string.Compare(otherAttributes.Value, Value) == 0;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // This matches Equals: every instance with a null Value shares the hash 0.
            if (Value == null)
            {
                return 0;
            }
            return Value.GetHashCode();
        }

        #endregion

    }

}
