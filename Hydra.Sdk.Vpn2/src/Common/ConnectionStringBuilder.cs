/*
 * Builds a Base64 connection string by writing protobuf-encoded fields straight into an in-memory
 * stream. The constructor writes the device hash, server IPv4 address and port, client version,
 * platform, protocol and OS info. RequestedCountry and ConnectionAttemptId append optional fields
 * and return the builder for chaining. ToString flushes and encodes everything written so far, and
 * Dispose releases both streams.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Foundation.Common;

namespace Hydra.Sdk.Vpn2.Common
{
    public sealed class ConnectionStringBuilder : IDisposable
    {
        /// <summary>
        /// Each number is a protobuf tag, (field &lt;&lt; 3) | wire type: 10 is field 1
        /// length-delimited, 16 to 48 are fields 2 to 6 as varints, 58 is field 7, 90 is field 11,
        /// and 114 is field 14 as a packed length-delimited block.
        /// </summary>
        private static readonly FieldCodec<string> DeviceHashCodec = FieldCodec.ForString(10);
        private static readonly FieldCodec<uint> ServerIPCodec = FieldCodec.ForUInt32(16);
        private static readonly FieldCodec<uint> ServerPortCodec = FieldCodec.ForUInt32(24);
        private static readonly FieldCodec<int> PlatformCodec = FieldCodec.ForInt32(32);
        private static readonly FieldCodec<int> ProtocolCodec = FieldCodec.ForInt32(40);
        private static readonly FieldCodec<uint> ClientVersionCodec = FieldCodec.ForUInt32(48);
        private static readonly FieldCodec<string> RequestedCountryCodec = FieldCodec.ForString(58);
        private static readonly FieldCodec<string> PlatformInfoCodec = FieldCodec.ForString(90);
        private static readonly FieldCodec<ulong> ConnectionAttemptIdCodec = FieldCodec.ForFixed64(114);

        private readonly MemoryStream _memoryStream;
        private readonly CodedOutputStream _codedOutputStream;

        private enum AppName
        {
            [OriginalName("HSS")] Hss,
            [OriginalName("JALVOLIO")] Jalvolio,
            [OriginalName("HEXA")] Hexa,
            [OriginalName("VELBELOR")] Velbelor,
        }

        private enum Network
        {
            [OriginalName("WIFI")] Wifi,
            [OriginalName("LAN")] Lan,
            [OriginalName("CELLULAR")] Cellular,
        }

        private enum Platform
        {
            [OriginalName("ANDROID")] Android,
            [OriginalName("IPHONE")] Iphone,
            [OriginalName("WINDOWS")] Windows,
            [OriginalName("MAC")] Mac,
        }

        private enum Protocol
        {
            [OriginalName("OVPN_UDP")] OvpnUdp,
            [OriginalName("OVPN_TCP")] OvpnTcp,
            [OriginalName("PROXY")] Proxy,
            [OriginalName("IPSEC")] Ipsec,
            [OriginalName("HYDRA")] Hydra,
        }

        public ConnectionStringBuilder(string deviceHash, IPEndPoint serverEndPoint, Version version)
        {
            Guard.ThrowIfNullArgument(deviceHash, nameof(deviceHash));
            Guard.ThrowIfNullArgument(serverEndPoint, nameof(serverEndPoint));
            Guard.ThrowIfNullArgument(version, nameof(version));

            if (serverEndPoint.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(serverEndPoint),
                    $"Address Family {serverEndPoint.AddressFamily} is not supported");
            }

            _memoryStream = new MemoryStream();
            // leaveOpen is true, so disposing the coded stream leaves the memory stream open, and
            // Dispose closes each one itself.
            _codedOutputStream = new CodedOutputStream(_memoryStream, true);

            DeviceHashCodec.WriteTagAndValue(_codedOutputStream, deviceHash);

            ServerIPCodec.WriteTagAndValue(
                _codedOutputStream, BitConverter.ToUInt32(serverEndPoint.Address.GetAddressBytes().Reverse().ToArray(), 0));

            ServerPortCodec.WriteTagAndValue(_codedOutputStream, (uint)serverEndPoint.Port);

            // Version 3.1.25 gives 30125; an unset Build is -1 and is clamped to 0, so 2.5 gives
            // 20500.
            var clientVersion = (uint)(
                Math.Max(version.Major, 0) * 10000 +
                Math.Max(version.Minor, 0) * 100 +
                Math.Max(version.Build, 0));
            ClientVersionCodec.WriteTagAndValue(_codedOutputStream, clientVersion);

            // Enum values follow declaration order, so Windows writes 2 and Hydra writes 4.
            PlatformCodec.WriteTagAndValue(_codedOutputStream, (int)Platform.Windows);

            ProtocolCodec.WriteTagAndValue(_codedOutputStream, (int)Protocol.Hydra);

            PlatformInfoCodec.WriteTagAndValue(_codedOutputStream, Environment.OSVersion.VersionString.Left(15));
        }

        public ConnectionStringBuilder RequestedCountry(string country)
        {
            Guard.ThrowIfNullArgument(country, nameof(country));
            // Only the length is checked; any two characters are accepted and written as given.
            if (country.Length != 2)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(country),
                    "Contry code must conform to ISO 3166-1 alpha-2 format");
            }

            // Fields are appended in call order, so calling this twice writes the field twice.
            RequestedCountryCodec.WriteTagAndValue(_codedOutputStream, country);

            return this;
        }

        public ConnectionStringBuilder ConnectionAttemptId(Guid id)
        {
            var ids = new RepeatedField<ulong>();
            
            byte[] data = id.ToByteArray();

            // The 16 GUID bytes are split into two halves, each read in the machine's byte order,
            // and written as one packed pair of fixed64 values under field 14.
            ids.Add(BitConverter.ToUInt64(data.Take(8).ToArray(), 0));
            ids.Add(BitConverter.ToUInt64(data.Skip(8).Take(8).ToArray(), 0));
            
            ids.WriteTo(_codedOutputStream, ConnectionAttemptIdCodec);
            
            return this;
        }

        public void Dispose()
        {
            _codedOutputStream?.Dispose();

            _memoryStream?.Dispose();
        }

        public override string ToString()
        {
            // The coded stream buffers its writes, so without this flush the memory stream could
            // lack the latest fields.
            _codedOutputStream.Flush();
            return Convert.ToBase64String(_memoryStream.ToArray());
        }
    }
}
