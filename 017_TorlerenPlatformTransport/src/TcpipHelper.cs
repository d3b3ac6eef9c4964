/*
 * Supplies the shared TCP settings for the transport classes and turns a host name or address
 * string into endpoints. Static fields capture OS IP support and configured values once, and the
 * static constructor then does two things. It packs the keep-alive buffer and replaces the
 * configured send size with the payload size of the first usable network interface. GetAddresses
 * resolves and filters addresses using the configured AddressType and AddressScope, and
 * CreateEndPoint takes its first result. The socket helpers create TCP stream sockets, apply the
 * packed keep-alive buffer and close sockets while clearing the caller's reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Torleren.Platform.Logging;

namespace Torleren.Platform.Transport
{
    public class TcpipHelper
    {
        /// <summary>
        /// Assumed IP and TCP header sizes, each without options; both are subtracted from an
        /// interface MTU to get the payload per segment.
        /// </summary>
        const int ipHeaderSize = 20;
        const int tcpHeaderSize = 20;

        private static readonly bool _ipv6Supported = Socket.OSSupportsIPv6;
        private static readonly bool _ipv4Supported = Socket.OSSupportsIPv4;
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// these values are set before the buffer is packed.
        /// </summary>
        private static readonly uint _keepAliveTime = TcpipTransportSettings.Default.KeepAliveTime;
        private static readonly uint _keepAliveInterval = TcpipTransportSettings.Default.KeepAliveInterval;
        /// <summary>
        /// Three native-endian uints in the order enabled flag, time, interval, matching the
        /// tcp_keepalive layout that IOControlCode.KeepAliveValues expects.
        /// </summary>
        private static readonly byte[] _keepAliveBuffer = new byte[sizeof(uint) * 3];
        /// <summary>
        /// Starts as the configured send buffer size and stays at that value only when no interface
        /// reports a usable MTU.
        /// </summary>
        private static readonly int _mtu = TcpipTransportSettings.Default.SendBuffer;
        private static readonly int _receiveBufferSize = TcpipTransportSettings.Default.ReceiveBuffer;
        private static readonly AddressType _addressType = (AddressType)TcpipTransportSettings.Default.AddressType;
        private static readonly AddressScope _addressScope = (AddressScope)TcpipTransportSettings.Default.AddressScope;

        static TcpipHelper()
        {
            // Packing order matters: the socket option reads the enabled flag first, then the idle
            // time, then the probe interval.
            uint enabled = (uint)(1);
            int index = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(enabled), 0, _keepAliveBuffer, index, sizeof(uint));
            index += sizeof(uint);
            Buffer.BlockCopy(BitConverter.GetBytes(_keepAliveTime), 0, _keepAliveBuffer, index, sizeof(uint));
            index += sizeof(uint);
            Buffer.BlockCopy(BitConverter.GetBytes(_keepAliveInterval), 0, _keepAliveBuffer, index, sizeof(uint));

            // Scans the interfaces in the order the OS returns them and keeps the first MTU larger
            // than 40.
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            bool mtuFound = false;

            for (int i = 0; i < interfaces.Length; i++)
            {
                NetworkInterface currentInterface = interfaces[i];

                if (currentInterface != null)
                {
                    IPInterfaceProperties ipProps = currentInterface.GetIPProperties();

                    // IPv6 properties are tried before IPv4 on each interface, so an interface
                    // with both takes its IPv6 MTU.
                    if (TcpipHelper.IsIPv6Supported)
                    {
                        try
                        {
                            IPv6InterfaceProperties ipv6Props = ipProps.GetIPv6Properties();

                            if (ipv6Props != null)
                            {
                                int mtu = ipv6Props.Mtu;
                                // An MTU of 40 or less would give a zero or negative payload, so
                                // the interface is skipped. For example, an MTU of 1500 gives 1500
                                // - 20 - 20 = 1460.
                                if (mtu > (ipHeaderSize + tcpHeaderSize))
                                {
                                    _mtu = (int)(mtu - ipHeaderSize - tcpHeaderSize);
                                    mtuFound = true;
                                    // This break leaves the whole interface loop, not just this
                                    // block, so no later interface or address family is examined.
                                    break;
                                }
                            }
                        }
                        catch (Exception ex) when (ex is NetworkInformationException || ex is NotImplementedException)
                        {
                        }
                    }

                    if (TcpipHelper.IsIPv4Supported)
                    {
                        try
                        {
                            IPv4InterfaceProperties ipv4Props = ipProps.GetIPv4Properties();

                            if (ipv4Props != null)
                            {
                                int mtu = ipv4Props.Mtu;
                                if (mtu > (ipHeaderSize + tcpHeaderSize))
                                {
                                    _mtu = (int)(mtu - ipHeaderSize - tcpHeaderSize);
                                    mtuFound = true;
                                    break;
                                }
                            }
                        }
                        catch (NetworkInformationException)
                        {
                        }
                    }
                }
            }

            // Falling back only logs a warning; _mtu still holds the configured send buffer size.
            if (!mtuFound)
            {
                Logger.Write(String.Format("Could not determine MTU from interfaces, using default of {0}", _mtu), Category.Unknown, System.Diagnostics.TraceEventType.Warning, "Transport");
            }
                
        }

        /// <summary>
        /// Returns true if IPv6 is supported
        /// </summary>
        public static bool IsIPv6Supported
        {
            get
            {
                return _ipv6Supported;
            }
        }

        /// <summary>
        /// Returns true if IPv4 is supported
        /// </summary>
        public static bool IsIPv4Supported
        {
            get
            {
                return _ipv4Supported;
            }
        }

        /// <summary>
        /// Payload bytes per TCP segment, derived from an interface MTU or, failing that, taken
        /// from the configured send buffer size.
        /// </summary>
        public static int MTU
        {
            get
            {
                return _mtu;
            }
        }

        public static int ReceiveBufferSize
        {
            get
            {
                return _receiveBufferSize;
            }
        }
        /// <summary>
        /// Gets the keep-alive settings buffer (enabled flag, time and interval).
        /// </summary>
        public static byte[] KeepAlive
        {
            get
            {
                return _keepAliveBuffer;
            }
        }

        public static AddressType AddressType
        {
            get
            {
                return _addressType;
            }
        }

        public static AddressScope AddressScope
        {
            get
            {
                return _addressScope;
            }
        }

        public static IPAddress[] GetAddresses(string hostNameOrAddress)
        {
            IPAddress address;

            // A literal address is returned as it is, with no AddressType or scope filtering and
            // no DNS lookup.
            if (IPAddress.TryParse(hostNameOrAddress, out address))
            {
                return new IPAddress[] { address };
            }
            else
            {
                List<IPAddress> addressList = new List<IPAddress>();

                // DNS order is kept, so the first entry that passes the filter is the one
                // CreateEndPoint uses. The result can be empty when nothing passes.
                foreach (IPAddress hostAddress in Dns.GetHostAddresses(hostNameOrAddress))
                {
                    // The widest setting accepts every resolved address unfiltered, including
                    // address families other than IPv4 and IPv6.
                    if (AddressType == AddressType.IPv4_IPv6_Addresses && AddressScope == AddressScope.Global_LinkLocalScope)
                    {
                        addressList.Add(hostAddress);
                    }
                    else
                    {
                        // Add IPv4 addresses for IPv4 address type or IPv4 and IPv6 address type
                        if (AddressType == AddressType.IPv4Address_Only || AddressType == AddressType.IPv4_IPv6_Addresses)
                        {
                            if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
                            {
                                addressList.Add(hostAddress);
                                // Skips the IPv6 checks below, which could not match an IPv4
                                // address anyway.
                                continue;
                            }
                        }

                        // Add IPv6 addresses for IPv6 address type or IPv4 and IPv6 address type
                        if (AddressType == AddressType.IPv6Address_Only || AddressType == AddressType.IPv4_IPv6_Addresses)
                        {
                            if (hostAddress.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                // An IPv6 loopback address is added whenever IPv6 is allowed,
                                // whatever the scope setting.
                                if (IPAddress.IsLoopback(hostAddress))
                                {
                                    addressList.Add(hostAddress);
                                }
                                else
                                {
                                    if (AddressScope == AddressScope.LinkLocalScope_Only || AddressScope == AddressScope.Global_LinkLocalScope)
                                    {
                                        if (hostAddress.IsIPv6LinkLocal)
                                        {
                                            addressList.Add(hostAddress);
                                            // Prevents a link-local address from reaching the
                                            // global-scope check below.
                                            continue;
                                        }
                                    }

                                    if (AddressScope == AddressScope.GlobalScope_Only || AddressScope == AddressScope.Global_LinkLocalScope)
                                    {
                                        if (!hostAddress.IsIPv6LinkLocal)
                                        {
                                            addressList.Add(hostAddress);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return addressList.ToArray();
            }
        }

        public static IPEndPoint CreateEndPoint(string hostNameOrAddress, int port)
        {
            // Only the first filtered address is used; any others are ignored.
            System.Net.IPAddress ipAddress = GetAddresses(hostNameOrAddress).FirstOrDefault();

            if (ipAddress == null)
            {
                // 11001 is the Winsock host-not-found code, so an unresolvable or fully filtered
                // host fails the same way.
                throw new SocketException(11001);
            }
            else
            {
                return new IPEndPoint(ipAddress, port);
            }
        }

        public static Socket CreateSocket(AddressFamily addressFamily)
        {
            return new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Takes the socket by ref so the caller's field is nulled; a second call on the same field
        /// does nothing.
        /// </summary>
        public static void DestroySocket(ref Socket socket)
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }

        /// <summary>
        /// Applies the shared keep-alive buffer; the socket must not be null.
        /// </summary>
        public static void SetKeepAliveValues(ref Socket socket)
        {
            socket.IOControl
            (
                IOControlCode.KeepAliveValues,
                _keepAliveBuffer,
                null
            );
        }
    }
}
