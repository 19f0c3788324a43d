using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velvenor.NetCim6.Common;
namespace Velvenor.NetCim6.Agent.Core.TerminalServices
{
    /// <summary>
    /// Responsible for enumerating sessions of windows terminal services.
    /// </summary>
    class SessionHelper
    {
        #region Interop
        /// <summary>
        /// Structure for storing basic information on all active sessions.
        /// </summary>
        private struct WTS_SESSION_INFO
        {
            /// <summary>
            /// Unique identifier for this session.
            /// </summary>
            public Int32 SessionID;
            /// <summary>
            /// Geographical description of the display attached to the given session. 
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] 
            public string pWinStationName;
            /// <summary>
            /// State of the station.
            /// </summary>
            public ConnectionState State;
        }

        /// <summary>
        /// Read straight from the buffer returned by WTSQuerySessionInformation, so the field order
        /// and the SizeConst lengths set every byte offset; reordering or resizing one field shifts
        /// every field after it.
        /// </summary>
        private struct WTS_INFO
        {
            public ConnectionState State;
            public int SessionId;
            public int IncomingBytes;
            public int OutgoingBytes;
            public int IncomingFrames;
            public int OutgoingFrames;
            public int IncomingCompressedBytes;
            public int OutgoingCompressedBytes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string WinStationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
            public string Domain;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
            public string UserName;
            /// <summary>
            /// The time fields are 64-bit values; LogonTime is later read as a Windows file time.
            /// </summary>
            [MarshalAs(UnmanagedType.I8)]
            public long ConnectTime;
            [MarshalAs(UnmanagedType.I8)]
            public long DisconnectTime;
            [MarshalAs(UnmanagedType.I8)]
            public long LastInputTime;
            [MarshalAs(UnmanagedType.I8)]
            public long LogonTime;
            [MarshalAs(UnmanagedType.I8)]
            public long CurrentTime;
        }

        /// <summary>
        /// Opens the server.
        /// </summary>
        /// <param name="pServerName">Name of the server.</param>
        /// <returns></returns>
        [DllImport("wtsapi32.dll")]
        private static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);

        /// <summary>
        /// Closes the server.
        /// </summary>
        /// <param name="hServer">The server.</param>
        [DllImport("wtsapi32.dll")]
        private static extern void WTSCloseServer(IntPtr hServer);

        /// <summary>
        /// Enumerates the sessions.
        /// </summary>
        /// <param name="hServer">The server.</param>
        /// <param name="Reserved">The reserved.</param>
        /// <param name="Version">The version.</param>
        /// <param name="ppSessionInfo">The session info.</param>
        /// <param name="pCount">The count.</param>
        /// <returns></returns>
        [DllImport("wtsapi32.dll")]
        private static extern Int32 WTSEnumerateSessions(IntPtr hServer, [MarshalAs(UnmanagedType.U4)] Int32 Reserved, [MarshalAs(UnmanagedType.U4)] Int32 Version, ref IntPtr ppSessionInfo, [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);
         
        /// <summary>
        /// Queries the session information.
        /// </summary>
        /// <param name="hServer">The server.</param>
        /// <param name="sessionId">The session id.</param>
        /// <param name="wtsInfoClass">The WTS info class.</param>
        /// <param name="ppBuffer">The buffer.</param>
        /// <param name="pBytesReturned">The bytes returned.</param>
        /// <returns></returns>
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, SessionInfoType wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        /// <summary>
        /// Frees memory allocated by a terminal services function.
        /// </summary>
        /// <param name="pMemory">The memory to free.</param>
        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);
        #endregion

        #region Methods
        /// <summary>
        /// Enumerates sessions of the localhost's
        /// terminal services.
        /// </summary>
        /// <returns>The active sessions.</returns>
        public IEnumerable<Session> GetSessions()
        { 
            // Stays empty, and is returned empty, when the enumeration reports no sessions.
            List<Session> sessions = new List<Session>();
            // Mono has no terminal services (wtsapi32): no session is found, and the logon monitor waits to its timeout.
            if (Type.GetType("Mono.Runtime") != null)
                return sessions;
            //use the server handle in these calls to enumerate the sessions on the terminal server
            IntPtr hServer = WTSOpenServer("localhost");
            IntPtr ptrSessionInfo = IntPtr.Zero;

            Int32 sessionCount = 0;
            WTSEnumerateSessions(hServer, 0, 1, ref ptrSessionInfo, ref sessionCount);
            // Marshalled size of one WTS_SESSION_INFO, used as the stride between entries in the
            // native array.
            Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
           
            Int64 current = 0;
            // Pointer arithmetic is done on a 64-bit integer so it holds both 32-bit and 64-bit
            // addresses; e.g. with a stride of 12, the third entry starts 24 bytes past the start
            // of the array.
            current = (Int64)ptrSessionInfo;

            for (int i = 0; i < sessionCount; i++)
            {
                WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(
                    (System.IntPtr)current, typeof(WTS_SESSION_INFO));
                current += dataSize;

                uint bytes;
                IntPtr pBuffer;
                // Each enumerated session is queried for its full details through the same server
                // handle.
                if (!WTSQuerySessionInformation(hServer, si.SessionID, SessionInfoType.SessionInfo,
                    out pBuffer, out bytes) || pBuffer == IntPtr.Zero)
                {
                    continue;
                }
                
                WTS_INFO info = (WTS_INFO)Marshal.PtrToStructure(pBuffer,
                    typeof(WTS_INFO));
                WTSFreeMemory(pBuffer);

               // FromFileTime treats the value as 100-nanosecond ticks since 1601 UTC and returns
               // local time.
               DateTime logonTime = DateTime.FromFileTime(info.LogonTime);

                // SessionID is taken from the queried details, not from the enumeration entry.
                sessions.Add(new Session()
                {
                    SessionID = info.SessionId,
                    UserDomain = info.Domain,
                    UserName = info.UserName,
                    LogonTime = logonTime,
                    WinStationName = info.WinStationName,
                    State = info.State
                });

            }

            if (ptrSessionInfo != IntPtr.Zero)
            {
                WTSFreeMemory(ptrSessionInfo);
            }

            // Closed only after the loop, because every query above uses this handle.
            WTSCloseServer(hServer);
            return sessions;
        }
        #endregion

    }
}
