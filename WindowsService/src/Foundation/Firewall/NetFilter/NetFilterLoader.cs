using System;
using System.Runtime.InteropServices;
using Hydra.Sdk.Windows.Logger;

namespace WindowsService.Foundation.Firewall.NetFilter
{
    /// <summary>
    /// Loads the driver and hooks the managed callbacks.
    /// </summary>
    internal interface INetFilterLoader
    {
        bool IsLoaded { get; }

        /// <summary>
        /// The handlers are called from the driver's own filtering threads, so they must be
        /// thread-safe.
        /// </summary>
        void Load(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler);
        void Unload();
    }

    /// <summary>
    /// Starts the driver named in the parameters and hands it native callback tables that call the
    /// managed handlers.
    /// </summary>
    internal sealed class NetFilterLoader : INetFilterLoader
    {
        private readonly INetFilterSdkParameters parameters;

        /// <summary>
        /// Held here for as long as the driver may call them, so the delegates are not collected.
        /// </summary>
        private NF_EventHandlerInternal eventHandlerInternal;
        private NF_IPEventHandlerInternal ipEventHandlerInternal;

        public NetFilterLoader(INetFilterSdkParameters parameters)
        {
            this.parameters = parameters;
        }

        public bool IsLoaded { get; private set; }

        public void Load(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler)
        {
            // The managed handlers take some structures by value and the UDP data calls add the
            // options length, so those entries are adapted here.
            eventHandlerInternal = new NF_EventHandlerInternal
            {
                threadStart = eventHandler.threadStart,
                threadEnd = eventHandler.threadEnd,
                tcpConnectRequest = eventHandler.tcpConnectRequest,
                tcpConnected = (ulong id, ref NF_TCP_CONN_INFO pConnInfo) => eventHandler.tcpConnected(id, pConnInfo),
                tcpClosed = (ulong id, ref NF_TCP_CONN_INFO pConnInfo) => eventHandler.tcpClosed(id, pConnInfo),
                tcpReceive = eventHandler.tcpReceive,
                tcpSend = eventHandler.tcpSend,
                tcpCanReceive = eventHandler.tcpCanReceive,
                tcpCanSend = eventHandler.tcpCanSend,
                udpCreated = (ulong id, ref NF_UDP_CONN_INFO pConnInfo) => eventHandler.udpCreated(id, pConnInfo),
                udpConnectRequest = eventHandler.udpConnectRequest,
                udpClosed = (ulong id, ref NF_UDP_CONN_INFO pConnInfo) => eventHandler.udpClosed(id, pConnInfo),
                udpReceive = (id, remoteAddress, buf, len, options) =>
                    eventHandler.udpReceive(id, remoteAddress, buf, len, options, OptionsLength(options)),
                udpSend = (id, remoteAddress, buf, len, options) =>
                    eventHandler.udpSend(id, remoteAddress, buf, len, options, OptionsLength(options)),
                udpCanReceive = eventHandler.udpCanReceive,
                udpCanSend = eventHandler.udpCanSend
            };
            ipEventHandlerInternal = new NF_IPEventHandlerInternal
            {
                ipReceive = ipEventHandler.ipReceive,
                ipSend = ipEventHandler.ipSend
            };

            NFAPI.nf_setOptions(parameters.HandlerThreads, (uint)NF_FLAGS.NFF_NONE);
            NfInterop.NFCall(() => NFAPI.nf_init(parameters.DriverName, ref eventHandlerInternal));
            NFAPI.nf_setIPEventHandler(ref ipEventHandlerInternal);

            IsLoaded = true;
            HydraLogger.Trace($"NetFilter driver {parameters.DriverName} loaded");
        }

        public void Unload()
        {
            NFAPI.nf_free();

            IsLoaded = false;
            HydraLogger.Trace("NetFilter driver unloaded");
        }

        private static int OptionsLength(IntPtr options)
        {
            return Marshal.PtrToStructure<NF_UDP_OPTIONS>(options).optionsLength;
        }
    }

    #region NetFilter SDK Types and Constants
    /// <summary>
    /// Native return codes; failures are negative.
    /// </summary>
    internal enum NF_STATUS
    {
        NF_STATUS_SUCCESS               = 0,
        NF_STATUS_FAIL                  = -1,
        NF_STATUS_INVALID_ENDPOINT_ID   = -2,
        NF_STATUS_NOT_INITIALIZED       = -3,
        NF_STATUS_IO_ERROR              = -4
    }

