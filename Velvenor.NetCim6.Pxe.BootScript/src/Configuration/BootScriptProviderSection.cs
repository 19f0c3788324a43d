namespace Velvenor.NetCim6.Pxe.BootScript.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Represents bootscript provider element in App.config.
    /// </summary>
    public class BootScriptProviderSection : ConfigurationSection
    {
        /// <summary>
        /// Gets enabled flag for bootscript provider.
        /// </summary>
        [ConfigurationProperty("enabled", IsRequired = true)]
        public bool Enabled => (bool)this["enabled"];

        /// <summary>
        /// Gets binding element.
        /// </summary>
        [ConfigurationProperty("binding", IsRequired = true)]
        public BootScriptProviderBindingElement Binding => (BootScriptProviderBindingElement)this["binding"];

        /// <summary>
        /// Gets content server information.
        /// </summary>
        [ConfigurationProperty("contentServer", IsRequired = true)]
        public BootScriptProviderContentServerElement ContentServer => (BootScriptProviderContentServerElement)this["contentServer"];

        /// <summary>
        /// Gets the list of bootscripts.
        /// </summary>
        [ConfigurationProperty("bootScripts", IsRequired = true)]
        [ConfigurationCollection(typeof(BootScriptProviderBootScriptCollection), AddItemName = "bootScript")]
        public BootScriptProviderBootScriptCollection BootScripts => (BootScriptProviderBootScriptCollection)this["bootScripts"];
    }
}
