using System.Net;

namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 멀티캐스트 클라이언트 클래스.
    /// </summary>
    public class MulticastClient
    {
        /// <summary>
        /// IP 주소
        /// </summary>
        public IPAddress IPAddress { get; set; }
    }
}
