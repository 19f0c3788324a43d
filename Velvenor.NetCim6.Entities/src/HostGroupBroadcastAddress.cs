/*
 * Stores one broadcast address of a host group as raw bytes, with Enabled and UserDefined flags.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class HostGroupBroadcastAddress
    {
        public int ID { get; set; }
        public int HostGroupID { get; set; }
        /// <summary>
        /// Raw bytes; this type does not fix their count.
        /// </summary>
        public byte[] BroadcastAddress { get; set; }
        public bool Enabled { get; set; }
        public bool UserDefined { get; set; }
        public System.DateTime CreationTime { get; set; }
    
        public virtual HostGroup HostGroup { get; set; }
    }
}
