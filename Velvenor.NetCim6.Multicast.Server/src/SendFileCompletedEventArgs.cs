using System;
using System.IO;
using Multicast.Server;
using Multicast.Common;

namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 파일 전송 종료시 발생하는 이벤트 인자 클래스.
    /// </summary>
    public class SendFileCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// 파일
        /// </summary>
        public SendFileResourceInfo File { get; set; }
    }
}
