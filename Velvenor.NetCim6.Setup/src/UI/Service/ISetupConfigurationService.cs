/*
 * Contract for writing the current setup configuration to a file at the given path.
 */
using Velvenor.NetCim6.Setup.SetupConfiguration;
using Velvenor.NetCim6.Setup.UI.Model;
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Setup.UI.Service
{
    internal interface ISetupConfigurationService
    {
        void Save(string filePath);
    }
}
