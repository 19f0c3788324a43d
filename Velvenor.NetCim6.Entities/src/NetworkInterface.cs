/*
 * Describes one network interface of a host, with a MAC address stored as raw bytes and the IP
 * configurations bound to it.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class NetworkInterface
    {
        public NetworkInterface()
        {
            // Starts empty, so addresses can be added to a new interface before saving.
            this.IPConfiguration = new HashSet<IPConfiguration>();
        }
    
        public int ID { get; set; }
        public int HostID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte[] MacAddress { get; set; }
        public System.DateTime CreationTime { get; set; }
    
        public virtual Host Host { get; set; }
        public virtual ICollection<IPConfiguration> IPConfiguration { get; set; }
    }
}
