using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.PackageManagement
{
    /// <summary>
    /// Filter: Repräsentiert eine ausgelieferte Software im Package Manager.
    /// </summary>
    [DataContract]
    public class DistributedPackageFilter : AbstractFilter
    {
        /// <summary>
        /// ID der ausgelieferten Software
        /// </summary>
        [DataMember]
        public int? ID
        {
            get; set;
        }

        /// <summary>
        /// ID des Pakets
        /// </summary>
        [DataMember]
        public ICollection<string> PackageIDs
        {
            get; set;
        }

        /// <summary>
        /// Revision des Pakets
        /// </summary>
        [DataMember]
        public int? PackageRevision
        {
            get; set;
        }

        /// <summary>
        /// ID's der Contentserver, auf denen das Paket ausgeliefert wird
        /// </summary>
        [DataMember]
        public ICollection<int> ContentServerIDs
        {
            get; set;
        }

        /// <summary>
        /// Name des Contentservers
        /// </summary>
        [DataMember]
        public string ContentServerName
        {
            get; set;
        }

        /// <summary>
        /// Revision der Verteilung. 
        /// Wird benötigt, um festzustellen, ob der Zustand des Pakets
        /// auf dem Gerät der Objekt-Revision entspricht.
        /// </summary>
        [DataMember]
        public int? Revision
        {
            get; set;
        }

        /// <summary>
        /// Aktueller Zustand des Pakets auf dem Contentserver.
        /// </summary>
        [DataMember]
        public PackageDistributionState? State
        {
            get; set;
        }

        /// <summary>
        /// Zeitstempel für den aktuellen Zustand, untere Grenze. 
        /// Kann mit <see cref="StateTimeTo"/> verwendet werden, um Zeitintervall zu bestimmen.
        /// </summary>
        [DataMember]
        public DateTime? StateTimeFrom
        {
            get; set;
        }

        /// <summary>
        /// Zeitstempel für den aktuellen Zustand, obere Grenze. 
        /// Kann mit <see cref="StateTimeFrom"/> verwendet werden, um Zeitintervall zu bestimmen.
        /// </summary>
        [DataMember]
        public DateTime? StateTimeTo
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
            ID = null;
            PackageIDs = null;
            PackageRevision = null;
            ContentServerIDs = null;
            ContentServerName = null;
            Revision = null;
            State = null;
            StateTimeFrom = null;
            StateTimeTo = null;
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
            // Two empty filters compare equal.
            if (obj == null)
                return false;

            var other = obj as DistributedPackageFilter;

            if (other == null)
                return false;

            return other.ID == ID &&
                ((other.PackageIDs != null && PackageIDs != null && other.PackageIDs.SequenceEqual(PackageIDs)) || (other.PackageIDs == null && PackageIDs == null)) &&
                other.PackageRevision == PackageRevision &&
                ((other.ContentServerIDs != null && ContentServerIDs != null && other.ContentServerIDs.SequenceEqual(ContentServerIDs)) || (other.ContentServerIDs == null && ContentServerIDs == null)) &&
                string.Compare(other.ContentServerName, ContentServerName) == 0 &&
                other.Revision == Revision &&
                other.State == State &&
                other.StateTimeFrom == StateTimeFrom &&
                other.StateTimeTo == StateTimeTo &&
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
            // Nullable members hash to 0 when null, so unset criteria do not affect the hash.
            var result = ID.GetHashCode() ^
                PackageRevision.GetHashCode() ^
                (ContentServerName != null ? ContentServerName.GetHashCode() : 0) ^
                Revision.GetHashCode() ^
                State.GetHashCode() ^
                StateTimeFrom.GetHashCode() ^
                StateTimeTo.GetHashCode() ^
                EntityID.GetHashCode() ^
                EntityType.GetHashCode() ^
                (EntityName != null ? EntityName.GetHashCode() : 0);
            if (PackageIDs != null)
            {
                // XOR over the elements ignores order, unlike the order-sensitive SequenceEqual in
                // Equals. That is still consistent, since equal sequences give equal hashes. Null
                // entries count as 0.
                foreach (var item in PackageIDs)
                {
                    result = result ^ (item != null ? item.GetHashCode() : 0);
                }
            }
            if (ContentServerIDs != null)
            {
                foreach (var item in ContentServerIDs)
                {
                    // Duplicate content server IDs cancel each other out in the hash.
                    result = result ^ item.GetHashCode();
                }
            }
            return result;
        }

        /// <summary>
        /// <see cref="AbstractFilter.CheckIsValid"/>
        /// </summary>
        /// <returns>true, wenn Filter nicht leer</returns>
        protected override bool CheckIsValid()
        {
            // The filter is valid once any single criterion is set. Empty collections do not
            // count, but an empty ContentServerName or EntityName string does.
            return ID != null ||
                (PackageIDs != null && PackageIDs.Any()) ||
                PackageRevision != null ||
                (ContentServerIDs != null && ContentServerIDs.Any()) ||
                ContentServerName != null ||
                Revision != null ||
                State != null ||
                StateTimeFrom != null ||
                StateTimeTo != null ||
                EntityID != null ||
                EntityType != null ||
                EntityName != null;
        }
    }
}