    /// <summary>
    /// Positive mirror of the native codes, so Fail is 1 where the native value is -1.
    /// </summary>
    internal enum NetFilterSdkStatus
    {
        Success             = 0,       // Successful operation
        Fail                = 1,          // Unsuccessful operation
        InvalidEndpointID   = 2,
        NotInitialized      = 3, //! Operation failed because internal structures are not initialized
        IOError             = 4      //! Operation failed because IO with driver has failed
    }

    // NetFilter constants
    internal enum NF_CONSTS
    {
        /// <summary>
        /// 28 bytes holds a full IPv6 socket address; use it for endpoint fields, not plain
        /// addresses.
        /// </summary>
        NF_MAX_ADDRESS_LENGTH = 28,    //! The maximum length of an address type in bytes in any of supported protocols (IPv6 is 28)
        NF_MAX_IP_ADDRESS_LENGTH = 16    //! The maximum length of IPv4/IPv6 address in bytes
    }

    // Traffic direction type
    internal enum NF_DIRECTION
    {
        /// <summary>
        /// Direction values are bits, so Both is In plus Out (1 | 2 = 3).
        /// </summary>
        NF_D_IN = 1,              //! Inbound traffic direction. Internal type.
        NF_D_OUT = 2,              //! Outbound traffic direction. Internal type.
        NF_D_BOTH = 3               //! Both direction. Internal type.
    }

    // Driver flags
    internal enum NF_FLAGS
    {
        /// <summary>
        /// Values are bits and can be combined when the driver starts.
        /// </summary>
        NFF_NONE = 0,    //! The driver will be started in a regular manner.                                                         
        NFF_DONT_DISABLE_TEREDO = 1,    //! The driver will not change Teredo adapter state upon initialization.                                    
        NFF_DONT_DISABLE_TCP_OFFLOADING = 2,    //! Driver will not try to downgrade NDIS version (disable LSO/RSS).                                        
        NFF_DISABLE_AUTO_REGISTER = 4,    //! Deprecated in v5.0.0.                                                                   
        NFF_DISABLE_AUTO_START = 8,    //! Driver will not register itself with OS for automatic start.                                            
    }

    // Filtering flags
    internal enum NF_FILTERING_FLAG : int
    {
        /// <summary>
        /// Allow is zero, so testing with a bit mask can never detect it.
        /// </summary>
        NF_ALLOW = 0,      //! Permits network activity. Cannot be combined with any other flag.
        NF_BLOCK = 1,      //! Blocks network activity. Cannot be combined with any other flag.
                           // NF_FILTER        : all network activity is filtered, used for any rules. Can be combined with any other flags
        NF_FILTER = 2,
        NF_SUSPENDED = 4,      //! For FTP control connection: do not InspectOnStart for this connection (pass it at first). Can be combined with any other flag.
        NF_OFFLINE = 8,      //! Mark connection as Offline (all next traffic will pass without filtering). Can be combined with any other flag.
        NF_INDICATE_CONNECT_REQUESTS = 16,     //! Listener will be notified on any tcpConnectRequest/udpConnectRequest event for this filter. Can be combined with any other flag. Has no effect if rule is not applied for a Listening socket.
        NF_DISABLE_REDIRECT_PROTECTION = 32,     //! Disable IP redirect protection. Can be combined with any other flag.
        NF_PEND_CONNECT_REQUEST = 64,     //! Connections may be pended. Can be combined with any other flag.
        NF_FILTER_AS_IP_PACKETS = 128,    //! Use IP capturing instead of TDI. Note that applied flag can be different if there is no such support at current platform (ex: Win 9x) Can be combined with any other flag.
        NF_READONLY = 256,    //! Request read-only inspection. Can be combined with any other flag.
        NF_CONTROL_FLOW = 512,    //! Enable flow control to this connection as a part of filtering rule, totally transparent to the application.
        NF_REDIRECT = 1024,  //! Redirect and map connection to specified host/port.
    }

    // IP Filtering flags
    internal enum NF_IP_FLAG
    {
        NFIF_NONE = 0,     //! Indicates that no options were provided for this packet. Internal flag.
        NFIF_READONLY = 1 << 0, //! Request read-only inspection. If set, no modifications will be accepted after filtering. 
    }

