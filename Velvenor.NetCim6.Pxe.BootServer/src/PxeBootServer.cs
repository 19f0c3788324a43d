/*
 * Answers PXE clients as a proxy DHCP and boot server: one binding per configured IPv4 address
 * keeps an asynchronous receive pending on a UDP socket for the PXE boot server port and, when
 * asked, on the DHCP port. Each received datagram is handed to a thread-pool work item. The work
 * item parses it, keeps only PXE requests that carry a message type and a client GUID, and checks
 * whether the client is known through a ten-second cache and a server lookup. It replies on the
 * same socket: a proxy offer for Discover, or an acknowledgment naming a boot file for Request or
 * Inform. Stop marks each socket's state closed before closing it, so the completing receive
 * callback does not start another receive.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Pxe.BootServer.Caching;
using Velvenor.NetCim6.Pxe.BootServer.Dhcp;
using Velvenor.NetCim6.Pxe.BootServer.Dhcp.Option;

namespace Velvenor.NetCim6.Pxe.BootServer
{
    /// <summary>
    /// Fans Start and Stop out to one binding per address, in the order the addresses were given.
    /// If a binding throws during Start, the loop ends and later addresses stay unbound, but Stop
    /// still visits every binding.
    /// </summary>
    public class PxeBootServer
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IEnumerable<PxeBootServerBinding> pxeBootServerBindings;

        /// <summary>
        /// Only builds the bindings; no socket exists until Start. bindingAddresses is enumerated
        /// twice when debug logging is on, once to log it and once to build the bindings.
        /// </summary>
        public PxeBootServer(IEnumerable<IPAddress> bindingAddresses, bool unknownClientSupportEnabled, bool useDhcpPort)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Configuration parameters:");
                Log.DebugFormat("unknownClientSupportEnabled: \"{0}\"", unknownClientSupportEnabled);
                Log.DebugFormat("useDhcpPort: \"{0}\"", useDhcpPort);
                Log.Debug("Binding IP addresses:");

                foreach (IPAddress ipAddress in bindingAddresses)
                {
                    Log.DebugFormat("IP: \"{0}\"", ipAddress);
                }
            }
            
            List<PxeBootServerBinding> pxeBootServerBindings = new List<PxeBootServerBinding>();
            
            foreach (IPAddress ipAddress in bindingAddresses)
            {
                PxeBootServerBinding pxeBootServerBinding = new PxeBootServerBinding(ipAddress, unknownClientSupportEnabled, useDhcpPort);
                pxeBootServerBindings.Add(pxeBootServerBinding);
            }
            
            this.pxeBootServerBindings = pxeBootServerBindings;
        }

        public void Start()
        {
            foreach (PxeBootServerBinding pxeBootServerBinding in this.pxeBootServerBindings)
            {
                pxeBootServerBinding.Start();
            }
        }

        public void Stop()
        {
            foreach (PxeBootServerBinding pxeBootServerBinding in this.pxeBootServerBindings)
            {
                pxeBootServerBinding.Stop();
            }
        }
    }

    internal class PxeBootServerBinding
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants

        /// <summary>
        /// Control code that Start passes to Socket.IOControl on runtimes other than Mono.
        /// </summary>
        private const int SIO_UDP_CONNRESET = -1744830452;
        // The ports are 67 and 4011 unless the appSettings DhcpPort and PxeBootServerPort name others.
        private static readonly int DhcpPort = int.Parse(ConfigurationManager.AppSettings["DhcpPort"] ?? "67");
        /// <summary>
        /// int.Parse runs in the static initializer, so a non-numeric setting makes the first use
        /// of this class throw a TypeInitializationException.
        /// </summary>
        private static readonly int PxeBootServerPort = int.Parse(ConfigurationManager.AppSettings["PxeBootServerPort"] ?? "4011");
        /// <summary>
        /// The runtime counts as Mono exactly when the Mono.Runtime type can be loaded.
        /// </summary>
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// Each receive gets a fresh buffer of this size. The whole buffer, trailing zero bytes
        /// included, goes to the parser, because the received byte count is not kept.
        /// </summary>
        private const int BufferSize = 1024;

        #endregion

        private IPAddress ipAddress;
        /// <summary>
        /// Stays null when useDhcpPort is false, which Stop checks before closing.
        /// </summary>
        private SocketState dhcpSocketState;
        private SocketState pxeSocketState;
        private bool unknownClientSupportEnabled;
        private bool useDhcpPort;

        public PxeBootServerBinding(IPAddress ipAddress, bool unknownClientSupportEnabled, bool useDhcpPort)
        {
            this.ipAddress = ipAddress;
            this.unknownClientSupportEnabled = unknownClientSupportEnabled;
            this.useDhcpPort = useDhcpPort;
        }

        /// <summary>
        /// Opens the DHCP socket first, and only if useDhcpPort is set, then the PXE socket. A bind
        /// or listen failure propagates, leaving any socket opened earlier still listening.
        /// </summary>
        public void Start()
        {
            if (useDhcpPort)
            {
                Socket dhcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                dhcpSocket.EnableBroadcast = true;
                dhcpSocket.ExclusiveAddressUse = false;
                // With four zero bytes this turns off reporting of ICMP port-unreachable as a
                // connection reset, so a reply to a vanished client doesn't make a later receive
                // on this socket fail.
                // Under Mono (Linux) the control code doesn't exist, and a socket bound to a unicast
                // address receives no broadcast, so there the port is bound on every address, shared by
                // the bindings of all addresses.
                if (!IsMono)
                    dhcpSocket.IOControl(SIO_UDP_CONNRESET, new byte[4], null);
                else
                    dhcpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // On Windows the DHCP port is bound to this binding's own address; under Mono it
                // is bound to any address.
                BindSocket(dhcpSocket, new IPEndPoint(IsMono ? IPAddress.Any : this.ipAddress, DhcpPort));

                // The same state object is passed to every receive callback for this socket, which
                // is how Stop's IsClosed flag reaches them.
                this.dhcpSocketState = new SocketState { Socket = dhcpSocket, Buffer = new byte[BufferSize], IsClosed = false, IsReceiving = false };
                StartSocketListening(this.dhcpSocketState, OnReceive);
            }

            Socket pxeSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            pxeSocket.EnableBroadcast = true;
            pxeSocket.ExclusiveAddressUse = false;
            if (!IsMono)
                pxeSocket.IOControl(SIO_UDP_CONNRESET, new byte[4], null);
            // The PXE port is always bound to the specific address, on Mono as well, and without
            // ReuseAddress.
            BindSocket(pxeSocket, new IPEndPoint(this.ipAddress, PxeBootServerPort));

            this.pxeSocketState = new SocketState{ Socket = pxeSocket, Buffer = new byte[BufferSize], IsClosed = false, IsReceiving = false };
            StartSocketListening(this.pxeSocketState, OnReceive);
        }

        /// <summary>
        /// Close gets a timeout of 10, which lets queued outgoing data drain for up to that many
        /// seconds.
        /// </summary>
        public void Stop()
        {
            if (this.dhcpSocketState != null)
            {
                StopSocketListening(this.dhcpSocketState, 10);
            }

            // Null when Start failed before the socket was bound.
            if (this.pxeSocketState != null)
            {
                StopSocketListening(this.pxeSocketState, 10);
            }
        }

        /// <summary>
        /// Wraps Bind with logging; any failure is logged and rethrown to the caller of Start.
        /// </summary>
        private void BindSocket(Socket socket, IPEndPoint ipEndPoint)
        {
            try
            {
                Log.DebugFormat("Binding to IP: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port);
                socket.Bind(ipEndPoint);
                Log.DebugFormat("Bound to IP: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to bind to IP: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port), e);
                throw;
            }
        }

        /// <summary>
        /// IsClosed is set before Close, so the receive callback that the close completes sees the
        /// flag. It then skips EndReceiveFrom and does not start another receive.
        /// </summary>
        private void StopSocketListening(SocketState socketState, int timeout)
        {
            IPEndPoint ipEndPoint = (IPEndPoint)socketState.Socket.LocalEndPoint;
            
            try
            {
                Log.DebugFormat("Unbinding from IP: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port);
                socketState.IsClosed = true;
                socketState.Socket.Close(timeout);
                Log.DebugFormat("Unbound from IP: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to unbind from IP: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port), e);
                throw;
            }
        }

        /// <summary>
        /// Starts one asynchronous receive with socketState as its async state. The any-address
        /// endpoint passed by ref is only a placeholder; OnReceive reads the real sender from
        /// EndReceiveFrom.
        /// </summary>
        private void StartSocketListening(SocketState socketState, AsyncCallback callback)
        {
            EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
            IPEndPoint ipEndPoint = (IPEndPoint)socketState.Socket.LocalEndPoint;
            
            try
            {
                Log.DebugFormat("Start listening on IP address: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port);
                
                socketState.Socket.BeginReceiveFrom(
                    socketState.Buffer, 
                    0, 
                    socketState.Buffer.Length, 
                    SocketFlags.None, 
                    ref endPoint, 
                    callback,
                    socketState);
                
                socketState.IsReceiving = true;
                
                Log.DebugFormat("Started listening on IP address: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to start listening on socket IP address: '{0}', Port: '{1}'.", ipEndPoint.Address, ipEndPoint.Port), e);
                throw;
            }
        }

        /// <summary>
        /// Drives the receive loop: it completes one receive, queues the datagram for handling,
        /// swaps in a new buffer and starts the next receive, so each socket has at most one
        /// receive outstanding.
        /// </summary>
        private void OnReceive(IAsyncResult result)
        {
            Log.Debug("Begin OnReceive.");

            SocketState socketState = (SocketState) result.AsyncState;
            IPEndPoint receivingEndPoint;

            // A closed socket is not touched again; only the flag is cleared.
            if (!socketState.IsClosed)
            {
                receivingEndPoint = (IPEndPoint)socketState.Socket.LocalEndPoint;
                Log.DebugFormat("Receiving endpoint: {0}:{1}", receivingEndPoint.Address, receivingEndPoint.Port);
                
                EndPoint newEndPoint = new IPEndPoint(IPAddress.Any, 0);
                bool endReceived = false;

                try
                {
                    Log.DebugFormat("Receiving data on IP address: '{0}', Port: '{1}'.",
                        receivingEndPoint.Address, receivingEndPoint.Port);
                    
                    // The returned byte count is discarded. The sender's address and port arrive
                    // through newEndPoint.
                    socketState.Socket.EndReceiveFrom(result, ref newEndPoint);
                    socketState.IsReceiving = false;
                    endReceived = true;
                    
                    Log.DebugFormat("Received data on IP address: '{0}', Port: '{1}'.",
                        receivingEndPoint.Address, receivingEndPoint.Port);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to receive data on IP address: '{0}', Port: '{1}'.",
                        receivingEndPoint.Address, receivingEndPoint.Port), e);
                }

                // A failed receive queues nothing, but the code below still starts the next
                // receive.
                if (endReceived)
                {
                    IPEndPoint sendingEndPoint = (IPEndPoint) newEndPoint;
                    Log.DebugFormat("Sending endpoint: {0}:{1}", sendingEndPoint.Address, sendingEndPoint.Port);

                    // Let threads from the ThreadPool handle message replies.
                    ThreadPool.QueueUserWorkItem(HandleMessage, new SocketEndPointState
                    {
                        Buffer = socketState.Buffer,
                        Socket = socketState.Socket,
                        IPEndPoint = sendingEndPoint
                    });
                }

                // The queued work item keeps a reference to the old buffer. Reusing it would let
                // the next datagram overwrite a message that is still being parsed.
                socketState.Buffer = new byte[BufferSize];

                try
                {
                    // StartSocketListening has already logged the failure. Swallowing it here ends
                    // the loop for this socket without crashing the I/O thread.
                    StartSocketListening(socketState, OnReceive);
                }
                catch
                {
                }
            }
            else
            {
                socketState.IsReceiving = false;
            }

            Log.Debug("End OnReceive.");
        }

        /// <summary>
        /// Runs on a thread-pool thread, possibly concurrently with other messages from the same
        /// socket. A message that fails to parse is logged and dropped.
        /// </summary>
        private void HandleMessage(object state)
        {
            SocketEndPointState socketEndPointState = (SocketEndPointState) state;
            DhcpMessage dhcpMessage = null;

            try
            {
                Log.Debug("Parsing DHCP message.");
                dhcpMessage = new DhcpMessage(socketEndPointState.Buffer);
                Log.Debug("Parsed DHCP message.");
            }
            catch (Exception e)
            {
                Log.Error("Failed to parse DHCP message.", e);
            }

            if (dhcpMessage != null)
            {
                // Each option is matched by its exact runtime type, and the first match wins, so a
                // later duplicate option is ignored.
                MessageTypeOption messageTypeOption = (MessageTypeOption)
                    dhcpMessage.Options
                        .Where(x => x.GetType() == typeof(MessageTypeOption))
                        .FirstOrDefault();

                if (messageTypeOption != null)
                    Log.DebugFormat("DHCP message type: '{0}'.", messageTypeOption.MessageType);

                Log.DebugFormat("Client MAC address: '{0}'.", dhcpMessage.ClientHardwareAddress);

                ClientMachineIdentifierGuidOption clientMachineIdentifierGuidOption = (ClientMachineIdentifierGuidOption)
                    dhcpMessage.Options
                        .Where(x => x.GetType() == typeof(ClientMachineIdentifierGuidOption))
                        .FirstOrDefault();

                if (clientMachineIdentifierGuidOption != null)
                    Log.DebugFormat("Client GUID: '{0}'.", clientMachineIdentifierGuidOption.Guid);

                VendorClassOption vendorClassOption = (VendorClassOption)
                    dhcpMessage.Options
                        .Where(x => x.GetType() == typeof(VendorClassOption))
                        .FirstOrDefault();

                if (vendorClassOption != null)
                    Log.DebugFormat("Vendor class: '{0}'.", vendorClassOption.VendorClass);

                UserClassOption userClassOption = (UserClassOption)
                    dhcpMessage.Options
                        .Where(x => x.GetType() == typeof(UserClassOption))
                        .FirstOrDefault();

                if (userClassOption != null)
                    Log.DebugFormat("User class: '{0}'.", userClassOption.UserClass);
                
                // A message is a PXE request only if it has a message type, a client GUID and a
                // vendor class that starts with PXEClient in any letter case. The user class is
                // optional.
                if (messageTypeOption != null && 
                    clientMachineIdentifierGuidOption != null && 
                    vendorClassOption != null && 
                    vendorClassOption.VendorClass.StartsWith("PXEClient", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Convert GUID to Intel (PXE/UUID) format.
                    Guid guidFormat1 = clientMachineIdentifierGuidOption.Guid;
                    Log.DebugFormat("GUID format 1: '{0}'.", guidFormat1);
                    // Guid.ToByteArray stores the first three fields little-endian. Reversing each
                    // field and reading it back with BitConverter on a little-endian host swaps
                    // their byte order. Example: 00112233-4455-6677-8899-aabbccddeeff yields bytes
                    // 33 22 11 00 55 44 77 66 88 .., giving 33221100-5544-7766-8899-aabbccddeeff.
                    // The last eight bytes are copied unchanged.
                    byte[] guidFormat1Bytes = guidFormat1.ToByteArray();
                    byte[] int32Part = new byte[4];
                    Array.Copy(guidFormat1Bytes, 0, int32Part, 0, 4);
                    Array.Reverse(int32Part);
                    Int32 int32 = BitConverter.ToInt32(int32Part, 0);
                    byte[] int16Part1 = new byte[2];
                    Array.Copy(guidFormat1Bytes, 4, int16Part1, 0, 2);
                    Array.Reverse(int16Part1);
                    Int16 int16Part1Value = BitConverter.ToInt16(int16Part1, 0);
                    byte[] int16Part2 = new byte[2];
                    Array.Copy(guidFormat1Bytes, 6, int16Part2, 0, 2);
                    Array.Reverse(int16Part2);
                    Int16 int16Part2Value = BitConverter.ToInt16(int16Part2, 0);
                    byte[] bytePart = new byte[8];
                    Array.Copy(guidFormat1Bytes, 8, bytePart, 0, 8);
                    Guid guidFormat2 = new Guid(int32, int16Part1Value, int16Part2Value, bytePart);
                    Log.DebugFormat("GUID format 2: '{0}'.", guidFormat2);
                    
                    // With unknown-client support on, no lookup is made. Otherwise the client must
                    // be found under either GUID byte order.
                    if (this.unknownClientSupportEnabled || ClientIsKnown(guidFormat1, guidFormat2))
                    {
                        // The reply goes out on the socket that received the request, so it leaves
                        // from the port the client addressed.
                        IPEndPoint sendingEndPoint = new IPEndPoint(GetDestinationAddress(socketEndPointState.IPEndPoint.Address), GetDestinationPort(dhcpMessage.RelayAgentIPAddress, socketEndPointState.IPEndPoint.Port));

                        if (messageTypeOption.MessageType == Dhcp.Option.MessageType.Discover)
                        {
                            Log.DebugFormat("Preparing DHCP offer message for client '{0}'.", guidFormat1);

                            // The binding's own address is passed for both address parameters of
                            // the offer.
                            DhcpMessage dhcpOffer = DhcpMessage.CreateProxyDhcpOfferMessage(dhcpMessage, this.ipAddress, this.ipAddress);

                            Log.DebugFormat("Sending DHCP offer message for client '{0}' to endpoint '{1}:{2}'.", guidFormat1, sendingEndPoint.Address, sendingEndPoint.Port);
                            try
                            {
                                socketEndPointState.Socket.SendTo(dhcpOffer.GetBytes(), sendingEndPoint);
                                Log.DebugFormat("Sent DHCP offer message for client '{0}' to endpoint '{1}:{2}'.", guidFormat1, sendingEndPoint.Address, sendingEndPoint.Port);
                            }
                            catch (Exception e)
                            {
                                Log.Error(string.Format("Failed to send DHCP offer message for client '{0}'.", guidFormat1), e);
                            }
                        }
                        else if (messageTypeOption.MessageType == Dhcp.Option.MessageType.Request ||
                                 messageTypeOption.MessageType == Dhcp.Option.MessageType.Inform)
                        {
                            Log.DebugFormat("Preparing DHCP acknowledgement message for client '{0}'.", guidFormat1);
                            string userClass = userClassOption == null ? null : userClassOption.UserClass;
                            // The boot file is chosen only for acknowledgments; an offer carries
                            // none.
                            string bootFileName = GetBootFileName(vendorClassOption.VendorClass, userClass);
                            Log.DebugFormat("BootFileName: {0}", bootFileName);
                            DhcpMessage dhcpAcknowledgment = DhcpMessage.CreateBootServerAcknowledgmentMessage(dhcpMessage, this.ipAddress, this.ipAddress, bootFileName);

                            Log.DebugFormat("Sending DHCP acknowledgement message for client '{0}' to endpoint '{1}:{2}'.", guidFormat1, sendingEndPoint.Address, sendingEndPoint.Port);
                            try
                            {
                                socketEndPointState.Socket.SendTo(dhcpAcknowledgment.GetBytes(), sendingEndPoint);
                                Log.DebugFormat("Sent DHCP acknowledgement message for client '{0}' to endpoint '{1}:{2}'.", guidFormat1, sendingEndPoint.Address, sendingEndPoint.Port);
                            }
                            catch (Exception e)
                            {
                                Log.Error(string.Format("Failed to send DHCP acknowledgement message for client '{0}'.", guidFormat1), e);
                            }
                        }
                        else
                        {
                            // Only Discover, Request and Inform are answered; every other message
                            // type gets no reply.
                            Log.Debug("Ignoring DHCP message: Message does not fit the criteria.");
                        }
                    }
                    else
                    {
                        Log.Debug("Ignoring DHCP message: Client is unknown.");
                    }
                }
                else
                {
                    Log.Debug("Ignoring DHCP message: Message is no valid PXE request.");
                }
            }
        }

        private int GetDestinationPort(IPAddress relayAgentAddress, int requesterPort)
        {
            if (!relayAgentAddress.Equals(IPAddress.Any))
            {
                Log.DebugFormat("Message contains relay agent IP address: {0}", relayAgentAddress);
                return DhcpPort;
            }

            return requesterPort;
        }

        private IPAddress GetDestinationAddress(IPAddress requesterAddress)
        {
            if (requesterAddress.Equals(IPAddress.Any))
            {
                return IPAddress.Broadcast;
            }

            return requesterAddress;
        }

        /// <summary>
        /// Checks the cache under the first byte order, then the second. On a miss it asks the
        /// server for the first form, then the second. Anything in the cache that is not a boxed
        /// bool counts as a miss.
        /// </summary>
        public bool ClientIsKnown(Guid guidFormat1, Guid guidFormat2)
        {
            bool clientIsKnown = false;
            bool? cachedValue1 = Cache.Instance[guidFormat1] as bool?;
            bool? cachedValue2 = Cache.Instance[guidFormat2] as bool?;

            if (cachedValue1.HasValue)
            {
                clientIsKnown = cachedValue1.Value;
                Log.DebugFormat("Found GUID '{0}' in cache. Client is known: '{1}'.", guidFormat1, clientIsKnown);
            }
            else if (cachedValue2.HasValue)
            {
                clientIsKnown = cachedValue2.Value;
                Log.DebugFormat("Found GUID '{0}' in cache. Client is known: '{1}'.", guidFormat2, clientIsKnown);
            }
            else
            {
                clientIsKnown = GetHostByGuid(guidFormat1) != null;

                if (!clientIsKnown)
                    clientIsKnown = GetHostByGuid(guidFormat2) != null;

                Log.DebugFormat("Client is known: '{0}'.", clientIsKnown);
                // The result is cached under guidFormat1 only and for 10 seconds, negative results
                // included. A host registered during that window is still refused until the entry
                // expires.
                Cache.Instance.Insert(guidFormat1, clientIsKnown, new TimeSpan(0, 0, 10));
            }

            return clientIsKnown;
        }

        /// <summary>
        /// Opens and disposes a new server proxy for each lookup. Only NetCimException is caught,
        /// and it is treated the same as no host found. A result with boot parameters but no host
        /// also counts as not found.
        /// </summary>
        private Host GetHostByGuid(Guid guid)
        {
            using (NetCimServerProxy proxy = new NetCimServerProxy())
            {
                HostBootParams bootParams = null;
                try
                {
                    bootParams = proxy.HostRuntimeManager.GetHostBootParams(guid);
                }
                catch (NetCimException e)
                {
                    Log.Error("Failed to get boot parameters for host.", e);
                }
                Host host = null;
                if (bootParams != null)
                    host = bootParams.Host;

                if (host != null)
                {
                    Log.DebugFormat("Found host by GUID: '{0}'.", guid);
                    Log.DebugFormat("Host.ID: '{0}'.", host.ID);
                    Log.DebugFormat("Host.Name: '{0}'.", ((HostAttributes)host).Name);
                }
                else
                {
                    Log.DebugFormat("No host found by GUID: '{0}'.", guid);
                }

                return host;
            }
        }

        /// <summary>
        /// iPXE in the user class takes precedence, and the client is sent an HTTP script URL on
        /// this binding's address. Its ${uuid:hex} and ${buildarch} placeholders are left for iPXE
        /// to expand. Otherwise architecture 7 in the vendor class gets the x64 EFI loader, 6 gets
        /// the i386 one, and anything else the legacy undionly loader. Example:
        /// "PXEClient:Arch:00007:UNDI:003016" with no user class yields EFI\x86_x64\snponly.efi.
        /// The Contains checks are case-sensitive.
        /// </summary>
        private string GetBootFileName(string vendorClass, string userClass)
        {
            string bootFileName = @"Legacy\undionly.kpxe";

            if (!string.IsNullOrEmpty(userClass) && userClass.Contains("iPXE"))
            {
                bootFileName = @"http://" + ipAddress.ToString() + "/BootScript/Get?u=${uuid:hex}&a=${buildarch}";
            }
            else if (vendorClass.Contains("PXEClient:Arch:00007"))
            {
                bootFileName = @"EFI\x86_x64\snponly.efi"; 
                
            }
            else if (vendorClass.Contains("PXEClient:Arch:00006"))
            {
                bootFileName = @"EFI\i386\snponly.efi";
            }

            return bootFileName;
        }
    }

    /// <summary>
    /// Holds one datagram's work: the buffer belongs to a single work item, while the socket is
    /// shared with the receive loop and used to send the reply.
    /// </summary>
    internal class SocketEndPointState
    {
        public Socket Socket { get; set; }
        public byte[] Buffer { get; set; }
        public IPEndPoint IPEndPoint { get; set; }
    }

    /// <summary>
    /// Per-socket receive state shared by Start, Stop and the receive callbacks. IsClosed is
    /// written by Stop and read by OnReceive. IsReceiving is set when a receive starts and cleared
    /// when one completes.
    /// </summary>
    internal class SocketState
    {
        public Socket Socket { get; set; }
        public byte[] Buffer { get; set; }
        public bool IsClosed { get; set; }
        public bool IsReceiving { get; set; }
    }
}
