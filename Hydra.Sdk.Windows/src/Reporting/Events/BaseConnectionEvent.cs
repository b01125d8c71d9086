/*
 * Holds the properties of one connection report as a data contract, with each property written
 * under the snake_case key in its DataMember name. The class only stores values and has no logic
 * of its own. Callers set its fields, and ReportingEvent.FillSystemProperties overwrites the
 * device, OS, app and network fields. Because EmitDefaultValue is left at its default, unset
 * members still serialize: strings as null and numbers as 0.
 */
using System.Runtime.Serialization;
using Hydra.Sdk.Windows.Reporting.Events.EndEvents;
using Hydra.Sdk.Windows.Reporting.Events.StartEvents;

namespace Hydra.Sdk.Windows.Reporting.Events
{
    /// <summary>
    /// The KnownType list lets a data contract serializer accept these four derived event types
    /// through a member declared as BaseConnectionEvent, such as ReportingEvent.Properties. Any
    /// other subclass is rejected as an unknown type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ConnectionStartEvent))]
    [KnownType(typeof(ConnectionEndEvent))]
    [KnownType(typeof(ConnectionStartDetailedEvent))]
    [KnownType(typeof(ConnectionEndDetailedEvent))]
    public class BaseConnectionEvent
    {
        /// <summary>
        /// Connection attempt date
        /// </summary>
        [DataMember(Name = "catime")]
        public string Catime { get; set; }

        /// <summary>
        /// Connection attempt id
        /// </summary>
        [DataMember(Name = "caid")]
        public string Caid { get; set; }

