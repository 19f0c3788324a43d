/*
 * Declares the host registration steps: showing registration for a NetCim server by host name,
 * port and SMBIOS GUID, logging on, and registering a host.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Service {
    public interface IHostRegistrationService {
        void ShowHostRegistration(string netCimServerHostName, int netCimServerPort, Guid smBiosGuid);

        void Logon();

        void RegisterHost(string hostName, Guid smBiosGuid, int hardwareTypeID, int hostGroupID, bool createJob,
                          bool shutdownEnabled, bool multicastEnabled);
    }
}
