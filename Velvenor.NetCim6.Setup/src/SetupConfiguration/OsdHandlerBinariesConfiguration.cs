/*
 * Holds only the install folder for the handler binaries, as an XML element.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class OsdHandlerBinariesConfiguration
    {
        [XmlElement]
        public string InstallFolder { get; set; }
    }
}
