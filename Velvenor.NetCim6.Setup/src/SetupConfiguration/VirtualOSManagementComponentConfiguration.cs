/*
 * Component entry whose tool settings map to the XML element VOSToolConfiguration rather than to
 * the property's own name.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class VirtualOSManagementComponentConfiguration : AbstractComponentConfiguration
    {
        [XmlElement(ElementName = "VOSToolConfiguration")]
        public VirtualOSToolConfiguration VirtualOSToolConfiguration
        {
            get;
            set;
        }
    }
}
