/*
 * Holds four string settings with public setters; each stays null until assigned, with no
 * validation.
 */
namespace Velvenor.NetCim6.Core
{
    class AppConfig
    {
        public string NetCimVersion { get; set; }
        public string LicenseKey { get; set; }
        public string PackageRootPath { get; set; }
        public string NetCimEntitiesConnectionString { get; set; }
    }
}
