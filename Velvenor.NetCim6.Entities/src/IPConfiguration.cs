/*
 * Holds one address and subnet mask, both as raw bytes, for a network interface, with creation and
 * modification times.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class IPConfiguration
    {
        public int ID { get; set; }
        public int NetworkInterfaceID { get; set; }
        public byte[] Address { get; set; }
        public byte[] SubnetMask { get; set; }
        public System.DateTime CreationTime { get; set; }
        public System.DateTime ModificationTime { get; set; }
    
        public virtual NetworkInterface NetworkInterface { get; set; }
    }
}
