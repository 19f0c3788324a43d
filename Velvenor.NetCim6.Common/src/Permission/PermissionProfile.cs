using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.Permission
{
    /// <summary>
    /// Repräsentiert die Bestandteile eines Benutzerkontos, welche die 
    /// Rechte auf Objektbesitz definieren. Der Rückgabetyp vom 
    /// Operation Service, der vom Permission Server implementiert ist.
    /// </summary>
    [DataContract]
    public class PermissionProfile : PermissionProfileAttributes
    {
        /// <summary>
        /// Id der einzelnen Menge
        /// </summary>
        [DataMember]
        public int ID
        {
            get; set;
        }

        /// <summary>
        /// Dessen Benutzerkontoinformationen
        /// </summary>
        [DataMember]
        public Account Account
        {
            get; set;
        }

        /// <summary>
        /// Datum der erstmaligen Zuordnung des Profils
        /// </summary>
        [DataMember]
        public DateTime CreationTime
        {
            get; set;
        }

        /// <summary>
        /// Equals implementation. 
        /// <seealso cref="object.Equals(object)"/>
        /// </summary>
        /// <param name="obj">Die zugehörige Instanz</param>
        /// <returns>true, falls identisch zur gegebenen Instanz, false sonst</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var other = obj as PermissionProfile;

            if (other == null)
                return false;

            // base.Equals compares the inherited profile attributes first. Then ID, Account (both
            // null or value-equal) and CreationTime must also match.
            if (base.Equals(obj) && other.ID == ID && ((other.Account == null && this.Account == null) ||
                (other.Account != null && this.Account != null && other.Account.Equals(this.Account))) &&
                other.CreationTime == CreationTime)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the hash code of the instance.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Combines the base hash with the extra members by XOR; a null Account contributes 0.
            return base.GetHashCode() ^ ID.GetHashCode() ^ (Account == null ? 0 : Account.GetHashCode()) ^ CreationTime.GetHashCode();
        }
    }
}
