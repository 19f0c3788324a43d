using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.PackageManagement
{
    /// <summary>
    /// Datenstruktur: Paket im Package Manager
    /// </summary>
    [DataContract]
    public class Package
    {
        /// <summary>
        /// ID des Pakets
        /// </summary>
        [DataMember]
        public string ID
        {
            get; set;
        }

        /// <summary>
        /// Revision des Pakets
        /// </summary>
        [DataMember]
        public int Revision
        {
            get; set;
        }

        /// <summary>
        /// Revisionszeit des Pakets
        /// </summary>
        [DataMember]
        public DateTime RevisionTime
        {
            get; set;
        }

        /// <summary>
        /// ID-Entität: der Anlagen, für die die Software ausgeliefert ist 
        /// </summary>
        [DataMember]
        public int EntityID
        {
            get; set;
        }

        /// <summary>
        /// Typ-Entität: der Anlagen, für die die Software ausgeliefert ist 
        /// </summary>
        [DataMember]
        public EntityType EntityType
        {
            get; set;
        }

        /// <summary>
        /// Name-Entität: der Anlagen, für die die Software ausgeliefert ist 
        /// </summary>
        [DataMember]
        public string EntityName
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

            var other = obj as Package;

            if (other == null)
                return false;

            // Package equality covers ID, Revision, RevisionTime and the entity; the ID comparison
            // is case-sensitive.
            return string.Compare(other.ID, ID) == 0 &&
                other.Revision == Revision &&
                other.RevisionTime == RevisionTime &&
                other.EntityID == EntityID &&
                other.EntityType == EntityType &&
                string.Compare(other.EntityName, EntityName) == 0;
        }

        /// <summary>
        /// Gets the hash code of the instance.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // XOR hash in line with Equals; null strings count as 0.
            return (ID != null ? ID.GetHashCode() : 0) ^
                Revision.GetHashCode() ^
                RevisionTime.GetHashCode() ^
                EntityID.GetHashCode() ^
                EntityType.GetHashCode() ^
                (EntityName != null ? EntityName.GetHashCode() : 0);
        }
    }
}
