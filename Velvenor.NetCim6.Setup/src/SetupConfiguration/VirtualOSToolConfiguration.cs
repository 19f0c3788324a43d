/*
 * Install and data folder paths for the virtual OS tool, each stored as an XML element.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class VirtualOSToolConfiguration
    {
        [XmlElement]
        public string InstallFolder { get; set; }

        [XmlElement]
        public string DataFolder { get; set; }
    }
}
