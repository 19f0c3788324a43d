/*
 * Root of the setup XML document, holding the general settings and the per-component sections.
 */
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
	public class NetCimSetupConfiguration
	{
		[XmlElement]
		public GeneralConfiguration GeneralConfiguration { get; set; }

		[XmlElement]
		public ComponentConfiguration ComponentConfiguration { get; set; }
	}
}
