namespace Velvenor.NetCim6.Agent.Core.TerminalServices
{
    /// <summary>
    /// The session information asked of WTSQuerySessionInformation (WTS_INFO_CLASS); SessionInfo gives WTSINFO.
    /// </summary>
    enum SessionInfoType
    {
        SessionInfo = 24
    }
}
