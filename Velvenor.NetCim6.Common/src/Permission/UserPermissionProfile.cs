using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.Permission
{
    /// <summary>
    /// Operation Service: repräsentiert die Bestandteile eines Benutzerkontos, 
    /// welche die Rechte auf Objektbesitz definieren.
    /// </summary>
    [DataContract]
    public class UserPermissionProfile
    {
        /// <summary>
        /// Rolle des angemeldeten Benutzers
        /// </summary>
        [DataMember]
        public Role Role
        {
            get; set;
        }

        /// <summary>
        /// Attribut, ob Benutzer die Berechtigung für Alle-Hostgruppen besitzt.
        /// </summary>
        [DataMember]
        public bool HasAccessToAllHostGroups
        {
            get; set;
        }

        /// <summary>
        /// Menge von zugeordneten Hostgruppen.
        /// </summary>
        [DataMember]
        public IEnumerable<string> HostGroupNames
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

            var other = obj as UserPermissionProfile;

            if (other == null)
                return false;

            // HostGroupNames must be in the same order to be equal. Null and an empty sequence
            // count as different.
            return ((other.Role == Role) && (other.HasAccessToAllHostGroups == HasAccessToAllHostGroups) &&
                ((other.HostGroupNames != null && HostGroupNames != null && other.HostGroupNames.SequenceEqual(HostGroupNames)) ||
                    (other.HostGroupNames == null && HostGroupNames == null)));
        }

        /// <summary>
        /// Gets the hash code of the instance.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Role and the all-groups flag form the starting hash.
            var hash = Role.GetHashCode() ^ HasAccessToAllHostGroups.GetHashCode();
            if (HostGroupNames != null)
            {
                foreach (var item in HostGroupNames)
                {
                    // OR is used here instead of XOR. The result stays consistent with Equals,
                    // since equal sequences yield the same bits, but collisions become more likely
                    // as names accumulate.
                    hash = hash | item.GetHashCode();
                }
            }
            return hash;
        }
    }
}
