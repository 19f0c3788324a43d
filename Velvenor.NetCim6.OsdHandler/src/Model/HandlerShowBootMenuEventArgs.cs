/*
 * Event data for showing the boot menu: the sequences to list, a timeout, a password hash, the job
 * state and the host name.
 */
using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerShowBootMenuEventArgs : EventArgs
    {
        #region Properties

        public List<OsdSequence> OsdSequences { get; set; }

        public Int32 BootMenuTimeout { get; set; }

        public String HostManagementPasswordHash { get; set; }

        public JobState JobState { get; set; }

        public String HostName { get; set; }

        #endregion
    }
}
