/*
 * XML settings for installing the content server, with nested user and multicast sections beside
 * plain string values.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class ContentServerConfiguration
	{
		[XmlElement]
		public string InstallFolder { get; set; }

		[XmlElement]
		public string HostName { get; set; }

		[XmlElement]
		public string ContentRootDrive { get; set; }

		[XmlElement]
		public User ServiceUser { get; set; }

		[XmlElement]
		public User NetCimAdminUser { get; set; }

		[XmlElement]
		public Multicast Multicast { get; set; }
	}
}
