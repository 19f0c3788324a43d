namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// State of a user login.
    /// </summary>
    enum UserLogonState
    {
        /// <summary>
        /// A logon starts as Pending and ends as Success or Error.
        /// </summary>
        Pending, Success, Error
    }
}
