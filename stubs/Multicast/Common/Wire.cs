// Stands in for Multicast.Common of the multicast file-transfer library (MFTServerNET/MFTClientNET over a
// native Windows library). LogLevel carries both spellings its callers use; Wire is the stand-in's own
// protocol, shared by its server and client:
// - command channel (TCP, one text line each): server "HELLO <session> <group> <port>" on connect;
//   client "STAT <relative path>" answered "FILE <id> <size> <chunk size>" or "NONE"; client "SEND <id>"
//   (the whole file) and "NAK <id> <chunk> <chunk> ..." (chunks it missed), not answered;
// - data (UDP multicast): <session><id><chunk index> as three Int32, then the chunk's bytes; index -1 ends a pass.
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Multicast.Common
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
        Off,
        Warn = Warning,
        Err = Error,
    }

    public static class Wire
    {
        public const int HeaderSize = 12;

        /// <summary>Host and port of "scheme://host:port" or "host:port"; a host name resolves to its first IPv4 address.</summary>
        public static IPEndPoint ParseEndPoint(string address)
        {
            var hostPort = address.Substring(address.IndexOf("://") + 1).TrimStart('/');
            int colon = hostPort.LastIndexOf(':');
            var host = hostPort.Substring(0, colon);
            IPAddress ip;
            if (!IPAddress.TryParse(host, out ip))
                ip = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            return new IPEndPoint(ip, int.Parse(hostPort.Substring(colon + 1)));
        }

        /// <summary>The callers' Windows paths on this machine.</summary>
        public static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static void WriteHeader(byte[] datagram, int session, int file, int chunk)
        {
            new[] { session, file, chunk }.SelectMany(System.BitConverter.GetBytes).ToArray().CopyTo(datagram, 0);
        }

        /// <summary>Field 0 session, 1 file id, 2 chunk index.</summary>
        public static int ReadHeader(byte[] datagram, int field)
        {
            return System.BitConverter.ToInt32(datagram, field * 4);
        }
    }
}
