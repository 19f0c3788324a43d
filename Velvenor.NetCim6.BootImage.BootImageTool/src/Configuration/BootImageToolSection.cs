/*
 * Defines a configuration section that groups five child elements under fixed attribute names,
 * each read through the base indexer and cast to its own element type. Only "adk" is marked
 * required, while the other four may be left out of the section. Each property is read-only, so
 * the values come only from the loaded configuration.
 */
using System.Configuration;
using System.Windows.Controls;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Configuration
{
    public class BootImageToolSection : ConfigurationSection
    {
        /// <summary>
        /// Because this element is required, the configuration system rejects a section that has no
        /// "adk" element when it loads the section.
        /// </summary>
        [ConfigurationProperty("adk", IsRequired = true)]
        public BootImageToolAdkElement Adk
        {
            get { return (BootImageToolAdkElement)this["adk"]; }
        }

        [ConfigurationProperty("additionalTools", IsRequired = false)]
        public BootImageToolAdditionalToolsElement AdditionalTools
        {
            get { return (BootImageToolAdditionalToolsElement)this["additionalTools"]; }
        }

        [ConfigurationProperty("osdHandler", IsRequired = false)]
        public BootImageToolOsdHandlerElement OsdHandler
        {
            get { return (BootImageToolOsdHandlerElement)this["osdHandler"]; }
        }

        [ConfigurationProperty("winPEBackgroundImage", IsRequired = false)]
        public BootImageToolWinPEBackgroundImageElement WinPEBackgroundImage
        {
            get { return (BootImageToolWinPEBackgroundImageElement)this["winPEBackgroundImage"]; }
        }

        [ConfigurationProperty("pxeFiles", IsRequired = false)]
        public BootImageToolPxeFilesElement PxeFiles
        {
            get { return (BootImageToolPxeFilesElement) this["pxeFiles"]; }
        }
    }
}
