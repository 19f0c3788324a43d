/*
 * Defines the root configuration section with required scripts and netCimServer child elements.
 * Reading it through the configuration system gives typed access to the script path and to the
 * server's address and credential, and a missing child element fails validation because both are
 * marked required.
 */
using System.Configuration;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    public class OsdHandlerSection : ConfigurationSection
    {
        private const string ScriptsElementName = "scripts";
        private const string NetCimServerElementName = "netCimServer";        

        [ConfigurationProperty(ScriptsElementName, IsRequired = true)]
        public ScriptsElement Scripts
        {
            get { return (ScriptsElement)this[ScriptsElementName]; }
            set { this[ScriptsElementName] = value; }
        }

        [ConfigurationProperty(NetCimServerElementName, IsRequired = true)]
        public NetCimServerElement NetCimServer
        {
            get { return (NetCimServerElement)this[NetCimServerElementName]; }
            set { this[NetCimServerElementName] = value; }
        }        
    }
}
