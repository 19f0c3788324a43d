/*
 * XML settings holding the install folder for the agent binaries.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class AgentBinariesConfiguration
    {
        [XmlElement]
        public string InstallFolder { get; set; }
    }
}
