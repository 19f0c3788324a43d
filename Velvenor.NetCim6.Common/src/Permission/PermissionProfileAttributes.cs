using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Velvenor.NetCim6.Common.Permission
{
    /// <summary>
    /// Repräsentiert die Bestandteile eines Benutzerkontos, welche die 
    /// Rechte auf Objektbesitz definieren. Der Rückgabetyp vom 
    /// Operation Service, der vom Permission Server implementiert ist.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PermissionProfile))]
    public class PermissionProfileAttributes : IPermissionProfileAttributes, IValidatableObject
    {
        /// <summary>
        /// Id des Kontos
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "InvalidSID")]
        public string SID
        {
            get; set;
        }

        /// <summary>
        /// Sonderrechte auf den Besitz von Objekten
        /// </summary>
        [DataMember]
        public Role Roles
        {
            get; set;
        }

        /// <summary>
        /// Menge von ausgewählten Hostgruppen
        /// </summary>
        [DataMember]
        public IEnumerable<int> HostGroupIDs
        {
            get; set;
        }

        /// <summary>
        /// Gibt an, ob alle Hostgruppen dieses Kontos zugeordnet sind
        /// </summary>
        [DataMember]
        public bool HasAccessToAllHostGroups
        {
            get; set;
        }

        /// <summary>
        /// Validierung in Bezug auf mehrere Eigenschaften
        /// </summary>
        /// <param name="validationContext">der zugehörige Kontext</param>
        /// <returns>Fehlerüberprüfung</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Collects all rule violations instead of stopping at the first. An empty list means
            // the profile is valid.
            List<ValidationResult> result = new List<ValidationResult>();
            // Derjenige, der einem bestimmten Permission Profile zugeordnet wird, muss
            // einer Hostgruppe und sei es auch nur diejenige angehören und somit die Besitzrechte auf diese besitzen.
            if (!HasAccessToAllHostGroups)
            {
                // Without all-host-group access, at least one host group is required. Null and
                // empty count the same here.
                if (HostGroupIDs == null || HostGroupIDs.Count() == 0)
                {
                    result.Add(new ValidationResult("NoHostGroupDefined"));
                }
            }

            // The two ways of granting access exclude each other. The flag together with a
            // non-empty list is rejected, while the flag with null or an empty list passes.
            if (HasAccessToAllHostGroups && HostGroupIDs != null && HostGroupIDs.Count() != 0)
            {
                result.Add(new ValidationResult("HostGroupAssignmentNotPossibleIfProfileHasAccessToAllHostGroups"));
            }

            // Falls HostGroupIDs zugeordnet wird, muss diese set, non-empty sein und nur
            // richtige Ids behalten.
            if (HostGroupIDs != null && HostGroupIDs.Any())
            {
                // Host group IDs must be positive; zero and negative values fail. Duplicates are
                // not checked.
                if (HostGroupIDs.Any(x => x <= 0))
                {
                    result.Add(new ValidationResult("InvalidHostGroupID"));
                }
            }

            return result;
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

            var other = obj as PermissionProfileAttributes;

            if (other == null)
                return false;

            // The host group lists must match element by element in the same order. An empty list
            // and null count as different.
            if (string.Compare(other.SID, SID) == 0 && other.Roles == Roles)
            {
                if ((other.HostGroupIDs != null && HostGroupIDs != null && other.HostGroupIDs.SequenceEqual(HostGroupIDs))
                    || (other.HostGroupIDs == null && HostGroupIDs == null))
                {
                    return other.HasAccessToAllHostGroups == HasAccessToAllHostGroups;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the hash code of the instance.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // XOR over the IDs makes the hash independent of order. Each pair of duplicates
            // cancels out, so [3,3] hashes like an empty list.
            var hash = (SID != null ? SID.GetHashCode() : 0) ^
                Roles.GetHashCode() ^
                HasAccessToAllHostGroups.GetHashCode();
            if (HostGroupIDs != null)
            {
                foreach (var item in HostGroupIDs)
                {
                    hash = hash ^ item.GetHashCode();
                }
            }
            return hash;
        }
    }
}
