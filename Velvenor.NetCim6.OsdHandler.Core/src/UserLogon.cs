namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// A user to log on once after Windows setup, read from the sequence variable NETCIM_USER_LOGON
    /// (a JSON array). Timeouts are in milliseconds.
    /// </summary>
    public class UserLogon
    {
        public string DomainName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public int LogonTimeout { get; set; }

        public int LogonSuccessWaitTime { get; set; }

        public bool EnableForAutoLogon { get; set; }
    }
}