    // Driver type
    internal enum NF_DRIVER_TYPE
    {
        DT_UNKNOWN = 0,    //! The actual type of the driver is unknown. This typically happens when no driver is loaded.
        DT_TDI = 1,    //! The driver operates in the TDI mode. This is a legacy mode that harnesses TDI API to filter network traffic.
        DT_WFP = 2,    //! The driver operates in the WFP mode. This is a modern network filtering mode that uses Kernel Mode Network Filtering API.
    }


    // INTERNAL STRUCTURES //

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_PORT_RANGE
    {
        /// <summary>
        /// Both ends of the range, each 16 bits like a port.
        /// </summary>
        public ushort valueLow;
        public ushort valueHigh;
    }

    /// <summary>
    /// Pack = 1 makes the layout match the native packed structure; changing order or types breaks
    /// the driver.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_RULE
    {
        /// <summary>
        /// Values follow IP protocol numbers, for example TCP 6 and UDP 17.
        /// </summary>
        internal int protocol;    //! The network protocol: TCP(6), UDP(17), ICMP(1), 0 - any.
        internal UInt32 processId;//! Process id (PID) of the process. 0 for any process.
        internal byte direction;          //! The direction of traffic this rule should be applied to.
        internal UInt16 localPort;         //! Local port number (i.e. the port on the current computer). 0 for any port.
        internal UInt16 remotePort;        //! Remote port number (i.e the port on the other party’s end). 0 for any port.
        /// <summary>
        /// Decides whether the first 4 or all 16 bytes of the address arrays are read.
        /// </summary>
        internal UInt16 ip_family;         //! TCP/IP protocol family - IPv4 or IPv6. Allowed values: AF_INET, AF_INET6.
        /// <summary>
        /// Each array must be exactly 16 bytes or marshalling fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddress; //! Local IP address. Applicable fields: ipFamily, localAddress.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)] internal byte[] localIpAddressMask;//! Local IP address mask. Applicable fields: ipFamily, localAddress.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)] internal byte[] remoteIpAddress;//! Remote IP address.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)] internal byte[] remoteIpAddressMask;//! Remote IP address mask.
        /// <summary>
        /// Holds the filtering flag bits widened to 32 bits.
        /// </summary>
        internal UInt32 filteringFlag;     //! When a rule is matched, this action is returned to the application. Use one of NF_FILTERING_FLAG for each flag.
    }

    /// <summary>
    /// Unicode char set makes the 260-character process name marshal as UTF-16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct NF_RULE_EX
    {
        internal int protocol;    //! The network protocol: TCP(6), UDP(17), ICMP(1), 0 - any.
        internal UInt32 processId;//! Process id (PID) of the process. 0 for any process.
        internal Byte direction;          //! The direction of traffic this rule should be applied to.
        internal UInt16 localPort;         //! Local port number (i.e. the port on the current computer). 0 for any port.
        internal UInt16 remotePort;        //! Remote port number (i.e the port on the other party’s end). 0 for any port.
        internal UInt16 ip_family;        //! TCP/IP protocol family - IPv4 or IPv6. Allowed values: AF_INET, AF_INET6. 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddress; //! Local IP address. Applicable fields: ipFamily, localAddress.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)] internal byte[] localIpAddressMask;//! Local IP address mask. Applicable fields: ipFamily, localAddress.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)] internal byte[] remoteIpAddress;//! Remote IP address.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)] internal byte[] remoteIpAddressMask;//! Remote IP address mask.
        internal UInt32 filteringFlag;     //! When a rule is matched, this action is returned to the application. Use one of NF_FILTERING_FLAG for each flag.

        /// <summary>
        /// 260 matches the usual Windows path limit; longer names are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string processName; //! Process name string (including path), works only for processes. Incompatible with processId.

        /// <summary>
        /// Port ranges extend the single-port fields above.
        /// </summary>
        public NF_PORT_RANGE localPortRange;
        public NF_PORT_RANGE remotePortRange;

        /// <summary>
        /// Sized for a full socket address of 28 bytes, not a bare IP address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)] public byte[] redirectTo;
        public uint localProxyProcessId;
    }


