using System.Collections.Generic;
using System.Net;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.OsdHandler.Service {
    /// <summary>
    /// Service zur Kommunikation mit dem NetCim-Server
    /// </summary>
    internal interface INetCimClientService {

        /// <summary>
        /// Meldet den NetCim-Client an den angegebenen NetCim-Server an
        /// </summary>
        /// <param name="hostName">Computername bzw. IP-Adresse des NetCim-Servers</param>
        /// <param name="port">Portnummer des NetCim-Servers</param>
        /// <param name="credential">Anmeldeinformationen für den NetCim-Server. Kann <c>NULL</c> sein.</param>
        void Logon(string hostName, int port, NetworkCredential credential = null);

        /// <summary>
        /// Listet alle verfügbaren Host-Gruppen auf dem NetCim-Server auf.
        /// </summary>
        /// <returns>Eine Auflistung mit allen Host-Gruppen.</returns>
        ICollection<HostGroup> ListHostGroups();

        /// <summary>
        /// Listet alle verfügbaren Hardwaretypen auf dem NetCim-Server auf.
        /// </summary>
        /// <returns>Eine Auflistung mit allen Hardwaretypen.</returns>
        ICollection<HardwareType> ListHardwareTypes();

        /// <summary>
        /// Meldet einen neuen Host am NetCim-Server an.
        /// </summary>
        /// <param name="hostAttributes">Eigenschaften zu registrierenden Host</param>
        /// <returns>ID des neu angelegten Hosts.</returns>
        int AddHost(HostAttributes hostAttributes);

        /// <summary>
        /// Erstellt einen Job für den angegebenen Host
        /// </summary>
        /// <param name="hostID">ID des betreffenden Hosts.</param>
        /// <param name="enableShutdown">Gibt an, dass der Host nach Abschluss des Jobs ausgeschaltet wird.</param>
        /// <param name="enableMulticast">Gibt an, dass Jobs per Multicast an mehrere Hosts gleichzeitig versendet werden dürfen.</param>
        void CreateJob(int hostID, bool enableShutdown, bool enableMulticast);
    }
}
