/*
 * XML section for the content server component, adding content server and PXE server settings to
 * the inherited desired state.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class ContentServerComponentConfiguration : AbstractComponentConfiguration
	{
		[XmlElement]
		public ContentServerConfiguration ContentServerConfiguration { get; set; }

		[XmlElement]
		public PxeServerConfiguration PxeServerConfiguration { get; set; }
	}
}
