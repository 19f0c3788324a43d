/*
 * Server install settings read from XML: folders, host name, content drive and license key.
 */
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class NetCimServerConfiguration
    {
        [XmlElement]
        public string InstallFolder { get; set; }

        [XmlElement]
        public string LicenseKey { get; set; }

        [XmlElement]
        public string HostName { get; set; }

        [XmlElement]
        public string ContentSourceRootDrive { get; set; }

        /// <summary>
        /// Database and ServiceUser are nested objects that stay null if their elements are
        /// missing.
        /// </summary>
        [XmlElement]
        public Database Database { get; set; }
        [XmlElement]
        public User ServiceUser { get; set; }
    }
}
