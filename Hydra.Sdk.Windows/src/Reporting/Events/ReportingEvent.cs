/*
 * Pairs a BaseConnectionEvent payload with an event type and a timestamp, under the keys "event",
 * "ts" and "properties". Construction stores the arguments and then calls FillSystemProperties.
 * That call writes device, OS, app and network details directly into the passed payload object. As
 * a result, the caller's instance changes and any values it held in those fields are replaced.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Backend.UserApi.Misc;
using Hydra.Sdk.Windows.Misc;
using Hydra.Sdk.Windows.Reporting.SystemInfo;

namespace Hydra.Sdk.Windows.Reporting.Events
{
    [DataContract]
    public class ReportingEvent
    {
        [DataMember(Name = "event")]
        public string EventType { get; set; }

        [DataMember(Name = "ts")]
        public long Timestamp { get; set; }

        [DataMember(Name = "properties")]
        public BaseConnectionEvent Properties { get; set; }
        
        public ReportingEvent(BaseConnectionEvent properties, string eventType, long timestamp, string applicationName,
            string ssid, string protocolVersion, string backendAddress, string carrier)
        {
            EventType = eventType;
            Timestamp = timestamp;
            Properties = properties;
            // Must run after Properties is assigned, because every step writes through it; a null
            // properties argument throws NullReferenceException here.
            FillSystemProperties(ssid, applicationName, protocolVersion, backendAddress,
                carrier);
        }

        /// <summary>
        /// Fills system-related properties
        /// </summary>
        internal void FillSystemProperties(string ssid, string applicationName, string protocolVersion, string backendAddress, string carrier)
        {
            var sdkVersion = GetType().Assembly.GetName();
            Properties.DeviceLanguage = SystemInfoAggregator.DeviceLanguage;
            Properties.Manufacturer = SystemInfoAggregator.DeviceManufacturer;
            Properties.Os = SystemInfoAggregator.DeviceOs;
            Properties.OsVersion = SystemInfoAggregator.OsVersion;
            Properties.AfHash = SystemInfoAggregator.Hash;
            Properties.IsIpV6Only = "0";
            Properties.SdInTunnel = "0";
            Properties.AfPlatform = "windows";
            Properties.AppName = applicationName;
            Properties.HydraVersion = protocolVersion;
            // Process is disposable, hence the using. The null-conditional leaves AppVersion null
            // when MainModule is null.
            using (var process = Process.GetCurrentProcess())
            {
                Properties.AppVersion = process.MainModule?.FileVersionInfo.FileVersion;
            }
            Properties.Protocol = ProtocolType.HydraTcp.Type;
            Properties.NetworkHash = SystemInfoAggregator.GetNetworkHash(ssid);
            // Uses the installed OS UI culture, not the current UI culture used for
            // DeviceLanguage.
            Properties.Locale = System.Globalization.CultureInfo.InstalledUICulture.Name;
            Properties.SdkVersion = sdkVersion.Version.ToString();
            Properties.HydraBaseAddress = backendAddress;
            Properties.ConnectionType = NetworkAvailabilityTester.GetConnectionType();
            Properties.PartnerCarrier = carrier;
            // Protocol and ServerProtocol get the same HydraTcp value whatever the constructor
            // arguments are.
            Properties.ServerProtocol = ProtocolType.HydraTcp.Type;
        }
    }
}
