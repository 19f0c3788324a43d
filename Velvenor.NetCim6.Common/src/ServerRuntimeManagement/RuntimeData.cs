using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ServerRuntimeManagement
{
    /// <summary>
    /// Server machine, product version, database instance and number of managed hosts.
    /// </summary>
    [DataContract]
    public class RuntimeData
    {
        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public int NumManagedHosts { get; set; }
    }
}
