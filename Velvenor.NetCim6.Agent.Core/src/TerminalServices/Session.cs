using System;

namespace Velvenor.NetCim6.Agent.Core.TerminalServices
{
    /// <summary>
    /// Encapsulates information about a user's session.
    /// </summary>
    class Session
    {
        #region Properties

        /// <summary>
        /// Gets or sets the session ID.
        /// </summary>
        /// <value>The session ID.</value>
        public Int32 SessionID { get; set; }

        /// <summary>
        /// Gets or sets the user domain.
        /// </summary>
        /// <value>The user domain.</value>
        public String UserDomain { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public String UserName { get; set; }

        /// <summary>
        /// Gets the name of the user logon.
        /// </summary>
        /// <value>The name of the user logon.</value>
        public String UserLogonName
        { 
            // Computed on every read, so it follows later changes to UserDomain and UserName.
            get 
            {
                // With no domain, or an empty one, only the user name is returned, and that may
                // itself be null.
                if (!String.IsNullOrEmpty(UserDomain))
                {
                    // A single backslash joins the parts, so domain CORP and user ann give
                    // CORP\ann.
                    return String.Format("{0}\\{1}", UserDomain, UserName);
                }
                return UserName;
            }
        }

        /// <summary>
        /// Gets or sets the name of the win station.
        /// </summary>
        /// <value>The name of the win station.</value>
        public String WinStationName { get; set; }

        /// <summary>
        /// Gets or sets the logon time.
        /// </summary>
        /// <value>The logon time.</value>
        public DateTime LogonTime { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public ConnectionState State { get; set; }

        #endregion
    }
}