    /// <summary>
    /// Native binding rule; the field order and widths must match the driver exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    internal struct NF_BINDING_RULE
    {
        internal int protocol;

        internal UInt32 processId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string processName;

        internal UInt16 localPort;

        internal UInt16 ip_family;

        /// <summary>
        /// Fixed 16 bytes holds an IPv6 address; IPv4 uses the leading bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] localIpAddressMask;

        /// <summary>
        /// Address the matched socket is rebound to.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_IP_ADDRESS_LENGTH)]
        internal byte[] newLocalIpAddress;

        internal UInt16 newLocalPort;

        /// <summary>
        /// Unlike the filtering rules, the flag here is 64 bits wide.
        /// </summary>
        internal UInt64 filteringFlag;
    }

    // This structure contains information about TCP connection.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_TCP_CONN_INFO
    {
        /// <summary>
        /// May be changed in a connect request callback to set the action for this connection.
        /// </summary>
        internal UInt32 filteringFlag; //! Flags returned by the rule engine. Use one of NF_FILTERING_FLAGS.
        internal UInt32 processId;     //! PID of the process which owns this socket.
        internal Byte direction; //! The direction of the connection from client's perspective, i.e. NF_D_IN for incoming connections, NF_D_OUT for outgoing.
        internal UInt16 ip_family; //! IP address family of local and remote addresses - IPv4 or IPv6. Allowed values: AF_INET, AF_INET6.
        /// <summary>
        /// Socket addresses including port, 28 bytes each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)] internal byte[] localAddress; //! Local address.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)] internal byte[] remoteAddress;//! Remote address
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_UDP_CONN_REQUEST
    {
        /// <summary>
        /// Changed in the connect request callback to decide the action.
        /// </summary>
        internal UInt32 filteringFlag; //! Value, returned by the rule engine. Use one of NF_FILTERING_FLAGS.
        internal UInt32 processId; //! PID of the process which owns this socket.
        internal UInt16 ip_family; //! IP address family of local and remote addresses - IPv4 or IPv6. Allowed values: AF_INET, AF_INET6.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)] internal byte[] localAddress;  //! Local address.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)] internal byte[] remoteAddress; //! Remote address. Valid for UDP Connect mode only.
    }

    // This structure contains information about UDP connection.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_UDP_CONN_INFO
    {
        // UDP connection information
        internal UInt32 processId; //! PID of the process which owns this socket.
        /// <summary>
        /// Only the local address is kept, since one UDP socket may talk to many peers.
        /// </summary>
        internal UInt16 ip_family;//! IP address family of local and remote addresses - IPv4 or IPv6. Allowed values: AF_INET, AF_INET6.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)NF_CONSTS.NF_MAX_ADDRESS_LENGTH)]
        internal byte[] localAddress;//! Local address.

        // It is no remote address since you can send data from one endpoint to many different endpoints.
    }

    // This structure contains collected UDP options.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_UDP_OPTIONS
    {
        /// <summary>
        /// Native options come as a variable-length tail, of which only the first byte is declared
        /// here.
        /// </summary>
        internal UInt32 flags; //! Internal UDP flags.
        internal int optionsLength; //! Length of the options field.
        /// <summary>
        /// The declared length is 1; read optionsLength bytes through a pointer instead of this
        /// array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] internal byte[] options; //! Options, can be converted to WSACMSGHDR
    }

    //Data structure holding IP packet options.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_IP_PACKET_OPTIONS
    {
        /// <summary>
        /// Packed layout; the field order must match the driver.
        /// </summary>
        internal UInt16 ip_family;
        internal UInt32 ipHeaderSize; //! Reserved.
        internal UInt32 compartmentId; //! Compartment identifier. Supported only for WFP driver. For TDI and other drivers this value will be 0.
        internal UInt32 interfaceIndex; //! Interface index. Supported only for WFP driver. For TDI and other drivers this value will be 0.. 
        internal UInt32 subInterfaceIndex; //! SubInteface index. Supported only for WFP driver. For TDI and other drivers this value will be 0.
        internal UInt32 flags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_DATA
    {
        /// <summary>
        /// Limits are 64 bits wide; a value of zero leaves a direction unlimited only if the driver
        /// treats it so, so set both fields.
        /// </summary>
        internal UInt64 inLimit;  //! Inbound speed limit
        internal UInt64 outLimit; //! Outbound speed limit
    }


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_MODIFY_DATA
    {
        /// <summary>
        /// A handle obtained from the driver earlier, not a new one.
        /// </summary>
        internal UInt32 fcHandle;  //! Flow control handle from NF_FLOWCTL_STAT
        internal NF_FLOWCTL_DATA data;     //! Flow control data to set
    }


    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_SET_DATA
    {
        /// <summary>
        /// Endpoint id as reported to the TCP or UDP callbacks.
        /// </summary>
        internal UInt64 endpointId; //! ID of endpoint (connection) where flow control should be applied
        internal UInt32 fcHandle;  //! Flow control data to set
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_FLOWCTL_STAT
    {
        internal UInt64 inBytes;  //! Incoming bytes count to be sent
        internal UInt64 outBytes; //! Outcoming bytes count to be sent
    }


    /// <summary>
    /// Native callbacks use Cdecl; a mismatch corrupts the stack.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_threadStart();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_threadEnd();

    /// <summary>
    /// The connection info is passed by reference so flags can be changed in place.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_tcpConnectRequest(UInt64 id, ref NF_TCP_CONN_INFO pConnInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_tcpConnected(UInt64 id, ref NF_TCP_CONN_INFO pConnInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_tcpClosed(UInt64 id, ref NF_TCP_CONN_INFO pConnInfo);

    /// <summary>
    /// The buffer belongs to the driver and is valid only during the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_tcpReceive(UInt64 id, IntPtr buf, int len);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_tcpSend(UInt64 id, IntPtr buf, int len);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_tcpCanReceive(UInt64 id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_tcpCanSend(UInt64 id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_udpCreated(UInt64 id, ref NF_UDP_CONN_INFO pConnInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_udpConnectRequest(UInt64 id, ref NF_UDP_CONN_REQUEST pConnReq);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_udpClosed(UInt64 id, ref NF_UDP_CONN_INFO pConnInfo);

    /// <summary>
    /// The address, buffer and option pointers are native memory valid only during the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_udpReceive(UInt64 id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_udpSend(UInt64 id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_udpCanReceive(UInt64 id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_udpCanSend(UInt64 id);

    /// <summary>
    /// Packet buffers are valid only during the callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_ipReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void cbd_ipSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);

    // This structure contains pointers to functions that have to be implemented by application in order to receive events from NetFilter SDK
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_EventHandlerInternal
    {
        /** Called when a new filtering thread is started. Filtering thread is a background thread that operates
         * with kernel-mode driver to filter network traffic. By default driver uses one background thread per CPU core.
         */
        internal cbd_threadStart threadStart;     //! Called when a new background filtering thread is starting.
        /// <summary>
        /// These delegates must stay referenced while the driver runs; a collected delegate leaves
        /// a dangling native pointer.
        /// </summary>
        internal cbd_threadEnd threadEnd;       //! Called when a background filtering thread is exiting.

        // set of functions to process TCP traffic //

        /** Called when a new TCP connection (inbound or outbound) is requested.
         *  This function is called before automatic filter engine triggerring; thus if you call any filtering function (such as nf_tcpPostConnectRequest)
         *  inside this function, filter engine will not be called automatically.
         */
        internal cbd_tcpConnectRequest tcpConnectRequest;    //! Called when an inbound/outbound TCP connection is requested.
        /** Called when a new TCP connection (inbound or outbound) was successfully established.
         *  This is the last chance to change any settings etc, for example using nf_setTag this is the last time NF ID is available for modification.
         */
        internal cbd_tcpConnected tcpConnected;        //! Called when an inbound/outbound TCP connection is successfully established.
        /// <summary>
        /// The table is read in field order, so new fields must not be inserted.
        /// </summary>
        internal cbd_tcpClosed tcpClosed;           //! Called when a TCP connection is closed (FIN/FIN-ACK exchange).

        /** Called when incoming data is received for a TCP connection.
         *  Called before automatic filter engine triggerring; thus if you call any filtering function (such as nf_tcpPostConnectRequest)
         *  inside this function, filter engine will not be called automatically.
         */
        internal cbd_tcpReceive tcpReceive;        //! Called when inbound data is received for a TCP connection.
        /** Called when outbound data is being sent for a TCP connection.
         *  Called before automatic filter engine triggerring; thus if you call any filtering function (such as nf_tcpPostConnectRequest)
         *  inside this function, filter engine will not be called automatically.
         */
        internal cbd_tcpSend tcpSend;           //! Called when outbound data is being sent for a TCP connection.

        /** Called when the number of bytes available for read has increased.
         *  Called before automatic filter engine triggerring; thus if you call any filtering function (such as nf_tcpPostConnectRequest)
         *  inside this function, filter engine will not be called automatically.
         */
        internal cbd_tcpCanReceive tcpCanReceive;     //! Called when the number of bytes available for read has increased.
        /// <summary>
        /// The UDP entries follow the TCP ones in the order the driver expects.
        /// </summary>
        internal cbd_tcpCanSend tcpCanSend;        //! Called when more bytes are available to send.

        // set of functions to process UDP traffic //
        internal cbd_udpCreated udpCreated;
        internal cbd_udpConnectRequest udpConnectRequest;
        internal cbd_udpClosed udpClosed;
        internal cbd_udpReceive udpReceive;
        internal cbd_udpSend udpSend;
        internal cbd_udpCanReceive udpCanReceive;
        internal cbd_udpCanSend udpCanSend;
    }

    /// <summary>
    /// Delegate table for IP-level packet callbacks; keep the delegates referenced while loaded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NF_IPEventHandlerInternal
    {
        internal cbd_ipReceive ipReceive;
        internal cbd_ipSend ipSend;
    }


    /** A callback you may define to be notified about new TCP connection requests, TCP connections, TCP connections closing,
     *  inbound/outbound TCP data availability, UDP traffic availability, network endpoints etc.
     */
    internal interface NF_EventHandler
    {
        /** Called when a new filtering thread is started. Filtering thread is a background thread that operates
         * with kernel-mode driver to filter network traffic. By default driver uses one background thread per CPU core.
         */
        void threadStart();
        /// <summary>
        /// Managed handler side; unlike the native delegates, some methods take the structures by
        /// value.
        /// </summary>
        void threadEnd(); //! Called when a background filtering thread is exiting. Please note that it might happen in a separate thread, asynchronously with your client application.

        // set of functions to process TCP traffic //
        void tcpConnectRequest(UInt64 id, ref NF_TCP_CONN_INFO pConnInfo); //! Called when an inbound/outbound TCP connection is requested.
        /// <summary>
        /// By value: changes made here do not return to the driver.
        /// </summary>
        void tcpConnected(UInt64 id, NF_TCP_CONN_INFO pConnInfo);     //! Called when an inbound/outbound TCP connection is successfully established.
        void tcpClosed(UInt64 id, NF_TCP_CONN_INFO pConnInfo);        //! Called when a TCP connection is closed (FIN/FIN-ACK exchange).
        void tcpReceive(UInt64 id, IntPtr buf, int len);    //! Called when inbound data is received for a TCP connection.
        void tcpSend(UInt64 id, IntPtr buf, int len);       //! Called when outbound data is being sent for a TCP connection.
        void tcpCanReceive(UInt64 id); //! Called when the number of bytes available for read has increased.
        void tcpCanSend(UInt64 id); //! Called when more bytes are available to send.

        // set of functions to process UDP traffic //
        void udpCreated(UInt64 id, NF_UDP_CONN_INFO pConnInfo); //! Called when UDP endpoint is created
        /// <summary>
        /// By reference so the handler can set the filtering flag.
        /// </summary>
        void udpConnectRequest(UInt64 id, ref NF_UDP_CONN_REQUEST pConnReq); //! Called on UDP CONNECT request. This function is not called if the UDP socket is in a listen or recv state without requesting a connect operation by calling Connect.
        void udpClosed(UInt64 id, NF_UDP_CONN_INFO pConnInfo); //! Called when UDP endpoint is closed
        /// <summary>
        /// Unlike the native delegate, this also passes the options length.
        /// </summary>
        void udpReceive(UInt64 id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen);//! Called when data is received from somewhere
        void udpSend(UInt64 id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen); //! Called when data is going to be sent somewhere
        void udpCanReceive(UInt64 id); //! Called when the number of bytes available for read has increased.
        void udpCanSend(UInt64 id); //! Called when more bytes are available to send.
    }

    /// <summary>
    /// Managed handler for IP-level packets.
    /// </summary>
    internal interface NF_IPEventHandler
    {
        void ipReceive(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);  //! Called when an IP packet is received.
        void ipSend(IntPtr buf, int len, ref NF_IP_PACKET_OPTIONS ipOptions);     //! Called when an IP packet is going to be sent.
    }

    #endregion
}
