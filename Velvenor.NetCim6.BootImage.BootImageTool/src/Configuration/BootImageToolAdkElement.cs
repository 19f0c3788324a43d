/*
 * Maps one configuration element whose required "installationPath" attribute is exposed as a
 * read-only string cast from the indexer value.
 */
using System.Configuration;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Configuration
{
    public class BootImageToolAdkElement : ConfigurationElement
    {
        [ConfigurationProperty("installationPath", IsRequired = true)]
        public string InstallationPath
        {
            get { return (string) this["installationPath"]; }
        }
    }
}
