using System;
using Multicast.Server;

namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 멀티캐스트 제공 서버 인터페이스.
    /// </summary>
    public interface IMulticastProviderServer
    {
        /// <summary>
        /// 클라이언트 등록시 발생하는 이벤트.
        /// </summary>
        event EventHandler<ClientRegisteredEventArgs> ClientRegistered;

        /// <summary>
        /// 클라이언트 등록 해제시 발생하는 이벤트.
        /// </summary>
        event EventHandler<ClientUnregisteredEventArgs> ClientUnregistered;

        /// <summary>
        /// 파일 전송 시작시 발생하는 이벤트.
        /// </summary>
        event EventHandler<SendFileStartedEventArgs> SendFileStarted;

        /// <summary>
        /// 파일 전송 종료시 발생하는 이벤트.
        /// </summary>
        event EventHandler<SendFileCompletedEventArgs> SendFileCompleted;

        /// <summary>
        /// 로그 메시지 수신시 발생하는 이벤트.
        /// </summary>
        event EventHandler<LogEventArgs> LogMessageReceived;

        /// <summary>
        /// 멀티캐스트 서버 시작.
        /// </summary>
        void Start();

        /// <summary>
        /// 멀티캐스트 서버 종료.
        /// </summary>
        void Stop();
    }
}
