namespace Velvenor.NetCim6.Agent.Core.TerminalServices
{
    /// <summary>
    /// Terminal services constants the logon monitor compares with.
    /// </summary>
    static class DeviceTypeConstant
    {
        public static class TSTypeConstants
        {
            public const ConnectionState WTSActive = ConnectionState.WTSActive;
        }
    }
}
