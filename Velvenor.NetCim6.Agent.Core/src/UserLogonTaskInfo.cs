using System;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Encapsulates information about a user logon scheduled task that
    /// monitors the user's logon status.
    /// </summary>
    class UserLogonTaskInfo
    {
        
        /// <summary>
        /// Gets or sets the user domain name. This
        /// is important for when the computer
        /// is joined to a domain.
        /// </summary>
        /// <value>The user domain name.</value>
        public String UserDomainName { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public String UserName { get; set; }

        /// <summary>
        /// Gets or sets the logon timeout.
        /// </summary>
        /// <value>The logon timeout.</value>
        public Int32 LogonTimeout { get; set; }

        /// <summary>
        /// Gets or sets the logon success wait time.
        /// </summary>
        /// <value>The logon success wait time.</value>
        public Int32 LogonSuccessWaitTime { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public UserLogonState State { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public String ErrorMessage { get; set; }


    }
}
