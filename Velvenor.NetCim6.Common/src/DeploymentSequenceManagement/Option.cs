/*
 * Represents a named choice with a display label and a default flag; it implements
 * INamingContainer through Name.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{

    [DataContract]
    public class Option : INamingContainer
    {

        /// <summary>
        /// Name can only be set here. DisplayName starts as a copy of it and can later be changed
        /// without affecting Name.
        /// </summary>
        public Option(string name)
        {
            Name = name;
            DisplayName = Name;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        #region Object Handling

        // Equals()
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            Option otherOption = obj as Option;
            if (otherOption == null)
            {
                return false;
            }
            // All three fields must match, so options with the same Name but different labels or
            // default flags are unequal.
            return string.Compare(otherOption.Name, Name) == 0 &&
                   string.Compare(otherOption.DisplayName, DisplayName) == 0 &&
                   otherOption.IsDefault == IsDefault;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            return (Name != null ? Name.GetHashCode() : 0) ^
                   (DisplayName != null ? DisplayName.GetHashCode() : 0) ^
                   IsDefault.GetHashCode();
        }

        #endregion

    }

}
