// Stands in for Multicast.Client of MFTClientNET (a mixed-mode wrapper over a native Windows multicast
// library): asks the server on the command address for each file, receives its chunks from the multicast
// group into the destination path and asks again for the chunks it missed, up to the retransmission limit.
// timeout (ms) bounds the connection and each silence on the group. The wire format is Multicast.Common.Wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Multicast.Common;

namespace Multicast.Client
{
    public class MulticastProviderClient : IDisposable
    {
        private readonly string serviceUrl;
        private readonly string receiveIp;
        private readonly int timeout;
        private readonly int retransmissionLimit;
        private readonly LogLevel logLevel;
        private TcpClient command;
        private StreamReader reader;
        private StreamWriter writer;
        private Socket data;
        private int session;
        private volatile bool disposed;

        /// <param name="receiveIp">Interface that joins the group; empty: the one that reaches the server.</param>
        public MulticastProviderClient(string serviceUrl, string receiveIp, int timeout, int retransmissionLimit, LogLevel logLevel)
        {
            this.serviceUrl = serviceUrl;
            this.receiveIp = receiveIp;
            this.timeout = timeout;
            this.retransmissionLimit = retransmissionLimit;
            this.logLevel = logLevel;
        }

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadFileStartedEventArgs> DownloadFileStarted;
        public event EventHandler<DownloadFileProgressChangedEventArgs> DownloadFileProgressChanged;
        public event EventHandler<DownloadFileCompletedEventArgs> DownloadFileCompleted;
        public event EventHandler<LogEventArgs> LoggingMessage;

        /// <summary>Returns at once; the events follow on a worker thread, DownloadCompleted always last.</summary>
        public void DownloadFiles(List<DownloadFileResourceInfo> files)
        {
            new Thread(() => this.Download(files)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.disposed = true;
            this.Close();
        }

        private void Download(List<DownloadFileResourceInfo> files)
        {
            var completed = new List<DownloadFileResourceInfo>();
            var missing = new List<DownloadFileResourceInfo>();
            try
            {
                this.DownloadStarted?.Invoke(this, new DownloadStartedEventArgs { Files = files });
                this.Connect();
                var infos = files.Select(f => this.Stat(f.SourceRelativeFilePath).Split(' ')).ToList();
                var progress = new DownloadProgressChangedEventArgs { TotalBytesToReceive = infos.Where(i => i[0] == "FILE").Sum(i => long.Parse(i[2])) };
                for (int i = 0; i < files.Count; i++)
                {
                    this.DownloadFileStarted?.Invoke(this, new DownloadFileStartedEventArgs { File = files[i] });
                    var error = infos[i][0] == "FILE"
                        ? this.Receive(files[i], int.Parse(infos[i][1]), long.Parse(infos[i][2]), int.Parse(infos[i][3]), progress)
                        : new FileNotFoundException("The server has no file " + files[i].SourceRelativeFilePath);
                    (error == null ? completed : missing).Add(files[i]);
                    this.DownloadFileCompleted?.Invoke(this, new DownloadFileCompletedEventArgs { File = files[i], Exception = error });
                }
            }
            catch (Exception ex)
            {
                if (this.disposed) return;
                this.Log(LogLevel.Error, "Download failed: {0}", ex.GetBaseException().Message);
                missing.AddRange(files.Except(completed).Except(missing));
            }
            finally
            {
                this.Close();
            }
            if (!this.disposed) this.DownloadCompleted?.Invoke(this, new DownloadCompletedEventArgs { CompletedFiles = completed, MissingFiles = missing });
        }

        private void Connect()
        {
            var server = Wire.ParseEndPoint(this.serviceUrl);
            this.command = new TcpClient();
            if (!this.command.ConnectAsync(server.Address, server.Port).Wait(this.timeout))
                throw new TimeoutException("No answer from " + this.serviceUrl);
            this.command.ReceiveTimeout = this.timeout;
            this.reader = new StreamReader(this.command.GetStream());
            this.writer = new StreamWriter(this.command.GetStream()) { AutoFlush = true };
            // HELLO <session> <group> <port>
            var hello = this.reader.ReadLine().Split(' ');
            this.session = int.Parse(hello[1]);
            var local = this.receiveIp == string.Empty ? ((IPEndPoint)this.command.Client.LocalEndPoint).Address : IPAddress.Parse(this.receiveIp);
            this.data = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            this.data.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            this.data.ReceiveBufferSize = 1 << 22;
            this.data.ReceiveTimeout = this.timeout;
            this.data.Bind(new IPEndPoint(IPAddress.Any, int.Parse(hello[3])));
            this.data.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(hello[2]), local));
            this.Log(LogLevel.Info, "Connected to {0}, receiving {1}:{2} on {3}.", this.serviceUrl, hello[2], hello[3], local);
        }

        private string Stat(string relativePath)
        {
            this.writer.WriteLine("STAT " + relativePath);
            return this.reader.ReadLine();
        }

