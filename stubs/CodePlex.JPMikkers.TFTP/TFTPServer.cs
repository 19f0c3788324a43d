// Stand-in for the TFTP server library CodePlex.JPMikkers.TFTP (not served), written from its one
// caller, 026 TftpServer. It serves read requests in octet mode (RFC 1350) from RootPath with the
// tsize and blksize options (RFC 2347-2349), one block in flight, all replies from the bound port;
// it refuses writes and paths that leave the root.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CodePlex.JPMikkers.TFTP
{
    public class TFTPTraceEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class TFTPStopEventArgs : EventArgs
    {
        public Exception Reason { get; set; }
    }

    public class TFTPServer
    {
        private const ushort ReadRequest = 1, WriteRequest = 2, Data = 3, Acknowledgement = 4, Error = 5, OptionAcknowledgement = 6;
        private const ushort FileNotFound = 1, AccessViolation = 2, IllegalOperation = 4;

        private readonly Dictionary<EndPoint, Transfer> transfers = new Dictionary<EndPoint, Transfer>();
        private Socket socket;
        private Thread receiver;
        private Timer retransmitter;

        public string Name { get; set; }
        public IPEndPoint EndPoint { get; set; }
        public int ResponseTimeout { get; set; } = 2000;
        public int Retries { get; set; } = 5;
        /// <summary>
        /// Stored but never read: this stub always keeps one block in flight and ignores a
        /// windowsize option in a request, whereas the library's server sends that many blocks
        /// before it waits for an acknowledgement.
        /// </summary>
        public ushort WindowSize { get; set; } = 1;
        public short Ttl { get; set; } = -1;
        /// <summary>
        /// Never read, so even with SinglePort false every reply comes from the bound socket,
        /// unlike the library, which answers each transfer from its own port unless SinglePort is
        /// set.
        /// </summary>
        public bool SinglePort { get; set; }
        public bool DontFragment { get; set; }
        public string RootPath { get; set; }
        public bool AllowRead { get; set; }
        public bool AllowWrite { get; set; }
        /// <summary>
        /// Never read here, because every write request is refused; in the library this setting
        /// lets an upload create missing folders under RootPath.
        /// </summary>
        public bool AutoCreateDirectories { get; set; }
        public bool ConvertPathSeparator { get; set; }

        public event EventHandler<TFTPTraceEventArgs> OnTrace;
        public event EventHandler<TFTPStopEventArgs> OnStatusChange;

        public void Start()
        {
            socket = new Socket(EndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            if (Ttl >= 0)
                socket.Ttl = Ttl;
            if (DontFragment)
                socket.DontFragment = true;
            socket.Bind(EndPoint);
            receiver = new Thread(Receive) { IsBackground = true, Name = Name };
            receiver.Start();
            retransmitter = new Timer(Retransmit, null, ResponseTimeout, ResponseTimeout);
        }

        public void Stop()
        {
            Socket closing = socket;
            socket = null;
            retransmitter?.Dispose();
            closing?.Close();
            receiver?.Join();
            lock (transfers)
            {
                foreach (Transfer transfer in transfers.Values)
                    transfer.Stream.Dispose();
                transfers.Clear();
            }
        }

        private void Receive()
        {
            Socket listening = socket;
            byte[] buffer = new byte[65536];
            Exception reason = null;
            while (socket == listening)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = listening.ReceiveFrom(buffer, ref remote);
                }
                catch (SocketException e)
                {
                    if (socket == listening && e.SocketErrorCode == SocketError.ConnectionReset)
                        continue;
                    reason = socket == listening ? e : null;
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                try
                {
                    Handle(buffer, length, remote);
                }
                catch (Exception e)
                {
                    Trace("{0}: {1}", remote, e.Message);
                }
            }
            OnStatusChange?.Invoke(this, reason == null ? null : new TFTPStopEventArgs { Reason = reason });
        }

        private void Handle(byte[] buffer, int length, EndPoint remote)
        {
            if (length < 4)
                return;
            ushort opcode = (ushort)(buffer[0] << 8 | buffer[1]);
            switch (opcode)
            {
                case ReadRequest:
                    StartRead(Strings(buffer, length), remote);
                    break;
                case WriteRequest:
                    if (!AllowWrite)
                    {
                        Trace("{0}: write refused.", remote);
                        SendError(remote, AccessViolation, "Writing is not allowed.");
                    }
                    else
                    {
                        SendError(remote, IllegalOperation, "Writing is not supported.");
                    }
                    break;
                case Acknowledgement:
                    Acknowledge(remote, (ushort)(buffer[2] << 8 | buffer[3]));
                    break;
                case Error:
                    // A client that only wanted the size (tsize probe) ends with an error after the OACK.
                    EndTransfer(remote, "ended by the client");
                    break;
                default:
                    SendError(remote, IllegalOperation, "Unknown operation.");
                    break;
            }
        }

        private void StartRead(List<string> request, EndPoint remote)
        {
            if (!AllowRead || request.Count < 2)
            {
                SendError(remote, AccessViolation, "Reading is not allowed.");
                return;
            }
            if (!string.Equals(request[1], "octet", StringComparison.OrdinalIgnoreCase))
            {
                SendError(remote, IllegalOperation, "Only octet mode is supported.");
                return;
            }
            string name = ConvertPathSeparator ? request[0].Replace('\\', '/') : request[0];
            string root = Path.GetFullPath(RootPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(root, name.TrimStart('/', '\\')));
            if (!path.StartsWith(root, StringComparison.Ordinal))
            {
                Trace("{0}: refused '{1}' outside the root.", remote, request[0]);
                SendError(remote, AccessViolation, "Access violation.");
                return;
            }
            if (!File.Exists(path))
            {
                Trace("{0}: '{1}' not found.", remote, request[0]);
                SendError(remote, FileNotFound, "File not found.");
                return;
            }
            Transfer transfer = new Transfer { Stream = File.OpenRead(path), BlockSize = 512 };
            List<string> acknowledged = new List<string>();
            for (int i = 2; i + 1 < request.Count; i += 2)
            {
                string option = request[i].ToLowerInvariant();
                int value;
                if (!int.TryParse(request[i + 1], out value))
                    continue;
                if (option == "tsize")
                {
                    acknowledged.AddRange(new[] { option, transfer.Stream.Length.ToString() });
                }
                else if (option == "blksize" && value >= 8)
                {
                    transfer.BlockSize = Math.Min(value, 65464);
                    acknowledged.AddRange(new[] { option, transfer.BlockSize.ToString() });
                }
            }
            lock (transfers)
            {
                Transfer earlier;
                if (transfers.TryGetValue(remote, out earlier))
                    earlier.Stream.Dispose();
                transfers[remote] = transfer;
                Trace("{0}: reading '{1}' ({2} bytes).", remote, request[0], transfer.Stream.Length);
                if (acknowledged.Count > 0)
                    Send(remote, transfer, Packet(OptionAcknowledgement, Encoding.ASCII.GetBytes(string.Join("\0", acknowledged) + "\0")));
                else
                    SendBlock(remote, transfer);
            }
        }

        private void Acknowledge(EndPoint remote, ushort block)
        {
            lock (transfers)
            {
                Transfer transfer;
                if (!transfers.TryGetValue(remote, out transfer) || block != transfer.Block)
                    return;
                if (transfer.Last)
                {
                    EndTransfer(remote, "completed");
                    return;
                }
                SendBlock(remote, transfer);
            }
        }

        private void SendBlock(EndPoint remote, Transfer transfer)
        {
            byte[] data = new byte[transfer.BlockSize];
            int read = 0, count;
            while (read < data.Length && (count = transfer.Stream.Read(data, read, data.Length - read)) > 0)
                read += count;
            transfer.Block++;
            transfer.Last = read < transfer.BlockSize;
            byte[] packet = Packet(Data, new[] { (byte)(transfer.Block >> 8), (byte)transfer.Block }.Concat(data.Take(read)).ToArray());
            Send(remote, transfer, packet);
        }

        private void Send(EndPoint remote, Transfer transfer, byte[] packet)
        {
            transfer.Packet = packet;
            transfer.Sent = DateTime.UtcNow;
            transfer.Retries = 0;
            socket?.SendTo(packet, remote);
        }

        private void Retransmit(object state)
        {
            lock (transfers)
            {
                foreach (var pair in transfers.Where(x => (DateTime.UtcNow - x.Value.Sent).TotalMilliseconds >= ResponseTimeout).ToList())
                {
                    if (pair.Value.Retries++ >= Retries)
                    {
                        EndTransfer(pair.Key, "timed out");
                        continue;
                    }
                    pair.Value.Sent = DateTime.UtcNow;
                    socket?.SendTo(pair.Value.Packet, pair.Key);
                }
            }
        }

        private void EndTransfer(EndPoint remote, string how)
        {
            lock (transfers)
            {
                Transfer transfer;
                if (!transfers.TryGetValue(remote, out transfer))
                    return;
                transfer.Stream.Dispose();
                transfers.Remove(remote);
                Trace("{0}: transfer {1}.", remote, how);
            }
        }

        private void SendError(EndPoint remote, ushort code, string message)
        {
            socket?.SendTo(Packet(Error, new[] { (byte)(code >> 8), (byte)code }.Concat(Encoding.ASCII.GetBytes(message + "\0")).ToArray()), remote);
        }

        private static byte[] Packet(ushort opcode, byte[] body)
        {
            return new[] { (byte)(opcode >> 8), (byte)opcode }.Concat(body).ToArray();
        }

        private static List<string> Strings(byte[] buffer, int length)
        {
            return Encoding.ASCII.GetString(buffer, 2, length - 2).TrimEnd('\0').Split('\0').ToList();
        }

        private void Trace(string format, params object[] args)
        {
            OnTrace?.Invoke(this, new TFTPTraceEventArgs { Message = string.Format(format, args) });
        }

        private class Transfer
        {
            public Stream Stream;
            public int BlockSize;
            public ushort Block;
            public bool Last;
            public byte[] Packet;
            public DateTime Sent;
            public int Retries;
        }
    }
}
