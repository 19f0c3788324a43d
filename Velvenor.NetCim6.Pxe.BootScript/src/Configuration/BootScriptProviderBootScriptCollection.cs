namespace Velvenor.NetCim6.Pxe.BootScript.Configuration
{
    using System.Configuration;

    /// <summary>
    /// Represents bootscript collection in App.config.
    /// </summary>
    public class BootScriptProviderBootScriptCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Must match AddItemName on the BootScripts property, or entries are not recognised.
        /// </summary>
        private string propertyName = "bootScript";

        /// <summary>
        /// Gets parameter fetching method.
        /// </summary>
        [ConfigurationProperty("paramsMethod", IsRequired = true)]
        public string ParamsMethod => (string)this["paramsMethod"];

        /// <summary>
        /// Gets name of each sub node which is 'bootScript'.
        /// </summary>
        protected override string ElementName => this.propertyName;

        /// <summary>
        /// Returns name of bootscript element.
        /// </summary>
        /// <param name="element">bootscript element.</param>
        /// <returns>name of bootscript.</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // The element name is the collection key, so two bootScript entries with the same name
            // clash when the section is read.
            return ((BootScriptProviderBootScriptElement)element).Name;
        }

        /// <summary>
        /// Creates bootscript element.
        /// </summary>
        /// <returns>new bootscript element.</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // The configuration reader calls this for each bootScript entry before filling in its
            // attributes.
            return new BootScriptProviderBootScriptElement();
        }
    }
}
