using System.Configuration;

namespace Velvenor.NetCim6.Pxe.BootServer.Configuration
{
    public class PxeBootServerSection : ConfigurationSection
    {
        [ConfigurationProperty("enabled", IsRequired = true)]
        public bool Enabled
        {
            get { return (bool)this["enabled"]; }
        }

        [ConfigurationProperty("supportUnknownClients", IsRequired = true)]
        public bool SupportUnknownClients
        {
            get { return (bool)this["supportUnknownClients"]; }
        }

        [ConfigurationProperty("useDhcpPort", IsRequired = true)]
        public bool UseDhcpPort
        {
            get { return (bool)this["useDhcpPort"]; }
        }
    }
}
