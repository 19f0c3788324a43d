/*
 * Exposes the application's configuration object through a single read-only property.
 */
using Velvenor.NetCim6.BootImage.BootImageTool.Model;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Service {
    public interface IConfigurationService {
        ApplicationConfiguration ApplicationConfiguration { get; }
    }
}
