using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// The deployment settings of a host: its host group's boot settings and sequences.
    /// </summary>
    public class DeploymentConfig
    {
        public bool NativeBootEnabled { get; set; }
        public int BootMenuTimeout { get; set; }
        public string HostPasswordHash { get; set; }
        public List<DeploymentSequenceConfig> Sequences { get; set; }
    }
}
