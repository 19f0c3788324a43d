using System;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Contains information about the result of a user logon
    /// monitor execution.
    /// </summary>
    class LogonMonitorResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user logon is complete.
        /// </summary>
        /// <value><b>true</b> if the user logon is complete; otherwise, <b>false</b>.</value>
        public Boolean LogonCompleted { get; set; }

        /// <summary>
        /// Gets or sets the error message that should be logged. If this
        /// is null, then logon is either complete or incomplete but is not a concern.
        /// </summary>
        /// <value>The error message.</value>
        public String ErrorMessage { get; set; }
    }
}
