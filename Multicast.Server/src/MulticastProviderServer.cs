/*
 * Wraps a native MFTServer in a disposable .NET object that raises events for logging and for
 * client registration and unregistration. The constructor takes the native server pointer from
 * Module1.ze and stores the root path, addresses and transfer settings in fields. The private
 * callbacks turn native arguments into event-args objects and raise the matching public event.
 * Their Cdecl delegate types give them a native-callable calling convention. Dispose, whether
 * called directly or from the finalizer, ends in Stop.
 */
namespace Multicast.Server
{
    using Multicast.Common;
    using mft;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class MulticastProviderServer : IDisposable
    {
        private unsafe MFTServer* mftServer;
        /// <summary>
        /// Set to 0 by the constructor.
        /// </summary>
        private int isServerInitialized;
        private GCHandle handlerFileSendStarted;
        private GCHandle handlerFileSendFinished;
        private GCHandle handlerFatalError;
        private GCHandle handlerLoggingMessage;
        private GCHandle handlerClientRegistered;
        private GCHandle handlerClientUnregistered;
        private string _rootPath;
        private string _commandAddress;
        private string _multicastAddress;
        private ulong _chunkSize;
        private int _txRate;
        private int _maxHops;
        private Multicast.Common.LogLevel _logLevel;

        /// <summary>
        /// Synchronized on the add and remove accessors makes each subscribe or unsubscribe lock on
        /// this instance, so concurrent subscribers cannot overwrite each other's handlers.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<ClientRegisteredEventArgs> ClientRegistered;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<ClientUnregisteredEventArgs> ClientUnregistered;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<SendFileCompletedEventArgs> SendFileCompleted;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<SendFileStartedEventArgs> SendFileStarted;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<LogEventArgs> LoggingMessage;

        public unsafe MulticastProviderServer(string rootPath, string commandAddress, string multicastAddress, int chunkSize, int txRate, int maxHops, Multicast.Common.LogLevel logLevel)
        {
            // The native pointer is obtained here, before any setting is stored, and is held for
            // the object's lifetime.
            this.mftServer = Module1.ze();
            this.isServerInitialized = 0;
            this._rootPath = rootPath;
            this._commandAddress = commandAddress;
            this._multicastAddress = multicastAddress;
            // The int is widened to ulong without a check, so a chunk size of 4096 is stored as
            // 4096.
            this._chunkSize = (ulong) chunkSize;
            this._txRate = txRate;
            this._maxHops = maxHops;
            this._logLevel = logLevel;
        }

        /// <summary>
        /// Runs only if Dispose() was never called, because Dispose() suppresses finalization.
        /// </summary>
        ~MulticastProviderServer()
        {
            this.Dispose(false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches call Stop, so the disposing flag does not change what happens here.
            if (disposing)
            {
                this.Stop();
                return;
            }
            this.Stop();
        }

        /// <summary>
        /// Invoked with a native level, a character pointer and an explicit length, and raises
        /// LoggingMessage with the converted values.
        /// </summary>
        private unsafe void OnLoggingMessage(mft.LogLevel level, sbyte* message, ulong messageLen)
        {
            LogEventArgs args = new LogEventArgs();
            Multicast.Common.LogLevel level1;
            // Maps each native level to the same-named common level, so mft Warn becomes Common
            // Warn.
            switch (level)
            {
                case mft.LogLevel.Trace:
                    level1 = Multicast.Common.LogLevel.Trace;
                    break;
                case mft.LogLevel.Debug:
                    level1 = Multicast.Common.LogLevel.Debug;
                    break;
                case mft.LogLevel.Info:
                    level1 = Multicast.Common.LogLevel.Info;
                    break;
                case mft.LogLevel.Warn:
                    level1 = Multicast.Common.LogLevel.Warn;
                    break;
                case mft.LogLevel.Err:
                    level1 = Multicast.Common.LogLevel.Err;
                    break;
                case mft.LogLevel.Fatal:
                    level1 = Multicast.Common.LogLevel.Fatal;
                    break;
                // Any native value outside the six known levels is reported as Off rather than
                // rejected.
                default:
                    level1 = Multicast.Common.LogLevel.Off;
                    break;
            }
            args.Level = level1;
            // Passes the explicit length along with the pointer, so the text is read by length
            // rather than up to a terminator.
            args.Message = StringHelper.FromStdString(message, messageLen);
            // Copying the delegate to a local before the null check means an unsubscribe racing
            // with this call cannot leave a null to invoke.
            EventHandler<LogEventArgs> eventHandler = this.LoggingMessage;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
        }

        /// <summary>
        /// Each call builds a new MulticastClient, so two registrations from one address produce
        /// two distinct client objects.
        /// </summary>
        private unsafe void OnClientRegistered(std.be* str)
        {
            ClientRegisteredEventArgs args = new ClientRegisteredEventArgs();
            args.Client = new MulticastClient();
            args.Client.IPAddress = GetIpAddress(str);
            EventHandler<ClientRegisteredEventArgs> clientRegistered = this.ClientRegistered;
            if (clientRegistered != null)
            {
                clientRegistered(this, args);
            }
        }

        /// <summary>
        /// Mirrors OnClientRegistered but raises ClientUnregistered, taking the IP address from the
        /// same kind of native argument.
        /// </summary>
        private unsafe void OnClientUnregistered(std.be* str)
        {
            ClientUnregisteredEventArgs args = new ClientUnregisteredEventArgs();
            args.Client = new MulticastClient();
            args.Client.IPAddress = GetIpAddress(str);
            EventHandler<ClientUnregisteredEventArgs> clientUnregistered = this.ClientUnregistered;
            if (clientUnregistered != null)
            {
                clientUnregistered(this, args);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Called after Dispose(true) so the finalizer will not call Stop a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cdecl makes a marshaled function pointer for this delegate use the C calling convention
        /// when native code calls back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void FatalErrorDelegate(std.exception* ex);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void FileSendingDelegate(std.be* str);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void LoggingDelegate(mft.LogLevel level, sbyte* message, ulong messageLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void RegisterClientDelegate(std.be* str);
    }
}
