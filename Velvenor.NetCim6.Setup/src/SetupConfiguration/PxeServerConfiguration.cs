/*
 * PXE server install settings: a folder, two on/off switches and the service account. Missing bool
 * elements deserialize as false.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class PxeServerConfiguration
    {
        [XmlElement]
        public string InstallFolder { get; set; }

        [XmlElement]
        public bool EnableUnknownClientSupport { get; set; }

        [XmlElement]
        public bool UseDhcpPort { get; set; }

        [XmlElement]
        public User ServiceUser { get; set; }
    }
}
