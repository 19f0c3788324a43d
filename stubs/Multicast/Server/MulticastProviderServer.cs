// Stands in for Multicast.Server of MFTServerNET (a mixed-mode wrapper over a native Windows multicast
// library): serves the files under rootPath to the clients that ask for them on the command address,
// sending their chunks to the multicast group at txRate bytes per second, again for chunks a client missed.
// The wire format is the stand-in's own (Multicast.Common.Wire).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Multicast.Common;

namespace Multicast.Server
{
    public class MulticastProviderServer
    {
        private readonly string rootPath;
        private readonly string commandAddress;
        private readonly string multicastAddress;
        private readonly int chunkSize;
        private readonly int txRate;
        private readonly int maxHops;
        private readonly LogLevel logLevel;
        private readonly int session = new Random().Next();
        private readonly List<string> files = new List<string>();
        private readonly List<Socket> clients = new List<Socket>();
        private readonly Queue<Pass> passes = new Queue<Pass>();
        private Pass current;
        private TcpListener listener;
        private Socket sender;
        private IPEndPoint group;
        private volatile bool running;

        public MulticastProviderServer(string rootPath, string commandAddress, string multicastAddress, int chunkSize, int txRate, int maxHops, LogLevel logLevel)
        {
            this.rootPath = Path.GetFullPath(Wire.LocalPath(rootPath)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            this.commandAddress = commandAddress;
            this.multicastAddress = multicastAddress;
            this.chunkSize = chunkSize;
            this.txRate = txRate;
            this.maxHops = maxHops;
            this.logLevel = logLevel;
        }

        public event EventHandler<ClientRegisteredEventArgs> ClientRegistered;
        public event EventHandler<ClientUnregisteredEventArgs> ClientUnregistered;
        public event EventHandler<SendFileStartedEventArgs> SendFileStarted;
        public event EventHandler<SendFileCompletedEventArgs> SendFileCompleted;
        public event EventHandler<LogEventArgs> LoggingMessage;

        public void Start()
        {
            lock (this.passes)
            {
                if (this.running) return;
                // "asio://<interface>;<group>:<port>"
                var transport = this.multicastAddress.Substring(this.multicastAddress.IndexOf("://") + 3).Split(';');
                var sendInterface = IPAddress.Parse(transport[0]);
                this.group = Wire.ParseEndPoint(transport[1]);
                this.sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                this.sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, sendInterface.GetAddressBytes());
                this.sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, this.maxHops);
                this.sender.Bind(new IPEndPoint(sendInterface, 0));
                this.listener = new TcpListener(Wire.ParseEndPoint(this.commandAddress));
                this.listener.Start();
                this.running = true;
                new Thread(this.Accept) { IsBackground = true }.Start();
                new Thread(this.Send) { IsBackground = true }.Start();
                this.Log(LogLevel.Info, "Serving '{0}' on {1}, sending to {2}.", this.rootPath, this.commandAddress, this.group);
            }
        }

        /// <summary>Closes the command port and every client's connection; may be called again.</summary>
        public void Stop()
        {
            lock (this.passes)
            {
                if (!this.running) return;
                this.running = false;
                this.listener.Stop();
                lock (this.clients) this.clients.ForEach(c => c.Close());
                this.sender.Close();
                Monitor.PulseAll(this.passes);
            }
            this.Log(LogLevel.Info, "Stopped.");
        }

