using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.PackageManagement
{
    /// <summary>
    /// Datenstruktur: Repräsentiert eine ausgelieferte Software im Package Manager.
    /// </summary>
    [DataContract]
    public class DistributedPackage
    {
        /// <summary>
        /// ID der ausgelieferten Software
        /// </summary>
        [DataMember]
        public int ID
        {
            get; set;
        }

        /// <summary>
        /// ID des Pakets
        /// </summary>
        [DataMember]
        public string PackageID
        {
            get; set;
        }

        /// <summary>
        /// Revision des Pakets
        /// </summary>
        [DataMember]
        public int PackageRevision
        {
            get; set;
        }

        /// <summary>
        /// ID des Contentservers, auf den das Paket ausgeliefert wird
        /// </summary>
        [DataMember]
        public int ContentServerID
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
        public int Revision
        {
            get; set;
        }

        /// <summary>
        /// Aktueller Zustand des Pakets auf dem Contentserver.
        /// </summary>
        [DataMember]
        public PackageDistributionState State
        {
            get; set;
        }

        /// <summary>
        /// Zeitstempel für den aktuellen Zustand
        /// </summary>
        [DataMember]
        public DateTime StateTime
        {
            get; set;
        }

        /// <summary>
        /// Falls der Zustand <see cref="PackageDistributionState.Failed"/> ist, wird hier die Beschreibung eingetragen.
        /// </summary>
        [DataMember]
        public string ErrorMessage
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
        /// Attribut: Zuweisung von NMDB-Geräten
        /// </summary>
        [DataMember]
        public bool IsAllocated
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

            // Any subclass instance is accepted via as, so comparing a base instance with a
            // derived one only looks at these members.
            var other = obj as DistributedPackage;

            if (other == null)
                return false;

            // ID is not part of equality. Two rows with different IDs but the same package,
            // server, state and entity are equal.
            return string.Compare(other.PackageID, PackageID) == 0 &&
                other.PackageRevision == PackageRevision &&
                other.ContentServerID == ContentServerID &&
                string.Compare(other.ContentServerName, ContentServerName) == 0 &&
                other.Revision == Revision &&
                other.State == State &&
                other.StateTime == StateTime &&
                string.Compare(other.ErrorMessage, ErrorMessage) == 0 &&
                other.EntityID == EntityID &&
                other.EntityType == EntityType &&
                string.Compare(other.EntityName, EntityName) == 0 &&
                object.Equals(other.IsAllocated, IsAllocated);
        }

        /// <summary>
        /// Gets the hash code of the instance.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Mirrors Equals: every member except ID goes into the hash, so equal objects always
            // hash equally.
            return (PackageID != null ? PackageID.GetHashCode() : 0) ^
                PackageRevision.GetHashCode() ^
                ContentServerID.GetHashCode() ^
                (ContentServerName != null ? ContentServerName.GetHashCode() : 0) ^
                Revision.GetHashCode() ^
                State.GetHashCode() ^
                StateTime.GetHashCode() ^
                (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0) ^
                EntityID.GetHashCode() ^
                EntityType.GetHashCode() ^
                (EntityName != null ? EntityName.GetHashCode() : 0) ^
                IsAllocated.GetHashCode();
        }
    }
}
