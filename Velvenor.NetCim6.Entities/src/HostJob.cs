/*
 * Describes one job for a host: its type, state and last state, an argument string and the time it
 * becomes available. It also carries flags for rebuild, Wake-on-LAN, multicast and shutdown, and
 * whether it was pushed to the host.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class HostJob
    {
        public int ID { get; set; }
        public int HostID { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public bool Rebuild { get; set; }
        public bool WakeOnLanEnabled { get; set; }
        public bool MulticastEnabled { get; set; }
        public System.DateTime AvailableTime { get; set; }
        public int State { get; set; }
        public int LastState { get; set; }
        public string Arguments { get; set; }
        public System.DateTime CreationTime { get; set; }
        public bool PushedToHost { get; set; }
        public bool ShutdownEnabled { get; set; }
    
        public virtual Host Host { get; set; }
    }
}