        private void Accept()
        {
            while (this.running)
            {
                try
                {
                    var socket = this.listener.AcceptSocket();
                    lock (this.clients) this.clients.Add(socket);
                    new Thread(() => this.Serve(socket)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    if (this.running) this.Log(LogLevel.Error, "Accept failed: {0}", ex.Message);
                }
            }
        }

        private void Serve(Socket socket)
        {
            var client = new MulticastClient { IPAddress = ((IPEndPoint)socket.RemoteEndPoint).Address };
            try
            {
                this.Log(LogLevel.Info, "Client {0} registered.", client.IPAddress);
                this.ClientRegistered?.Invoke(this, new ClientRegisteredEventArgs { Client = client });
                using (var stream = new NetworkStream(socket, true))
                using (var reader = new StreamReader(stream))
                using (var writer = new StreamWriter(stream) { AutoFlush = true })
                {
                    writer.WriteLine("HELLO {0} {1} {2}", this.session, this.group.Address, this.group.Port);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var words = line.Split(' ');
                        if (words[0] == "STAT")
                            writer.WriteLine(this.Stat(line.Substring(5)));
                        else if (words[0] == "SEND")
                            this.Queue(int.Parse(words[1]), null);
                        else if (words[0] == "NAK")
                            this.Queue(int.Parse(words[1]), words.Skip(2).Select(int.Parse).ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                if (this.running) this.Log(LogLevel.Warning, "Connection of {0} ended: {1}", client.IPAddress, ex.Message);
            }
            lock (this.clients) this.clients.Remove(socket);
            this.Log(LogLevel.Info, "Client {0} unregistered.", client.IPAddress);
            this.ClientUnregistered?.Invoke(this, new ClientUnregisteredEventArgs { Client = client });
        }

        private string FullPath(string relativePath)
        {
            return Path.GetFullPath(this.rootPath + Wire.LocalPath(relativePath).TrimStart(Path.DirectorySeparatorChar));
        }

        private string Stat(string relativePath)
        {
            var path = this.FullPath(relativePath);
            if (!path.StartsWith(this.rootPath) || !File.Exists(path))
            {
                this.Log(LogLevel.Warning, "File '{0}' not found.", relativePath);
                return "NONE";
            }
            lock (this.files)
            {
                if (!this.files.Contains(relativePath)) this.files.Add(relativePath);
                return string.Format("FILE {0} {1} {2}", this.files.IndexOf(relativePath), new FileInfo(path).Length, this.chunkSize);
            }
        }

        /// <summary>A whole file is not queued again while a whole pass of it is waiting or under way.</summary>
        private void Queue(int file, int[] chunks)
        {
            lock (this.passes)
            {
                if (chunks == null && this.passes.Concat(new[] { this.current }).Any(p => p != null && p.File == file && p.Chunks == null)) return;
                this.Log(LogLevel.Debug, "Queued file {0}, {1} chunks.", file, chunks == null ? "all" : chunks.Length.ToString());
                this.passes.Enqueue(new Pass { File = file, Chunks = chunks });
                Monitor.Pulse(this.passes);
            }
        }

        private void Send()
        {
            var datagram = new byte[Wire.HeaderSize + this.chunkSize];
            while (true)
            {
                Pass pass;
                lock (this.passes)
                {
                    this.current = null;
                    while (this.running && this.passes.Count == 0) Monitor.Wait(this.passes);
                    if (!this.running) return;
                    pass = this.current = this.passes.Dequeue();
                }
                string relativePath;
                lock (this.files) relativePath = this.files[pass.File];
                var resource = new SendFileResourceInfo { RelativeFilePath = relativePath };
                try
                {
                    this.SendFileStarted?.Invoke(this, new SendFileStartedEventArgs { File = resource });
                    var watch = Stopwatch.StartNew();
                    long sent = 0;
                    using (var stream = File.OpenRead(this.FullPath(relativePath)))
                    {
                        var count = (int)((stream.Length + this.chunkSize - 1) / this.chunkSize);
                        foreach (var chunk in pass.Chunks ?? Enumerable.Range(0, count))
                        {
                            if (!this.running) return;
                            Wire.WriteHeader(datagram, this.session, pass.File, chunk);
                            stream.Position = (long)chunk * this.chunkSize;
                            var length = Wire.HeaderSize + stream.Read(datagram, Wire.HeaderSize, this.chunkSize);
                            this.sender.SendTo(datagram, length, SocketFlags.None, this.group);
                            sent += length;
                            var wait = sent * 1000 / this.txRate - watch.ElapsedMilliseconds;
                            if (wait > 0) Thread.Sleep((int)wait);
                        }
                    }
                    Wire.WriteHeader(datagram, this.session, pass.File, -1);
                    this.sender.SendTo(datagram, Wire.HeaderSize, SocketFlags.None, this.group);
                    this.SendFileCompleted?.Invoke(this, new SendFileCompletedEventArgs { File = resource });
                }
                catch (Exception ex)
                {
                    if (this.running) this.Log(LogLevel.Error, "Sending '{0}' failed: {1}", relativePath, ex.Message);
                }
            }
        }

        private void Log(LogLevel level, string format, params object[] args)
        {
            if (level >= this.logLevel) this.LoggingMessage?.Invoke(this, new LogEventArgs { Level = level, Message = string.Format(format, args) });
        }

        private class Pass
        {
            public int File;
            public int[] Chunks;
        }
    }

    public class MulticastClient
    {
        public IPAddress IPAddress { get; set; }
    }

    public class ClientRegisteredEventArgs : EventArgs
    {
        public MulticastClient Client { get; set; }
    }

    public class ClientUnregisteredEventArgs : EventArgs
    {
        public MulticastClient Client { get; set; }
    }

    public class SendFileResourceInfo
    {
        public string RelativeFilePath { get; set; }
    }

    public class SendFileStartedEventArgs : EventArgs
    {
        public SendFileResourceInfo File { get; set; }
    }

    public class SendFileCompletedEventArgs : EventArgs
    {
        public SendFileResourceInfo File { get; set; }
    }

    public class LogEventArgs : EventArgs
    {
        public string Message { get; set; }
        public LogLevel Level { get; set; }
    }
}
