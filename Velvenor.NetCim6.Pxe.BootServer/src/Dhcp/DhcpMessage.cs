using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Velvenor.NetCim6.Pxe.BootServer.Dhcp.Option;

namespace Velvenor.NetCim6.Pxe.BootServer.Dhcp
{
    /// <summary>
    /// A DHCP/BOOTP message (RFC 2131): the fixed fields, the magic cookie and the options up to the
    /// end option. Builds the proxy-DHCP offer and the boot-server acknowledgement of the PXE
    /// specification.
    /// </summary>
    public class DhcpMessage
    {
        private const byte BootReply = 2;
        private const int FixedLength = 236;
        private const byte PadOption = 0;
        private const byte EndOption = 255;
        private static readonly byte[] MagicCookie = { 99, 130, 83, 99 };

        private byte[] header = new byte[FixedLength];
        private List<DhcpOption> options = new List<DhcpOption>();

        private DhcpMessage()
        {
        }

        /// <summary>
        /// Parses a received datagram; bytes after the end option (the rest of the receive buffer)
        /// are not read.
        /// </summary>
        public DhcpMessage(byte[] buffer)
        {
            if (buffer.Length < FixedLength + MagicCookie.Length || !buffer.Skip(FixedLength).Take(MagicCookie.Length).SequenceEqual(MagicCookie))
                throw new FormatException("The datagram is no DHCP message.");
            Array.Copy(buffer, header, FixedLength);
            int index = FixedLength + MagicCookie.Length;
            while (index < buffer.Length && buffer[index] != EndOption)
            {
                byte code = buffer[index++];
                if (code == PadOption)
                    continue;
                if (index >= buffer.Length || index + 1 + buffer[index] > buffer.Length)
                    throw new FormatException(string.Format("Option {0} runs past the end of the message.", code));
                byte[] data = new byte[buffer[index]];
                Array.Copy(buffer, index + 1, data, 0, data.Length);
                index += 1 + data.Length;
                options.Add(DhcpOption.Create(code, data));
            }
            if (index >= buffer.Length)
                throw new FormatException("The DHCP message has no end option.");
        }

        public PhysicalAddress ClientHardwareAddress
        {
            get { return new PhysicalAddress(header.Skip(28).Take(Math.Min((int)header[2], 16)).ToArray()); }
        }

        public IPAddress RelayAgentIPAddress
        {
            get { return Address(24); }
        }

        public IEnumerable<DhcpOption> Options
        {
            get { return options; }
        }

        public byte[] GetBytes()
        {
            List<byte> bytes = new List<byte>(header);
            bytes.AddRange(MagicCookie);
            foreach (DhcpOption option in options)
            {
                bytes.Add(option.Code);
                bytes.Add((byte)option.Data.Length);
                bytes.AddRange(option.Data);
            }
            bytes.Add(EndOption);
            // BOOTP relays and some PXE ROMs expect at least the 300 bytes of a BOOTP message.
            while (bytes.Count < 300)
                bytes.Add(PadOption);
            return bytes.ToArray();
        }

        /// <summary>
        /// The proxy-DHCP offer (PXE specification): no address is offered, only this server as the
        /// boot server; the client then asks it for the boot file.
        /// </summary>
        public static DhcpMessage CreateProxyDhcpOfferMessage(DhcpMessage request, IPAddress serverIdentifier, IPAddress nextServer)
        {
            return CreateReply(request, MessageType.Offer, serverIdentifier, nextServer);
        }

        /// <summary>
        /// The boot server's acknowledgement, naming the boot file in the file field and option 67.
        /// </summary>
        public static DhcpMessage CreateBootServerAcknowledgmentMessage(DhcpMessage request, IPAddress serverIdentifier, IPAddress nextServer, string bootFileName)
        {
            DhcpMessage reply = CreateReply(request, MessageType.Ack, serverIdentifier, nextServer);
            byte[] file = Encoding.ASCII.GetBytes(bootFileName);
            if (file.Length > 127)
                throw new ArgumentException("The boot file name is longer than the file field.", "bootFileName");
            Array.Copy(file, 0, reply.header, 108, file.Length);
            // The client's PXE boot item (option 43) goes back so the ROM accepts the reply for it.
            reply.options.AddRange(request.options.Where(x => x.Code == DhcpOption.VendorSpecificCode));
            reply.options.Add(new DhcpOption(67, file));
            return reply;
        }

        private static DhcpMessage CreateReply(DhcpMessage request, MessageType messageType, IPAddress serverIdentifier, IPAddress nextServer)
        {
            DhcpMessage reply = new DhcpMessage();
            reply.header[0] = BootReply;
            // Hardware type and length, transaction id, flags, client and relay addresses and the
            // hardware address are those of the request; hops, secs and yiaddr stay zero.
            Array.Copy(request.header, 1, reply.header, 1, 2);
            Array.Copy(request.header, 4, reply.header, 4, 4);
            Array.Copy(request.header, 10, reply.header, 10, 6);
            Array.Copy(request.header, 24, reply.header, 24, 20);
            Array.Copy(nextServer.GetAddressBytes(), 0, reply.header, 20, 4);
            reply.options.Add(new MessageTypeOption(messageType));
            reply.options.Add(new DhcpOption(DhcpOption.ServerIdentifierCode, serverIdentifier.GetAddressBytes()));
            reply.options.Add(new VendorClassOption(Encoding.ASCII.GetBytes("PXEClient")));
            reply.options.AddRange(request.options.Where(x => x.Code == DhcpOption.ClientMachineIdentifierCode));
            return reply;
        }

        private IPAddress Address(int offset)
        {
            return new IPAddress(header.Skip(offset).Take(4).ToArray());
        }
    }
}