        /// <summary>Writes the chunks of the file as they come; null when all came, else why not.</summary>
        private Exception Receive(DownloadFileResourceInfo file, int id, long size, int chunkSize, DownloadProgressChangedEventArgs progress)
        {
            var path = Wire.LocalPath(file.DestinationAbsoluteFilePath);
            var received = new bool[(size + chunkSize - 1) / chunkSize];
            var left = received.Length;
            var fileProgress = new DownloadFileProgressChangedEventArgs { File = file, TotalBytesToReceive = size, ProgressPercentage = -1 };
            var datagram = new byte[Wire.HeaderSize + chunkSize];
            var retries = 0;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.SetLength(size);
                this.writer.WriteLine("SEND " + id);
                while (left > 0)
                {
                    int length = 0;
                    try
                    {
                        length = this.data.Receive(datagram);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                    {
                    }
                    if (length > 0 && (length < Wire.HeaderSize || Wire.ReadHeader(datagram, 0) != this.session || Wire.ReadHeader(datagram, 1) != id)) continue;
                    var chunk = length > 0 ? Wire.ReadHeader(datagram, 2) : -1;
                    if (chunk >= 0)
                    {
                        if (chunk >= received.Length || received[chunk]) continue;
                        stream.Position = (long)chunk * chunkSize;
                        stream.Write(datagram, Wire.HeaderSize, length - Wire.HeaderSize);
                        received[chunk] = true;
                        left--;
                        fileProgress.BytesReceived += length - Wire.HeaderSize;
                        progress.BytesReceived += length - Wire.HeaderSize;
                        this.ReportProgress(fileProgress, progress);
                        continue;
                    }
                    // The end of a pass, or silence: ask again for what is missing.
                    if (retries++ == this.retransmissionLimit) break;
                    this.Log(LogLevel.Debug, "Asking again for {0} chunks of '{1}'.", left, file.SourceRelativeFilePath);
                    this.writer.WriteLine("NAK " + id + " " + string.Join(" ", Enumerable.Range(0, received.Length).Where(c => !received[c])));
                }
            }
            if (left == 0)
            {
                this.ReportProgress(fileProgress, progress);
                return null;
            }
            File.Delete(path);
            this.Log(LogLevel.Error, "{0} of {1} chunks of '{2}' not received.", left, received.Length, file.SourceRelativeFilePath);
            return new IOException(string.Format("{0} chunks of {1} not received after {2} retransmissions", left, file.SourceRelativeFilePath, this.retransmissionLimit));
        }

        /// <summary>Raised when the file's percentage changes.</summary>
        private void ReportProgress(DownloadFileProgressChangedEventArgs file, DownloadProgressChangedEventArgs all)
        {
            var percentage = file.TotalBytesToReceive == 0 ? 100 : (int)(file.BytesReceived * 100 / file.TotalBytesToReceive);
            if (percentage == file.ProgressPercentage) return;
            file.ProgressPercentage = percentage;
            all.ProgressPercentage = all.TotalBytesToReceive == 0 ? 100 : (int)(all.BytesReceived * 100 / all.TotalBytesToReceive);
            this.DownloadFileProgressChanged?.Invoke(this, file);
            this.DownloadProgressChanged?.Invoke(this, all);
        }

        private void Close()
        {
            this.data?.Close();
            this.command?.Close();
        }

        private void Log(LogLevel level, string format, params object[] args)
        {
            if (level >= this.logLevel) this.LoggingMessage?.Invoke(this, new LogEventArgs { Level = level, Message = string.Format(format, args) });
        }
    }

    public class DownloadFileResourceInfo
    {
        public string DestinationAbsoluteFilePath { get; set; }
        public string SourceRelativeFilePath { get; set; }
    }

    public class DownloadStartedEventArgs : EventArgs
    {
        public List<DownloadFileResourceInfo> Files { get; set; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long BytesReceived { get; set; }
        public int ProgressPercentage { get; set; }
        public long TotalBytesToReceive { get; set; }
    }

    public class DownloadCompletedEventArgs : EventArgs
    {
        public List<DownloadFileResourceInfo> CompletedFiles { get; set; }
        public List<DownloadFileResourceInfo> MissingFiles { get; set; }
    }

    public class DownloadFileStartedEventArgs : EventArgs
    {
        public DownloadFileResourceInfo File { get; set; }
    }

    public class DownloadFileProgressChangedEventArgs : EventArgs
    {
        public DownloadFileResourceInfo File { get; set; }
        public long BytesReceived { get; set; }
        public int ProgressPercentage { get; set; }
        public long TotalBytesToReceive { get; set; }
    }

    public class DownloadFileCompletedEventArgs : EventArgs
    {
        public DownloadFileResourceInfo File { get; set; }
        public Exception Exception { get; set; }
    }

    public class LogEventArgs : EventArgs
    {
        public string Message { get; set; }
        public LogLevel Level { get; set; }
    }
}
