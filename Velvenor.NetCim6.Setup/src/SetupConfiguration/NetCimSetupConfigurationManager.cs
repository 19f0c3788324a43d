/*
 * Persists the whole setup configuration as XML and reads it back. Loading deserializes the file,
 * then throws if any required component section is missing.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class NetCimSetupConfigurationManager
    {
        public static void SaveConfiguration(string filePath, NetCimSetupConfiguration configuration)
        {
            var serializer = new XmlSerializer(typeof(NetCimSetupConfiguration));
            // StreamWriter overwrites any existing file at filePath, and the using block closes it
            // even if serialization throws.
            using (var sw = new StreamWriter(filePath))
            {
                serializer.Serialize(sw, configuration);
            }
        }

        public static NetCimSetupConfiguration LoadConfiguration(string xmlFilePath)
        {
            NetCimSetupConfiguration configuration = null;
            var serializer = new XmlSerializer(typeof(NetCimSetupConfiguration));
            using (var streamReader = new StreamReader(xmlFilePath))
            {
                configuration = serializer.Deserialize(streamReader) as NetCimSetupConfiguration;
            }

            // Validation runs after the reader is closed, so a rejected file is not left open.
            Validate(configuration);

            return configuration;
        }

        private static void Validate(NetCimSetupConfiguration configuration)
        {
            // All five checks must pass: a null component section, or any one of the four required
            // component entries, rejects the file. The message does not say which section was
            // missing.
            if (configuration.ComponentConfiguration == null
                || configuration.ComponentConfiguration.BootImageManagementComponentConfiguration == null
                || configuration.ComponentConfiguration.ContentServerComponentConfiguration == null
                || configuration.ComponentConfiguration.NetCimServerComponent == null
                || configuration.ComponentConfiguration.VirtualOSManagementComponentConfiguration == null
                )
            {
                throw new Exception("Invalid configuration file.");
            }
        }
    }
}
