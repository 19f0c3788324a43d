/*
 * XML section for the boot image management component. It adds boot image tool and OSD handler
 * binaries settings to the inherited desired state attribute.
 */
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class BootImageManagementComponentConfiguration : AbstractComponentConfiguration
    {
        [XmlElement]
        public BootImageToolConfiguration BootImageToolConfiguration { get; set; }

        [XmlElement]
        public OsdHandlerBinariesConfiguration OsdHandlerBinariesConfiguration { get; set; }
    }
}
