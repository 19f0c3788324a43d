/*
 * Event data for registering a host: the server host name and port, plus an SMBIOS GUID.
 */
using System;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerRegisterHostEventArgs : EventArgs
    {

        #region Properties

        public string NetCimServerHostName { get; set; }

        public int NetCimServerPort { get; set; }

        public Guid SMBiosGuid { get; set; }

        #endregion

    }
}
