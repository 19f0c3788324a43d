using System;
using Multicast.Server;

namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 클라이언트 등록 이벤트인자 클래스.
    /// </summary>
    public class ClientRegisteredEventArgs : EventArgs
    {
        /// <summary>
        /// 클라이언트
        /// </summary>
        public MulticastClient Client { get; set; }
    }
}
