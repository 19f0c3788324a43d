/*
 * Wraps a configuration element whose single required path attribute is exposed as a string
 * through the base class indexer.
 */
using System.Configuration;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    public class ScriptsElement : ConfigurationElement
    {
        private const string PathAttributeName = "path";

        [ConfigurationProperty(PathAttributeName, IsRequired = true)]
        public string Path
        {
            get { return (string)this[PathAttributeName]; }
            set { this[PathAttributeName] = value; }
        }
    }
}
