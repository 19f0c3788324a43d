/*
 * XML general settings: the server host name and whether debug installation is enabled.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class GeneralConfiguration
    {
        [XmlElement]
        public string NetCimServerHostName { get; set; }

        [XmlElement]
        public bool EnableDebugInstallation { get; set; }
    }

}
