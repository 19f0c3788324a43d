/*
 * Wraps the client class from the global Multicast.Client namespace behind this namespace's
 * interface and data types. The constructor maps the caller's settings to the wrapped client's
 * form and subscribes a private handler to each of its seven events. Each handler builds new
 * argument objects of the local types and re-raises the matching public event with this wrapper as
 * sender. DownloadFiles converts requests the other way, and a static resolver loads the
 * MFTClientNET assembly from a folder chosen by process bitness.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Velvenor.NetCim6.Multicast.Client
{
    public class MulticastProviderClient : IMulticastProviderClient
    {
        /// <summary>
        /// Runs once, before the first instance is created, so the resolver is registered before
        /// any wrapped client is constructed. It answers only requests whose simple name is
        /// MFTClientNET, ignoring case; for any other name it returns null, leaving resolution to
        /// other handlers.
        /// </summary>
        static MulticastProviderClient()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var name = new AssemblyName(e.Name);

                if (name.Name.Equals("MFTClientNET", StringComparison.InvariantCultureIgnoreCase))
                {
                    // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so a 64-bit
                    // process gets the relative path x64\MFTClientNET.dll.
                    string suffix = IntPtr.Size == 4 ? "x86" : "x64";
                    string abispath = string.Format("{0}\\MFTClientNET.dll", suffix);

                    // The path is based on the folder of the assembly holding this code, not on
                    // the current directory, so the x86 and x64 folders must sit beside that
                    // assembly.
                    return Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), abispath));
                }
                return null;
            };
        }

        /// <summary>
        /// timeout and retransmissionLimit are passed through unchanged. clientReceiveIPAddress
        /// must not be null, because Equals is called on it.
        /// </summary>
        public MulticastProviderClient(string serverAddress, int serverCommandPort, IPAddress clientReceiveIPAddress, int timeout, int retransmissionLimit, LogLevel logLevel)
        {
            var level = ConvertLogLevel(logLevel);
            // Unknown, or any value outside the named members, maps to null and is rejected before
            // the wrapped client is created.
            if (level == null)
            {
                throw new ArgumentException("logLevel");
            }

            string address = $"tcp://{serverAddress}:{serverCommandPort}";
            // IPAddress.Any is passed as an empty string; any other address is passed in its text
            // form.
            string ip = clientReceiveIPAddress.Equals(IPAddress.Any) ? string.Empty : clientReceiveIPAddress.ToString();
            client = new global::Multicast.Client.MulticastProviderClient(address, ip, timeout, retransmissionLimit, level.Value);
            // The wrapped log event is named LoggingMessage, while the public event is
            // LogMessageReceived.
            client.DownloadStarted += OnDownloadStarted;
            client.DownloadProgressChanged += OnDownloadProgressChanged;
            client.DownloadCompleted += OnDownloadCompleted;
            client.DownloadFileStarted += OnDownloadFileStarted;
            client.DownloadFileProgressChanged += OnDownloadFileProgressChanged;
            client.DownloadFileCompleted += OnDownloadFileCompleted;
            client.LoggingMessage += OnLogMessageReceived;
        }

        private global::Multicast.Client.MulticastProviderClient client;
        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadFileStartedEventArgs> DownloadFileStarted;
        public event EventHandler<DownloadFileCompletedEventArgs> DownloadFileCompleted;
        public event EventHandler<LogEventArgs> LogMessageReceived;
        public event EventHandler<DownloadFileProgressChangedEventArgs> DownloadFileProgressChanged;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        /// <summary>
        /// Each request is rebuilt as the wrapped namespace's file type, and the results are
        /// collected into a new list before the call. An empty collection gives an empty list; a
        /// null one makes Select throw ArgumentNullException.
        /// </summary>
        public void DownloadFiles(ICollection<DownloadFileResourceInfo> files)
        {
            client.DownloadFiles(
                files.Select(x => new global::Multicast.Client.DownloadFileResourceInfo { DestinationAbsoluteFilePath = x.DestinationAbsoluteFilePath, SourceRelativeFilePath = x.SourceRelativeFilePath }).ToList()
                );
        }

        /// <summary>
        /// Returning null instead of a default level lets the constructor detect levels that have
        /// no counterpart, such as Unknown.
        /// </summary>
        private global::Multicast.Common.LogLevel? ConvertLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                    return global::Multicast.Common.LogLevel.Trace;
                case LogLevel.Debug:
                    return global::Multicast.Common.LogLevel.Debug;
                case LogLevel.Info:
                    return global::Multicast.Common.LogLevel.Info;
                case LogLevel.Warning:
                    return global::Multicast.Common.LogLevel.Warning;
                case LogLevel.Error:
                    return global::Multicast.Common.LogLevel.Error;
                case LogLevel.Fatal:
                    return global::Multicast.Common.LogLevel.Fatal;
                case LogLevel.Off:
                    return global::Multicast.Common.LogLevel.Off;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reverse mapping used for incoming log messages; any value without a case becomes Unknown
        /// instead of throwing.
        /// </summary>
        private LogLevel ConvertLogLevel(global::Multicast.Common.LogLevel logLevel)
        {
            switch (logLevel)
            {
                case global::Multicast.Common.LogLevel.Trace:
                    return LogLevel.Trace;
                case global::Multicast.Common.LogLevel.Debug:
                    return LogLevel.Debug;
                case global::Multicast.Common.LogLevel.Info:
                    return LogLevel.Info;
                case global::Multicast.Common.LogLevel.Warning:
                    return LogLevel.Warning;
                case global::Multicast.Common.LogLevel.Error:
                    return LogLevel.Error;
                case global::Multicast.Common.LogLevel.Fatal:
                    return LogLevel.Fatal;
                case global::Multicast.Common.LogLevel.Off:
                    return LogLevel.Off;
                default:
                    return LogLevel.Unknown;
            }
        }

        private void OnLogMessageReceived(object sender, global::Multicast.Client.LogEventArgs e)
        {
            // Copying the event into a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation. Every handler below uses the same
            // pattern.
            var handler = LogMessageReceived;
            if (handler != null)
            {
                // e.Level is cast to the common log level type and then mapped back by the second
                // ConvertLogLevel overload.
                var args = new LogEventArgs
                {
                    Message = e.Message,
                    Level = ConvertLogLevel((global::Multicast.Common.LogLevel)e.Level)
                };
                handler(this, args);
            }
        }

        /// <summary>
        /// The file info is rebuilt as a new local object, while the Exception is passed on as the
        /// same reference.
        /// </summary>
        private void OnDownloadFileCompleted(object sender, global::Multicast.Client.DownloadFileCompletedEventArgs e)
        {
            var handler = DownloadFileCompleted;
            if (handler != null)
            {
                var args = new DownloadFileCompletedEventArgs
                {
                    File = new DownloadFileResourceInfo { DestinationAbsoluteFilePath = e.File.DestinationAbsoluteFilePath, SourceRelativeFilePath = e.File.SourceRelativeFilePath },
                    Exception = e.Exception
                };
                handler(this, args);
            }
        }

        /// <summary>
        /// The try covers both building the arguments and calling subscribers, and any exception is
        /// discarded, so it does not propagate back into the wrapped client. The start and
        /// completed handlers have no such guard.
        /// </summary>
        private void OnDownloadFileProgressChanged(object sender, global::Multicast.Client.DownloadFileProgressChangedEventArgs e)
        {
            var handler = DownloadFileProgressChanged;
            if (handler != null)
            {
                try
                {
                    var args = new DownloadFileProgressChangedEventArgs
                    {
                        File = new DownloadFileResourceInfo { DestinationAbsoluteFilePath = e.File.DestinationAbsoluteFilePath, SourceRelativeFilePath = e.File.SourceRelativeFilePath },
                        BytesReceived = e.BytesReceived,
                        ProgressPercentage = e.ProgressPercentage,
                        TotalBytesToReceive = e.TotalBytesToReceive
                    };
                    handler(this, args);
                }
                catch { }
            }
        }

        /// <summary>
        /// Forwards the start of a single file with a new object holding its path pair.
        /// </summary>
        private void OnDownloadFileStarted(object sender, global::Multicast.Client.DownloadFileStartedEventArgs e)
        {
            var handler = DownloadFileStarted;
            if (handler != null)
            {
                var args = new DownloadFileStartedEventArgs
                {
                    File = new DownloadFileResourceInfo { DestinationAbsoluteFilePath = e.File.DestinationAbsoluteFilePath, SourceRelativeFilePath = e.File.SourceRelativeFilePath },
                };
                handler(this, args);
            }
        }

        /// <summary>
        /// Both file lists are turned into new lists of new objects when the event fires, so
        /// subscribers do not hold the wrapped client's collections.
        /// </summary>
        private void OnDownloadCompleted(object sender, global::Multicast.Client.DownloadCompletedEventArgs e)
        {
            var handler = DownloadCompleted;
            if (handler != null)
            {
                var args = new DownloadCompletedEventArgs
                {
                    CompletedFiles = e.CompletedFiles.Select(x => new DownloadFileResourceInfo { DestinationAbsoluteFilePath = x.DestinationAbsoluteFilePath, SourceRelativeFilePath = x.SourceRelativeFilePath }).ToList(),
                    MissingFiles = e.MissingFiles.Select(x => new DownloadFileResourceInfo { DestinationAbsoluteFilePath = x.DestinationAbsoluteFilePath, SourceRelativeFilePath = x.SourceRelativeFilePath }).ToList()
                };
                handler(this, args);
            }
        }

        /// <summary>
        /// Uses the same catch-all as the per-file progress handler, so exceptions from subscribers
        /// stop here.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, global::Multicast.Client.DownloadProgressChangedEventArgs e)
        {
            var handler = DownloadProgressChanged;
            if (handler != null)
            {
                try
                {
                    var args = new DownloadProgressChangedEventArgs
                    {
                        BytesReceived = e.BytesReceived,
                        ProgressPercentage = e.ProgressPercentage,
                        TotalBytesToReceive = e.TotalBytesToReceive
                    };
                    handler(this, args);
                }
                catch { }
            }
        }

        /// <summary>
        /// Forwards the batch start with the file list rebuilt as new local objects.
        /// </summary>
        private void OnDownloadStarted(object sender, global::Multicast.Client.DownloadStartedEventArgs e)
        {
            var handler = DownloadStarted;
            if (handler != null)
            {
                var args = new DownloadStartedEventArgs
                {
                    Files = e.Files.Select(x => new DownloadFileResourceInfo { DestinationAbsoluteFilePath = x.DestinationAbsoluteFilePath, SourceRelativeFilePath = x.SourceRelativeFilePath }).ToList()
                };
                handler(this, args);
            }
        }

        /// <summary>
        /// Only the wrapped client is disposed; the handlers attached in the constructor are not
        /// removed from it.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
        }
    }
}
