/*
 * Joins a permission profile to a host group, giving a many-to-many link through its two foreign
 * keys.
 */
namespace Velvenor.NetCim6.Entities
{
    public partial class HostGroupPermission
    {
        public int ID { get; set; }
        public int PermissionProfileID { get; set; }
        public int HostGroupID { get; set; }
    
        public virtual HostGroup HostGroup { get; set; }
        public virtual PermissionProfile PermissionProfile { get; set; }
    }
}
