/*
 * XML-serializable multicast settings: the interface address and command port, plus the sender's
 * address, port and send rate, each written as its own element.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class Multicast
    {
        [XmlElement]
        public string MulticastInterfaceIPAddress { get; set; }

        [XmlElement]
        public int MulticastCommandPort { get; set; }

        [XmlElement]
        public string MulticastSenderIPAddress { get; set; }

        [XmlElement]
        public int MulticastSenderPort { get; set; }

        [XmlElement]
        public int MulticastSendRate { get; set; }
    }
}
