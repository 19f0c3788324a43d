using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.PackageManagement
{
    /// <summary>
    /// Filter: Paket im Package Manager
    /// </summary>
    [DataContract]
    public class PackageFilter : AbstractFilter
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
        public int? Revision
        {
            get; set;
        }

        /// <summary>
        /// Revisionszeit des Pakets, untere Grenze.
        /// Kann mit <see cref="RevisionTimeTo"/> verwendet werden, um Zeitintervall zu bestimmen.
        /// </summary>
        [DataMember]
        public DateTime? RevisionTimeFrom
        {
            get; set;
        }

        /// <summary>
        /// Revisionszeit des Pakets, obere Grenze.
        /// Kann mit <see cref="RevisionTimeFrom"/> verwendet werden, um Zeitintervall zu bestimmen.
        /// </summary>
        [DataMember]
        public DateTime? RevisionTimeTo
        {
            get; set;
        }

        /// <summary>
        /// ID-Entität: der Anlagen, für die die Software ausgeliefert ist 
        /// </summary>
        [DataMember]
        public int? EntityID
        {
            get; set;
        }

        /// <summary>
        /// Typ-Entität: der Anlagen, für die die Software ausgeliefert ist 
        /// </summary>
        [DataMember]
        public EntityType? EntityType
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
        /// <see cref="AbstractFilter.Clear"/>
        /// </summary>
        public override void Clear()
        {
            // Resets every criterion; afterwards CheckIsValid returns false.
            ID = null;
            Revision = null;
            RevisionTimeFrom = null;
            RevisionTimeTo = null;
            EntityID = null;
            EntityType = null;
            EntityName = null;
        }

        /// <summary>
        /// <see cref="AbstractFilter.Equals(object)"/>
        /// </summary>
        /// <param name="obj">Die zugehörige Instanz</param>
        /// <returns>true, falls identisch zur gegebenen Instanz, false sonst</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var other = obj as PackageFilter;

            if (other == null)
                return false;

            // Unset members match unset members; an empty ID string does not match a null ID.
            return string.Compare(other.ID, ID) == 0 &&
                other.Revision == Revision &&
                other.RevisionTimeFrom == RevisionTimeFrom &&
                other.RevisionTimeTo == RevisionTimeTo &&
                other.EntityID == EntityID &&
                other.EntityType == EntityType &&
                string.Compare(other.EntityName, EntityName) == 0;
        }

        /// <summary>
        /// <see cref="AbstractFilter.GetHashCode"/>
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Unset Nullable members hash to 0.
            return (ID != null ? ID.GetHashCode() : 0) ^
                Revision.GetHashCode() ^
                RevisionTimeFrom.GetHashCode() ^
                RevisionTimeTo.GetHashCode() ^
                EntityID.GetHashCode() ^
                EntityType.GetHashCode() ^
                (EntityName != null ? EntityName.GetHashCode() : 0);
        }

        /// <summary>
        /// <see cref="AbstractFilter.CheckIsValid"/>
        /// </summary>
        /// <returns>true, wenn Filter nicht leer</returns>
        protected override bool CheckIsValid()
        {
            // At least one criterion must be non-null. An empty string for ID or EntityName
            // already counts as set.
            return ID != null ||
                Revision != null ||
                RevisionTimeFrom != null ||
                RevisionTimeTo != null ||
                EntityID != null ||
                EntityType != null ||
                EntityName != null;
        }
    }
}
