namespace Velvenor.NetCim6.Agent.Core.TerminalServices
{
    /// <summary>
    /// The connection state of a terminal services session (WTS_CONNECTSTATE_CLASS), marshalled as an int.
    /// </summary>
    enum ConnectionState
    {
        WTSActive,
        WTSConnected,
        WTSConnectQuery,
        WTSShadow,
        WTSDisconnected,
        WTSIdle,
        WTSListen,
        WTSReset,
        WTSDown,
        WTSInit
    }
}
