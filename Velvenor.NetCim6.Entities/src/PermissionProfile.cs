/*
 * Describes a permission profile keyed by a SID string, with a Roles integer and a flag for access
 * to all host groups. Per-group links go through HostGroupPermission.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class PermissionProfile
    {
        public PermissionProfile()
        {
            // Starts empty, so group links can be added before saving.
            this.HostGroupPermission = new HashSet<HostGroupPermission>();
        }
    
        public int ID { get; set; }
        public string SID { get; set; }
        public bool HasAccessToAllHostGroups { get; set; }
        public int Roles { get; set; }
        public System.DateTime CreationTime { get; set; }
    
        public virtual ICollection<HostGroupPermission> HostGroupPermission { get; set; }
    }
}
