using System;
using System.IO;
using System.Net;
using System.Reflection;
using Multicast.Server;
using Multicast.Common;

namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 멀티캐스트 제공 서버 클래스.
    /// </summary>
    public class MulticastProviderServer : IMulticastProviderServer
    {
        /// <summary>
        /// 내부 멀티캐스트 서버
        /// </summary>
        private global::Multicast.Server.MulticastProviderServer server;

        /// <summary>
        /// The resolver is hooked in the static constructor so it is in place before any member
        /// that touches the inner server type is first compiled and forces MFTServerNET to load.
        /// </summary>
        static MulticastProviderServer()
        {
            // Resolution only reaches this handler when normal probing fails, so MFTServerNET.dll
            // must not sit beside this assembly or it would be loaded without regard to bitness.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                // Only the MFTServerNET assembly is redirected; any other failed lookup falls
                // through to the null below so other resolvers or the default failure still apply.
                if (new AssemblyName(e.Name).Name.Equals("MFTServerNET", StringComparison.InvariantCultureIgnoreCase))
                {
                    // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the folder
                    // follows the process bitness rather than the OS; a 32-bit process on 64-bit
                    // Windows still loads x86\MFTServerNET.dll.
                    var machineType = IntPtr.Size == 4 ? "x86" : "x64";
                    var relativePath = string.Format(@"{0}\MFTServerNET.dll", machineType);

                    // The path is built from this assembly's own folder, not the current
                    // directory, so the component is found wherever the host starts from. LoadFile
                    // throws if the subfolder or file is absent.
                    return Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), relativePath));
                }

                return null;
            };
        }

        /// <summary>
        /// 멀티캐스트 제공 서버 클래스 생성자.
        /// </summary>
        /// <param name="rootPath">다운로드 가능한 파일이 있는 경로 (서버컴퓨터에 유효한 경로)</param>
        /// <param name="serverIPAddress">서버에 대한 IP주소</param>
        /// <param name="commandPort">서비스에 대한 포트 (TCP)</param>
        /// <param name="multicastIPAddress">멀티캐스트 IP주소 (UDP)</param>
        /// <param name="multicastPort">멀티캐스트 포트 (UDP)</param>
        /// <param name="chunkSize">파일 최대 분할 크기</param>
        /// <param name="uploadRate">최소 업로드 속도(Bytes/s)</param>
        /// <param name="ttl">패킷 유지 시간</param>
        /// <param name="logLevel">로그 레벨</param>
        public MulticastProviderServer(string rootPath, IPAddress serverIPAddress, int commandPort, IPAddress multicastIPAddress, int multicastPort, int chunkSize, int uploadRate, int ttl, Velvenor.NetCim6.Multicast.Server.LogLevel logLevel)
        {
            // Unknown, or any value cast into the enum outside its members, maps to null and is
            // rejected before the inner server is built.
            global::Multicast.Common.LogLevel? level = this.ConvertLogLevel(logLevel);

            if (!level.HasValue)
                throw new ArgumentException("logLevel");

            string serviceURL = string.Format("tcp://{0}:{1}", serverIPAddress, commandPort);
            string transportURL = string.Format("asio://{0};{1}:{2}", serverIPAddress, multicastIPAddress, multicastPort);

            this.server = new global::Multicast.Server.MulticastProviderServer(rootPath, serviceURL, transportURL, chunkSize, uploadRate, ttl, level.Value);

            // Handlers are attached before Start can be called, so the first registrations and log
            // lines are not missed.
            this.server.ClientRegistered += this.OnClientRegistered;
            this.server.ClientUnregistered += this.OnClientUnregistered;
            this.server.SendFileStarted += this.OnSendFileStarted;
            this.server.SendFileCompleted += this.OnSendFileCompleted;
            this.server.LoggingMessage += this.OnLogMessageReceived;
        }

        /// <summary>
        /// 클라이언트 등록시 발생하는 이벤트.
        /// </summary>
        public event EventHandler<ClientRegisteredEventArgs> ClientRegistered;

        /// <summary>
        /// 클라이언트 등록 해제시 발생하는 이벤트.
        /// </summary>
        public event EventHandler<ClientUnregisteredEventArgs> ClientUnregistered;

        /// <summary>
        /// 파일 전송 시작시 발생하는 이벤트.
        /// </summary>
        public event EventHandler<SendFileStartedEventArgs> SendFileStarted;

        /// <summary>
        /// 파일 전송 종료시 발생하는 이벤트.
        /// </summary>
        public event EventHandler<SendFileCompletedEventArgs> SendFileCompleted;

        /// <summary>
        /// 로그 메시지 수신시 발생하는 이벤트.
        /// </summary>
        public event EventHandler<LogEventArgs> LogMessageReceived;

        /// <summary>
        /// 멀티캐스트 서버 시작.
        /// </summary>
        public void Start()
        {
            // Start and Stop only pass through to the inner server; no state is kept here, so
            // repeated or out-of-order calls behave as the inner server decides.
            this.server.Start();
        }

        /// <summary>
        /// 멀티캐스트 서버 종료.
        /// </summary>
        public void Stop()
        {
            this.server.Stop();
        }

        #region == Convert methods ==

        /// <summary>
        /// 로그 레벨 변환.
        /// </summary>
        /// <param name="logLevel">로그 레벨</param>
        /// <returns>로그 레벨</returns>
        private global::Multicast.Common.LogLevel? ConvertLogLevel(Velvenor.NetCim6.Multicast.Server.LogLevel logLevel)
        {
            switch (logLevel)
            {
                case Velvenor.NetCim6.Multicast.Server.LogLevel.Trace:
                    return global::Multicast.Common.LogLevel.Trace;

                case Velvenor.NetCim6.Multicast.Server.LogLevel.Debug:
                    return global::Multicast.Common.LogLevel.Debug;

                case Velvenor.NetCim6.Multicast.Server.LogLevel.Info:
                    return global::Multicast.Common.LogLevel.Info;

                case Velvenor.NetCim6.Multicast.Server.LogLevel.Warning:
                    return global::Multicast.Common.LogLevel.Warning;

                case Velvenor.NetCim6.Multicast.Server.LogLevel.Error:
                    return global::Multicast.Common.LogLevel.Error;

                case Velvenor.NetCim6.Multicast.Server.LogLevel.Fatal:
                    return global::Multicast.Common.LogLevel.Fatal;

                case Velvenor.NetCim6.Multicast.Server.LogLevel.Off:
                    return global::Multicast.Common.LogLevel.Off;
            }

            // Null signals a level the inner server has no match for; the caller turns it into an
            // ArgumentException.
            return null;
        }

        /// <summary>
        /// 로그 레벨 변환.
        /// </summary>
        /// <param name="logLevel">로그 레벨</param>
        /// <returns>로그 레벨</returns>
        private Velvenor.NetCim6.Multicast.Server.LogLevel ConvertLogLevel(global::Multicast.Common.LogLevel logLevel)
        {
            switch (logLevel)
            {
                case global::Multicast.Common.LogLevel.Trace:
                    return Velvenor.NetCim6.Multicast.Server.LogLevel.Trace;

                case global::Multicast.Common.LogLevel.Debug:
                    return Velvenor.NetCim6.Multicast.Server.LogLevel.Debug;

                case global::Multicast.Common.LogLevel.Info:
                    return Velvenor.NetCim6.Multicast.Server.LogLevel.Info;

                case global::Multicast.Common.LogLevel.Warning:
                    return Velvenor.NetCim6.Multicast.Server.LogLevel.Warning;

                case global::Multicast.Common.LogLevel.Error:
                    return Velvenor.NetCim6.Multicast.Server.LogLevel.Error;

                case global::Multicast.Common.LogLevel.Fatal:
                    return Velvenor.NetCim6.Multicast.Server.LogLevel.Fatal;

                case global::Multicast.Common.LogLevel.Off:
                    return Velvenor.NetCim6.Multicast.Server.LogLevel.Off;
            }

            // Inner levels with no match here are reported as Unknown rather than throwing, so a
            // log event is never lost over its level.
            return Velvenor.NetCim6.Multicast.Server.LogLevel.Unknown;
        }
        #endregion

        #region == 이벤트 핸들러 ==

        /// <summary>
        /// 클라이언트 등록시 발생하는 이벤트 핸들러.
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 인자</param>
        private void OnClientRegistered(object sender, global::Multicast.Server.ClientRegisteredEventArgs e)
        {
            // Copying the delegate first means a subscriber removed on another thread between the
            // null test and the call cannot cause a NullReferenceException.
            EventHandler<ClientRegisteredEventArgs> handler = this.ClientRegistered;

            if (handler != null)
            {
                // A fresh wrapper object is built so hosts only see this library's types and never
                // the inner server's client object.
                ClientRegisteredEventArgs eventArgs = new ClientRegisteredEventArgs() { Client = new MulticastClient() { IPAddress = e.Client.IPAddress } };
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// 클라이언트 등록 해제시 발생하는 이벤트 핸들러.
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 인자</param>
        private void OnClientUnregistered(object sender, global::Multicast.Server.ClientUnregisteredEventArgs e)
        {
            EventHandler<ClientUnregisteredEventArgs> handler = this.ClientUnregistered;

            if (handler != null)
            {
                ClientUnregisteredEventArgs eventArgs = new ClientUnregisteredEventArgs() { Client = new MulticastClient() { IPAddress = e.Client.IPAddress } };
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// 파일 전송 종료시 발생하는 이벤트 핸들러.
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 인자</param>
        private void OnSendFileCompleted(object sender, global::Multicast.Server.SendFileCompletedEventArgs e)
        {
            EventHandler<SendFileCompletedEventArgs> handler = this.SendFileCompleted;

            if (handler != null)
            {
                // Only the relative path is carried over; no other field of the inner file info
                // reaches subscribers.
                SendFileCompletedEventArgs eventArgs = new SendFileCompletedEventArgs() { File = new SendFileResourceInfo { RelativeFilePath = e.File.RelativeFilePath } };
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// 파일 전송 시작시 발생하는 이벤트 핸들러.
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 인자</param>
        private void OnSendFileStarted(object sender, global::Multicast.Server.SendFileStartedEventArgs e)
        {
            EventHandler<SendFileStartedEventArgs> handler = this.SendFileStarted;

            if (handler != null)
            {
                SendFileStartedEventArgs eventArgs = new SendFileStartedEventArgs() { File = new SendFileResourceInfo { RelativeFilePath = e.File.RelativeFilePath } };
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// 로그 메시지 수신 이벤트 핸들러.
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 인자</param>
        private void OnLogMessageReceived(object sender, global::Multicast.Server.LogEventArgs e)
        {
            EventHandler<LogEventArgs> handler = this.LogMessageReceived;

            if (handler != null)
            {
                // The inner level is cast to the common enum before mapping back, so a level
                // outside the known set arrives as Unknown.
                LogEventArgs eventArgs = new LogEventArgs() { Message = e.Message, Level = this.ConvertLogLevel((global::Multicast.Common.LogLevel)e.Level) };
                handler(this, eventArgs);
            }
        }
        #endregion
    }
}
