/*
 * Groups the server, web console and agent binaries settings under one component entry. Each is a
 * child XML element, and each stays null when that element is absent from the file.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class NetCimServerComponentConfiguration : AbstractComponentConfiguration
    {
        [XmlElement]
        public NetCimServerConfiguration NetCimServerConfiguration
        {
            get;
            set;
        }

        [XmlElement]
        public WebConsoleConfiguration WebConsoleConfiguration
        {
            get;
            set;
        }

        [XmlElement]
        public AgentBinariesConfiguration AgentBinariesConfiguration
        {
            get;
            set;
        }
    }
}
