using System;
using System.Linq;
using System.Text;

namespace Velvenor.NetCim6.Pxe.BootServer.Dhcp.Option
{
    /// <summary>
    /// DHCP message types (RFC 2132, option 53).
    /// </summary>
    public enum MessageType : byte
    {
        Discover = 1,
        Offer = 2,
        Request = 3,
        Decline = 4,
        Ack = 5,
        Nak = 6,
        Release = 7,
        Inform = 8
    }

    /// <summary>
    /// One option of a DHCP message: its code and its data as they stand on the wire. Options the
    /// boot server reads come as their own classes; all others as this one.
    /// </summary>
    public class DhcpOption
    {
        public const byte MessageTypeCode = 53;
        public const byte ServerIdentifierCode = 54;
        public const byte VendorClassCode = 60;
        public const byte UserClassCode = 77;
        public const byte ClientMachineIdentifierCode = 97;
        public const byte VendorSpecificCode = 43;

        public DhcpOption(byte code, byte[] data)
        {
            Code = code;
            Data = data;
        }

        public byte Code { get; private set; }

        public byte[] Data { get; private set; }

        public static DhcpOption Create(byte code, byte[] data)
        {
            switch (code)
            {
                case MessageTypeCode: return new MessageTypeOption(data);
                case VendorClassCode: return new VendorClassOption(data);
                case UserClassCode: return new UserClassOption(data);
                case ClientMachineIdentifierCode: return new ClientMachineIdentifierGuidOption(data);
                default: return new DhcpOption(code, data);
            }
        }
    }

    public class MessageTypeOption : DhcpOption
    {
        public MessageTypeOption(byte[] data) : base(MessageTypeCode, data) { }

        public MessageTypeOption(MessageType messageType) : this(new[] { (byte)messageType }) { }

        public MessageType MessageType
        {
            get { return (MessageType)Data[0]; }
        }
    }

    /// <summary>
    /// Option 60, e.g. "PXEClient:Arch:00007:UNDI:003016".
    /// </summary>
    public class VendorClassOption : DhcpOption
    {
        public VendorClassOption(byte[] data) : base(VendorClassCode, data) { }

        public string VendorClass
        {
            get { return Encoding.ASCII.GetString(Data); }
        }
    }

    /// <summary>
    /// Option 77; iPXE sends "iPXE".
    /// </summary>
    public class UserClassOption : DhcpOption
    {
        public UserClassOption(byte[] data) : base(UserClassCode, data) { }

        public string UserClass
        {
            get { return Encoding.ASCII.GetString(Data); }
        }
    }

    /// <summary>
    /// Option 97 (PXE client machine identifier): a type byte 0 and the 16 bytes of the SMBIOS UUID.
    /// </summary>
    public class ClientMachineIdentifierGuidOption : DhcpOption
    {
        public ClientMachineIdentifierGuidOption(byte[] data) : base(ClientMachineIdentifierCode, data)
        {
            if (data.Length != 17 || data[0] != 0)
                throw new FormatException("Option 97 must hold type 0 and a 16-byte UUID.");
        }

        public Guid Guid
        {
            get { return new Guid(Data.Skip(1).ToArray()); }
        }
    }
}
