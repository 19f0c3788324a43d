using Velvenor.NetCim6.BootImage.BootImageTool.Configuration;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using System.Configuration;
using System.ServiceModel.Configuration;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Service
{
    /// <summary>
    /// Implementation of IConfigurationService.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        /// <summary>
        /// Must match the custom section's element name in the application configuration file.
        /// </summary>
        private const string ConfigSectionBootImageTool = "bootImageTool";

        /// <summary>
        /// Read once in the constructor. Later edits to the configuration file are not seen by this
        /// instance.
        /// </summary>
        private ApplicationConfiguration applicationConfiguration;

        /// <summary>
        /// Constructor. Gets simple configurations from command line configuration file.
        /// Wraps the application configuration into an ApplicationConfiguration model object.
        /// </summary>
        public ConfigurationService()
        {
            // get custom section from configuration file
            BootImageToolSection customSection = (BootImageToolSection)ConfigurationManager.GetSection(ConfigSectionBootImageTool);

            // get management server from client section in configuration file
            System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ChannelEndpointElement endpoint = ServiceModelSectionGroup.GetSectionGroup(configuration).Client.Endpoints[0];

            // assign to configuration object
            applicationConfiguration = new ApplicationConfiguration
            {
                AdkInstallationPath = customSection.Adk.InstallationPath,
                AdditionalToolsPath = customSection.AdditionalTools.Path,
                OsdHandlerPath = customSection.OsdHandler.Path,
                ManagementServer = endpoint.Address.Host,
                PxeFilesPath = customSection.PxeFiles.Path,
                WinPEBackgroundImagePath = customSection.WinPEBackgroundImage.Path
            };
        }

        /// <summary>
        /// Implementation of the IConfigurationService.ApplicationConfiguration property.
        /// </summary>
        public ApplicationConfiguration ApplicationConfiguration { get { return applicationConfiguration; } }
    }
}
