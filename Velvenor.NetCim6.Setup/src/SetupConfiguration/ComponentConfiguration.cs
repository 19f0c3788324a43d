/*
 * Groups the four component sections of the setup document, each serialized as its own child
 * element.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class ComponentConfiguration
    {
        [XmlElement]
        public NetCimServerComponentConfiguration NetCimServerComponent { get; set; }

        [XmlElement]
        public ContentServerComponentConfiguration ContentServerComponentConfiguration { get; set; }

        [XmlElement]
        public BootImageManagementComponentConfiguration BootImageManagementComponentConfiguration { get; set; }

        /// <summary>
        /// The XML element is named VOSManagementComponentConfiguration rather than after the
        /// property, so files must use that name.
        /// </summary>
        [XmlElement(ElementName = "VOSManagementComponentConfiguration")]
        public VirtualOSManagementComponentConfiguration VirtualOSManagementComponentConfiguration { get; set; }
    }
}
