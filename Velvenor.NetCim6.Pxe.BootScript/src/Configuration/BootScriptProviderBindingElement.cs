namespace Velvenor.NetCim6.Pxe.BootScript.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Represents binding element in App.config.
    /// </summary>
    public class BootScriptProviderBindingElement : ConfigurationElement
    {
        /// <summary>
        /// Gets binding port number.
        /// </summary>
        [ConfigurationProperty("port", IsRequired = true)]
        public int Port => (int)this["port"];
    }
}
