/*
 * Maps a configuration element with required hostName and port attributes to typed properties,
 * where each getter casts the value that the configuration base class stores under that
 * attribute's name.
 */
using System.Configuration;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    public class AddressElement : ConfigurationElement
    {
        private const string HostNameAttributeName = "hostName";
        private const string PortAttributeName = "port";

        [ConfigurationProperty(HostNameAttributeName, IsRequired = true)]
        public string HostName
        {
            get { return (string)this[HostNameAttributeName]; }
            set { this[HostNameAttributeName] = value; }
        }

        [ConfigurationProperty(PortAttributeName, IsRequired = true)]
        public int Port
        {
            // The configuration system converts the attribute text to int from the property's
            // declared type, so this cast unboxes an int that is already converted.
            get { return (int)this[PortAttributeName]; }
            set { this[PortAttributeName] = value; }
        }
    }
}
