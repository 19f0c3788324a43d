using System;
using Multicast.Common;

namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 로그 이벤트 인자 클래스.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// 메시지
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 로그 레벨
        /// </summary>
        public LogLevel Level { get; set; }
    }
}