        /// <summary>
        /// Network country auth result
        /// </summary>
        [DataMember(Name = "reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Connection result code
        /// </summary>
        [DataMember(Name = "error_code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Connection errors description
        /// </summary>
        [DataMember(Name = "error")]
        public string Error { get; set; }

        /// <summary>
        /// Server country
        /// </summary>
        [DataMember(Name = "to_country")]
        public string ToCountry { get; set; }

        /// <summary>
        /// Network protocol
        /// </summary>
        [DataMember(Name = "protocol")]
        public string Protocol { get; set; }

        /// <summary>
        /// Server port
        /// </summary>
        [DataMember(Name = "server_port")]
        public int ServerPort { get; set; }

        /// <summary>
        /// Server IP
        /// </summary>
        [DataMember(Name = "server_ip")]
        public string ServerIp { get; set; }

        /// <summary>
        /// SSL session id
        /// </summary>
        [DataMember(Name = "session_id")]
        public string SessionId { get; set; }

        /// <summary>
        /// Entry point uohst
        /// </summary>
        [DataMember(Name = "sd_id")]
        public string SdId { get; set; }

        /// <summary>
        /// Filled from the protocolVersion argument of ReportingEvent.
        /// </summary>
        [DataMember(Name = "hydra_version")]
        public string HydraVersion { get; set; }

        /// <summary>
        /// Serializes as a JSON boolean, while SdInTunnel and IsIpV6Only are strings.
        /// </summary>
        [DataMember(Name = "unified_sd")]
        public bool UnifiedSd { get; set; }

        [DataMember(Name = "sd_config_source")]
        public string SdConfigSource { get; set; }

        /// <summary>
        /// Filled with the uppercase MD5 hex of the SSID, which is 32 characters; a null SSID is
        /// hashed as an empty string.
        /// </summary>
        [DataMember(Name = "network_hash")]
        public string NetworkHash { get; set; }

        [DataMember(Name = "parent_caid")]
        public string ParentCaid { get; set; }

        /// <summary>
        /// FillSystemProperties always sets this to the string "0".
        /// </summary>
        [DataMember(Name = "sd_in_tunnel")]
        public string SdInTunnel { get; set; }

        /// <summary>
        /// FillSystemProperties also sets this to "0".
        /// </summary>
        [DataMember(Name = "is_ipv6_only")]
        public string IsIpV6Only { get; set; }

        /// <summary>
        /// Filled with SystemInfoAggregator.Hash, which is "I" followed by an uppercase MD5 hex
        /// string.
        /// </summary>
        [DataMember(Name = "af_hash")]
        public string AfHash { get; set; }

        [DataMember(Name = "af_token")]
        public string AfToken { get; set; }

        [DataMember(Name = "time")]
        public long Time { get; set; }

        [DataMember(Name = "epoch")]
        public long Epoch { get; set; }

        [DataMember(Name = "seq_no")]
        public int SeqNo { get; set; }

        [DataMember(Name = "app_name")]
        public string AppName { get; set; }

        /// <summary>
        /// Comes from the current process's main module file version and can be null.
        /// </summary>
        [DataMember(Name = "app_version")]
        public string AppVersion { get; set; }

        [DataMember(Name = "app_release")]
        public string AppRelease { get; set; }

        /// <summary>
        /// Set to "windows" by FillSystemProperties.
        /// </summary>
        [DataMember(Name = "af_platform")]
        public string AfPlatform { get; set; }

        [DataMember(Name = "user_type")]
        public string UserType { get; set; }

        /// <summary>
        /// Two-letter ISO code of the current UI culture, read once when SystemInfoAggregator is
        /// first used.
        /// </summary>
        [DataMember(Name = "device_language")]
        public string DeviceLanguage { get; set; }

        [DataMember(Name = "app_language")]
        public string AppLanguage { get; set; }

        /// <summary>
        /// The serialized key is "device_manufacturer", not the property name. The value comes from
        /// WMI and becomes "Unknown" when the query fails.
        /// </summary>
        [DataMember(Name = "device_manufacturer")]
        public string Manufacturer { get; set; }

        [DataMember(Name = "model")]
        public string Model { get; set; }

        [DataMember(Name = "os")]
        public string Os { get; set; }

        /// <summary>
        /// Built as major.minor.build from Environment.OSVersion, for example 10.0.19045.
        /// </summary>
        [DataMember(Name = "os_version")]
        public string OsVersion { get; set; }

        /// <summary>
        /// Full culture name of the installed OS UI, such as en-US, unlike DeviceLanguage.
        /// </summary>
        [DataMember(Name = "locale")]
        public string Locale { get; set; }

        [DataMember(Name = "uid")]
        public int UID { get; set; }

        /// <summary>
        /// Assembly version of the runtime type of the ReportingEvent, with all four parts, as in
        /// 1.2.0.0.
        /// </summary>
        [DataMember(Name = "sdk_version")]
        public string SdkVersion { get; set; }

        /// <summary>
        /// Property name and key differ: the key is "hydra_base_url".
        /// </summary>
        [DataMember(Name = "hydra_base_url")]
        public string HydraBaseAddress { get; set; }

        [DataMember(Name = "memory_total")]
        public long MemoryTotal { get; set; }

        [DataMember(Name = "memory_remains")]
        public long MemoryRemains { get; set; }

        /// <summary>
        /// Filled from NetworkAvailabilityTester.GetConnectionType.
        /// </summary>
        [DataMember(Name = "connection_type")]
        public string ConnectionType { get; set; }

        [DataMember(Name = "time_zone")]
        public string TimeZone { get; set; }

        /// <summary>
        /// SDK build number
        /// </summary>
        [DataMember(Name = "sdk_version_code")]
        public string SdkVersionCode { get; set; }

        /// <summary>
        /// Carrier config package name
        /// </summary>
        [DataMember(Name = "partner_carrier")]
        public string PartnerCarrier { get; set; }

        [DataMember(Name = "app_build")]
        public int AppBuild { get; set; }

        /// <summary>
        /// Receives the same HydraTcp type as Protocol.
        /// </summary>
        [DataMember(Name = "server_protocol")]
        public string ServerProtocol { get; set; }
    }
}
