/*
 * Maps one configuration element whose required "path" attribute is read back through the indexer
 * as a string.
 */
using System.Configuration;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Configuration
{
    public class BootImageToolPxeFilesElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
        }
    }
}
