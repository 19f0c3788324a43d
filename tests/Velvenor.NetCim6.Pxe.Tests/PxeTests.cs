/*
 * Starts the PXE service as mono-service would, through a nested subclass that calls its protected
 * start and stop hooks. The tests talk to its DHCP, boot server, TFTP and boot script endpoints
 * over loopback. Ports are read from App.config once per process. Tests that need host data call
 * Serve and register hosts before starting the service. DHCP and TFTP datagrams are built by hand
 * and sent through Exchange, which returns null on silence so that ignored requests can be
 * asserted. Dispose halts any service a test left running.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Pxe.BootScript.Configuration;
using Velvenor.NetCim6.Pxe.BootServer;
using Velvenor.NetCim6.Pxe.BootServer.Dhcp;
using Velvenor.NetCim6.Pxe.BootServer.Dhcp.Option;
using Velvenor.NetCim6.Tests;
using Xunit;

// Mono finds the contract of a "*" client endpoint by name in the loaded assemblies, in load order; Core's WIF-based
// classes can't be read under Mono. These forwarders answer before Core is reached.
[assembly: TypeForwardedTo(typeof(IWcfNetCimServer))]

namespace Velvenor.NetCim6.Pxe.Tests
{
    /// <summary>
    /// The PXE service started as mono-service starts it, from this project's App.config: its three listeners on
    /// 127.0.0.1 and high ports, asking the server hosted behind the licence check.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class PxeTests : HostedServer
    {
        /// <summary>
        /// Read from the same App.config the service starts from, so the tests aim at the ports it
        /// listens on.
        /// </summary>
        private static readonly int DhcpPort = int.Parse(ConfigurationManager.AppSettings["DhcpPort"]);
        private static readonly int PxePort = int.Parse(ConfigurationManager.AppSettings["PxeBootServerPort"]);
        private static readonly int TftpPort = int.Parse(ConfigurationManager.AppSettings["TftpPort"]);
        /// <summary>
        /// The boot script port sits in the bootScriptProvider section's binding, not in
        /// appSettings.
        /// </summary>
        private static readonly int ScriptPort = ((BootScriptProviderSection)ConfigurationManager.GetSection("bootScriptProvider")).Binding.Port;
        /// <summary>
        /// The vendor class of a legacy client; the request test expects it to get the Legacy boot
        /// file.
        /// </summary>
        private const string Legacy = "PXEClient:Arch:00000:UNDI:002001";
        /// <summary>
        /// Set by StartService. It is cleared after a test halts the service itself, so that
        /// Dispose does not halt it twice.
        /// </summary>
        private Service service;

        [Fact]
        public void TheServiceStart_StartsTheThreeListeners_AndTheStopStopsThem()
        {
            Serve();
            var guid = Guid.NewGuid();
            Host(guid);
            // One request per listener: a DHCP discover, a three-byte TFTP read and a boot script
            // download.
            StartService();
            Assert.NotNull(Exchange(DhcpPort, Dhcp(MessageType.Discover, guid, Legacy)));
            Assert.Equal(3, Tftp("Legacy/undionly.kpxe", File("Legacy/undionly.kpxe", 3)).Length);
            Assert.StartsWith("#!ipxe", Script(guid));
            service.Halt();
            service = null;
            // After the stop no listener answers, so the short 2 s wait yields null and the script
            // download throws a WebException.
            Assert.Null(Exchange(PxePort, Dhcp(MessageType.Discover, guid, Legacy), wait: 2000));
            Assert.ThrowsAny<WebException>(() => Script(guid));
            Assert.Null(Exchange(TftpPort, ReadRequest("Legacy/undionly.kpxe"), wait: 2000));
        }

        [Fact]
        public void AKnownHostsDiscover_GetsAProxyOfferNamingThisServer()
        {
            Serve();
            var guid = Guid.NewGuid();
            Host(guid);
            StartService();
            // The offer is parsed with the service's own DhcpMessage to read its options.
            var offer = new DhcpMessage(Exchange(DhcpPort, Dhcp(MessageType.Discover, guid, Legacy)));
            Assert.Equal(MessageType.Offer, offer.Options.OfType<MessageTypeOption>().Single().MessageType);
            Assert.Equal("PXEClient", offer.Options.OfType<VendorClassOption>().Single().VendorClass);
            Assert.Equal(guid, offer.Options.OfType<ClientMachineIdentifierGuidOption>().Single().Guid);
            // Option 54, the server identifier, and the server address field (header bytes 20 to
            // 23) both carry 127.0.0.1. The first three header bytes mark a reply on Ethernet with
            // six-byte hardware addresses.
            Assert.Equal(IPAddress.Loopback.GetAddressBytes(), offer.Options.Single(x => x.Code == 54).Data);
            Assert.Equal(new byte[] { 2, 1, 6 }, offer.GetBytes().Take(3));
            Assert.Equal(IPAddress.Loopback.GetAddressBytes(), offer.GetBytes().Skip(20).Take(4));
            // A discover that repeats an option is answered too.
            var repeated = Dhcp(MessageType.Discover, guid, Legacy).ToList();
            // Count - 1 places the second option 60 just before the end option 255, so that it
            // stays inside the option list.
            repeated.InsertRange(repeated.Count - 1, Option(60, Legacy));
            Assert.NotNull(Exchange(DhcpPort, repeated.ToArray()));
        }

        [Fact]
        public void ARequestOnTheBootServerPort_GetsAnAckWithTheBootFileForTheClientsArchitecture()
        {
            Serve();
            var guid = Guid.NewGuid();
            Host(guid);
            StartService();
            // The boot server port answers a request with an ack. The boot file follows the
            // architecture in the vendor class, and a user class of iPXE gets the boot script URL
            // instead of a binary.
            Assert.Equal(@"Legacy\undionly.kpxe", BootFile(Exchange(PxePort, Dhcp(MessageType.Request, guid, Legacy))));
            Assert.Equal(@"EFI\x86_x64\snponly.efi", BootFile(Exchange(PxePort, Dhcp(MessageType.Request, guid, "PXEClient:Arch:00007:UNDI:003016"))));
            Assert.Equal(@"EFI\i386\snponly.efi", BootFile(Exchange(PxePort, Dhcp(MessageType.Request, guid, "PXEClient:Arch:00006:UNDI:003016"))));
            Assert.Equal("http://127.0.0.1/BootScript/Get?u=${uuid:hex}&a=${buildarch}", BootFile(Exchange(PxePort, Dhcp(MessageType.Request, guid, Legacy, "iPXE"))));
        }

        [Fact]
        public void AnUnknownHost_GetsNoAnswer_UnlessUnknownClientsAreSupported()
        {
            Serve();
            StartService();
            // No host is registered for this GUID, so the service stays silent.
            Assert.Null(Exchange(DhcpPort, Dhcp(MessageType.Discover, Guid.NewGuid(), Legacy), wait: 2000));
            service.Halt();
            service = null;
            // With the service halted, only this directly built server can answer on the boot
            // server port. It answers a discover from an unregistered host.
            var server = new PxeBootServer(new[] { IPAddress.Loopback }, true, false);
            server.Start();
            try
            {
                Assert.NotNull(Exchange(PxePort, Dhcp(MessageType.Discover, Guid.NewGuid(), Legacy)));
            }
            finally
            {
                // Stopped in finally, because Dispose halts only the service field and not this
                // server.
                server.Stop();
            }
        }

        [Fact]
        public void DhcpMessagesThatAreNoPxeRequests_AreIgnored()
        {
            Serve();
            var guid = Guid.NewGuid();
            Host(guid);
            StartService();
            // Three messages are dropped: a non-PXE vendor class, a discover without option 97,
            // and bytes that aren't a DHCP message. The last exchange shows the service was still
            // answering throughout.
            Assert.Null(Exchange(DhcpPort, Dhcp(MessageType.Discover, guid, "MSFT 5.0"), wait: 2000));
            Assert.Null(Exchange(DhcpPort, Dhcp(MessageType.Discover, null, Legacy), wait: 2000));
            Assert.Null(Exchange(DhcpPort, Encoding.ASCII.GetBytes("no DHCP message"), wait: 2000));
            Assert.NotNull(Exchange(DhcpPort, Dhcp(MessageType.Discover, guid, Legacy)));
        }

        [Fact]
        public void TheBootServerStop_AfterAFailedStart_DoesNotThrow()
        {
            // An IPv6 address can't be bound by the boot server's IPv4 socket.
            var server = new PxeBootServer(new[] { IPAddress.IPv6Loopback }, true, false);
            // Stop must cope with the partial state a failed Start leaves behind.
            Assert.ThrowsAny<Exception>(() => server.Start());
            server.Stop();
        }

        [Fact]
        public void ATftpRead_WithTsizeAndBlksize_ReturnsTheWholeFile()
        {
            // TFTP reads need no host data, so there is no Serve call here.
            StartService();
            var content = File(@"EFI/x86_x64/snponly.efi", 5000);
            // Asking for tsize and blksize makes the server send an option acknowledgement first.
            // Tftp checks tsize against 5000, then reads 1024-byte blocks: four full ones and a
            // last one of 904 bytes. The backslash name still finds the file created with forward
            // slashes.
            Assert.Equal(content, Tftp(@"EFI\x86_x64\snponly.efi", content, "tsize", "0", "blksize", "1024"));
        }

        [Fact]
        public void TftpReadsOutsideTheRoot_AndWrites_AreRefused()
        {
            StartService();
            File("Legacy/undionly.kpxe", 10);
            // Each answer is a TFTP error (opcode 5). Code 2, access violation, is returned for a
            // path leaving the root and for a write request (opcode 2). Code 1, file not found, is
            // returned for a missing file.
            Assert.Equal(new byte[] { 0, 5, 0, 2 }, Exchange(TftpPort, ReadRequest("../App.config")).Take(4));
            Assert.Equal(new byte[] { 0, 5, 0, 2 }, Exchange(TftpPort, Request(2, "Legacy/undionly.kpxe")).Take(4));
            Assert.Equal(new byte[] { 0, 5, 0, 1 }, Exchange(TftpPort, ReadRequest("Legacy/missing.kpxe")).Take(4));
        }

        [Fact]
        public void TheBootScript_FollowsTheHostAndItsJob()
        {
            Serve();
            StartService();
            // Before any boot image exists, even an unknown GUID gets the abortNoBootImage script.
            // The comment line after the header names the case.
            Assert.StartsWith("#!ipxe\n# abortNoBootImage:", Script(Guid.NewGuid()));
            var image = Core.BootImageManager.GetBootImage(Core.BootImageManager.AddBootImage(new BootImageAttributes { Name = "WinPE" }, true));
            var withJob = Guid.NewGuid();
            var withoutJob = Guid.NewGuid();
            var group = HostGroup("Lab", new[] { ContentServer() });
            var hardware = HardwareType();
            int host = Host("PC-A", group, hardware, withJob);
            Host("PC-B", group, hardware, withoutJob);
            // Only PC-A gets a job, and it is due because its available time lies a minute in the
            // past.
            Core.HostJobManager.CreateDeploymentJob(new DeploymentJobConfig { HostIDs = new[] { host }, Name = "Deploy", AvailableTime = DateTime.UtcNow.AddMinutes(-1) });
            string boot = Script(withJob);
            Assert.StartsWith("#!ipxe\n# boot:", boot);
            // The script points at the image's package folder on the content share, named by
            // package ID and revision.
            Assert.Contains(string.Format("set image http://127.0.0.1:18605/netCimContent/{0}_{1}\n", image.Package.ID, image.Package.Revision), boot);
            // A known host without a job and an unknown GUID each get their own case.
            Assert.StartsWith("#!ipxe\n# noJob:", Script(withoutJob));
            Assert.StartsWith("#!ipxe\n# unknown:", Script(Guid.NewGuid()));
        }

        public override void Dispose()
        {
            // Halts a service the test didn't stop itself, before the base class is disposed.
            service?.Halt();
            base.Dispose();
        }

        private void StartService()
        {
            service = new Service();
            service.Start();
        }

        /// <summary>
        /// One known host per GUID, in a fresh group with a content server.
        /// </summary>
        private int Host(Guid guid) => Host("PC-A", HostGroup("Lab", new[] { ContentServer() }), HardwareType(), guid);

        /// <summary>
        /// A DHCP message as a PXE ROM sends it: option 53, 97 (the SMBIOS UUID), 93 (architecture), 60 and 77.
        /// </summary>
        private static byte[] Dhcp(MessageType type, Guid? guid, string vendorClass, string userClass = null)
        {
            // The DHCP header in order: operation, hardware type, address length and hops, then a
            // random four-byte transaction ID.
            var message = new List<byte> { 1, 1, 6, 0 };
            message.AddRange(Guid.NewGuid().ToByteArray().Take(4));
            message.AddRange(new byte[] { 0, 4, 0x80, 0 });
            // Sixteen zero bytes for the four address fields.
            message.AddRange(new byte[16]);
            // A six-byte client hardware address, followed by ten padding bytes that fill its
            // 16-byte field, and empty 64-byte server name and 128-byte boot file fields.
            message.AddRange(new byte[] { 0x52, 0x54, 0, 0x12, 0x34, 0x56 });
            message.AddRange(new byte[10 + 64 + 128]);
            // The DHCP magic cookie, then option 53 with the message type and option 93 with a
            // two-byte architecture.
            message.AddRange(new byte[] { 99, 130, 83, 99, 53, 1, (byte)type, 93, 2, 0, 0 });
            if (guid.HasValue)
                message.AddRange(new byte[] { 97, 17, 0 }.Concat(guid.Value.ToByteArray()));
            message.AddRange(Option(60, vendorClass));
            if (userClass != null)
                message.AddRange(Option(77, userClass));
            // The end option.
            message.Add(255);
            return message.ToArray();
        }

        /// <summary>
        /// One option as its code, a length byte and the ASCII value.
        /// </summary>
        private static IEnumerable<byte> Option(byte code, string value) =>
            new[] { code, (byte)value.Length }.Concat(Encoding.ASCII.GetBytes(value));

        private static string BootFile(byte[] ack)
        {
            Assert.Equal(MessageType.Ack, new DhcpMessage(ack).Options.OfType<MessageTypeOption>().Single().MessageType);
            // Bytes 108 to 235 (44 header bytes plus the 64-byte server name) are the boot file
            // field. Its zero padding is trimmed off.
            return Encoding.ASCII.GetString(ack, 108, 128).TrimEnd('\0');
        }

        /// <summary>
        /// Sends one datagram from a loopback port and returns the answer, or null when none comes in time.
        /// </summary>
        private static byte[] Exchange(int port, byte[] datagram, UdpClient client = null, int wait = 15000)
        {
            // A caller's client is used as it is and left open. Otherwise one is bound to a free
            // loopback port and disposed; using skips the null.
            using (var own = client == null ? new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) : null)
            {
                var udp = client ?? own;
                // The receive timeout turns silence into a SocketException, which is returned as
                // null.
                udp.Client.ReceiveTimeout = wait;
                udp.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
                var remote = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    return udp.Receive(ref remote);
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A TFTP request: a two-byte opcode, then the file name, the mode octet and any option
        /// name/value pairs, each ended by a zero byte.
        /// </summary>
        private static byte[] Request(ushort opcode, string file, params string[] options) =>
            new byte[] { 0, (byte)opcode }.Concat(Encoding.ASCII.GetBytes(string.Join("\0", new[] { file, "octet" }.Concat(options)) + "\0")).ToArray();

        private static byte[] ReadRequest(string file, params string[] options) => Request(1, file, options);

        /// <summary>
        /// Reads a file as a PXE ROM does: the request with its options, the option acknowledgement (checked against
        /// the expected size), then each block acknowledged until a short one.
        /// </summary>
        private static byte[] Tftp(string file, byte[] expected, params string[] options)
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var received = new List<byte>();
                // One client for the whole transfer keeps the source port the server replies to.
                byte[] answer = Exchange(TftpPort, ReadRequest(file, options), udp);
                int blockSize = 512;
                if (options.Length > 0)
                {
                    // An option acknowledgement (opcode 6) lists names and values separated by
                    // zero bytes, each value following its name.
                    var acknowledged = Encoding.ASCII.GetString(answer, 2, answer.Length - 2).TrimEnd('\0').Split('\0');
                    Assert.Equal(new byte[] { 0, 6 }, answer.Take(2));
                    Assert.Equal(expected.Length.ToString(), acknowledged[Array.IndexOf(acknowledged, "tsize") + 1]);
                    blockSize = int.Parse(acknowledged[Array.IndexOf(acknowledged, "blksize") + 1]);
                    // Acknowledging block 0 accepts the options and starts the data.
                    answer = Exchange(TftpPort, new byte[] { 0, 4, 0, 0 }, udp);
                }
                while (true)
                {
                    // Each data packet has opcode 3 and a two-byte block number before its
                    // payload. A payload shorter than the block size, an empty one included, ends
                    // the file.
                    Assert.Equal(new byte[] { 0, 3 }, answer.Take(2));
                    received.AddRange(answer.Skip(4));
                    if (answer.Length - 4 < blockSize)
                        break;
                    // The ack echoes the block number just received.
                    answer = Exchange(TftpPort, new byte[] { 0, 4, answer[2], answer[3] }, udp);
                }
                // The last block is acknowledged without waiting, since no answer follows.
                udp.Send(new byte[] { 0, 4, answer[2], answer[3] }, 4, new IPEndPoint(IPAddress.Loopback, TftpPort));
                return received.ToArray();
            }
        }

        /// <summary>
        /// A file of the given size in the TFTP root of App.config.
        /// </summary>
        private static byte[] File(string path, int size)
        {
            // Written under the TFTP root taken from the tftpServer section, the same
            // configuration the service starts from.
            var full = Path.Combine(((Tftp.Configuration.TftpServerSection)ConfigurationManager.GetSection("tftpServer")).RootPath.Path, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            var content = new byte[size];
            new Random().NextBytes(content);
            System.IO.File.WriteAllBytes(full, content);
            return content;
        }

        private static string Script(Guid guid)
        {
            // Each of the GUID's ToByteArray bytes as two hex digits, joined by colons, for the u
            // parameter; the architecture is fixed at x86_64.
            string u = string.Join(":", guid.ToByteArray().Select(b => b.ToString("x2")));
            using (var client = new WebClient())
                return client.DownloadString(string.Format("http://127.0.0.1:{0}/BootScript/Get?u={1}&a=x86_64", ScriptPort, u));
        }

        private class Service : PxeService
        {
            /// <summary>
            /// Exposes the service's protected start and stop hooks; start gets no arguments.
            /// </summary>
            public void Start() => OnStart(null);

            public void Halt() => OnStop();
        }
    }
}
