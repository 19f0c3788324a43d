namespace Velvenor.NetCim6.Pxe.BootScript.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Represents content server element in App.config.
    /// </summary>
    public class BootScriptProviderContentServerElement : ConfigurationElement
    {
        /// <summary>
        /// Gets root path of the content server.
        /// </summary>
        [ConfigurationProperty("rootPath", IsRequired = true)]
        public string RootPath => (string)this["rootPath"];
    }
}
