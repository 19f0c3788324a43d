using System.Configuration;

namespace Velvenor.NetCim6.Pxe.BootScript.Configuration
{
    public class BootScriptProviderBootScriptElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
        }
    }
}
