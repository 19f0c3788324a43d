/*
 * Joins a host group to a content server; PriorityOrder orders that server among the group's
 * assigned servers.
 */
namespace Velvenor.NetCim6.Entities
{
    public partial class ContentServerAssignment
    {
        public int ID { get; set; }
        public int HostGroupID { get; set; }
        public int ContentServerID { get; set; }
        public int PriorityOrder { get; set; }
    
        public virtual HostGroup HostGroup { get; set; }
        public virtual ContentServer ContentServer { get; set; }
    }
}
