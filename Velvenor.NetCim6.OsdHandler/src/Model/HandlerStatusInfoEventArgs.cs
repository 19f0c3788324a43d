/*
 * Event data carrying the firmware type and host name, matching the parameters of
 * StatusService.SetHeader.
 */
using System;
using Velvenor.NetCim6.OsdHandler.Core;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerStatusInfoEventArgs : EventArgs
    {
        #region Properties

        public FirmwareType FirmwareType { get; set; }

        public String HostName { get; set; }

        #endregion
    }
}
