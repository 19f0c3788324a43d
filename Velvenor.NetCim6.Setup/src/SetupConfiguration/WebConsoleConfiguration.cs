/*
 * Holds only the web console's install folder, serialized as an XML element.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class WebConsoleConfiguration
    {
        [XmlElement]
        public string InstallFolder { get; set; }
    }
}
