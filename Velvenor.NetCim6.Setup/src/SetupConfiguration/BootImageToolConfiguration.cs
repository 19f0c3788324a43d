/*
 * XML settings holding the install folder for the boot image tool.
 */
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class BootImageToolConfiguration
	{
		[XmlElement]
		public string InstallFolder { get; set; }
	}
}
