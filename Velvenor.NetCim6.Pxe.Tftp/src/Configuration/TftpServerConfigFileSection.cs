using System.Configuration;

namespace Velvenor.NetCim6.Pxe.Tftp.Configuration
{
    public class TftpServerSection : ConfigurationSection
    {
        /// <summary>
        /// Required, so a missing attribute fails at section load.
        /// </summary>
        [ConfigurationProperty("enabled", IsRequired=true)]
        public bool Enabled
        {
            get { return (bool)this["enabled"]; }
        }

        /// <summary>
        /// A child element rather than an attribute, so config needs a nested rootPath element
        /// carrying a path attribute.
        /// </summary>
        [ConfigurationProperty("rootPath", IsRequired = true)]
        public TftpServerRootPathElement RootPath
        {
            get { return (TftpServerRootPathElement)this["rootPath"]; }
        }
    }

    public class TftpServerRootPathElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
        }
    }
}
