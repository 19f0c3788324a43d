using System;
using System.IO;
using Multicast.Server;
using Multicast.Common;

namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 파일 전송 시작시 발생하는 이벤트 인자 클래스.
    /// </summary>
    public class SendFileStartedEventArgs : EventArgs
    {
        /// <summary>
        /// 파일
        /// </summary>
        public SendFileResourceInfo File { get; set; }
    }
}
