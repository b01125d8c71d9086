/*
 * Holds sign-in parameters: authentication method, device id, device name, device type, an OAuth
 * token and an optional carrier. Both constructors end in ThrowIfNotIntegral, because the short
 * one chains into the long one. The check therefore runs before CarrierId is assigned and never
 * covers it.
 */
using System;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    public sealed class LoginParams : BaseRequestParam
    {
        /// <summary>
        /// The token defaults to an empty string, which passes the null check below, so callers
        /// without a token can omit it.
        /// </summary>
        public LoginParams(
            AuthenticationMethod authenticationMethod,
            string deviceId,
            string deviceName,
            DeviceType deviceType,
            string oauthAccessToken = "")
        {
            AuthenticationMethod = authenticationMethod;
            DeviceId = deviceId;
            DeviceName = deviceName;
            DeviceType = deviceType;
            OAuthAccessToken = oauthAccessToken;
            ThrowIfNotIntegral();
        }

        /// <summary>
        /// Sign-in of this Windows machine, under its machine name, to the given carrier.
        /// </summary>
        public LoginParams(string carrierId, string deviceId, AuthenticationMethod authenticationMethod, string oauthAccessToken)
            : this(authenticationMethod, deviceId, Environment.MachineName, DeviceType.WindowsExe, oauthAccessToken)
        {
            CarrierId = carrierId;
        }

        /// <summary>
        /// Carrier to sign in to; when null, the configured carrier is used.
        /// </summary>
        public string CarrierId { get; }
        public string OAuthAccessToken { get;}
        public string DeviceId { get; }
        public string DeviceName { get; }
        public DeviceType DeviceType { get; }
        /// <summary>
        /// The only settable property; assigning it after construction does not rerun the integrity
        /// check.
        /// </summary>
        public AuthenticationMethod AuthenticationMethod { get; set; }

        public override void ThrowIfNotIntegral()
        {
            // The token goes through ThrowIfNull rather than ThrowIfNullOrEmpty, so an empty token
            // passes.
            OAuthAccessToken.ThrowIfNull(RequestParametersException.Create(nameof(OAuthAccessToken)));
            DeviceId.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(DeviceId)));
            // DeviceType.None counts as missing.
            DeviceType.ThrowIf(() => DeviceType == DeviceType.None, RequestParametersException.Create(nameof(DeviceType)));
            DeviceName.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(DeviceName)));
            // Uses a null-conditional call, so a null method fails the check just as a name that
            // is null, empty or whitespace does.
            if (string.IsNullOrWhiteSpace(AuthenticationMethod?.Method))
            {
                throw RequestParametersException.Create(nameof(AuthenticationMethod));
            }
        }

        /// <summary>
        /// Prints one line per field except CarrierId. The method entry shows
        /// AuthenticationMethod's ToString, which that class does not override.
        /// </summary>
        public override string ToString()
        {
            return
            $@"
                     AuthenticationMethod    = {AuthenticationMethod}
                     DeviceId                = {DeviceId}
                     DeviceName              = {DeviceName}
                     DeviceType              = {DeviceType}    
                     OAuthAccessToken        = {OAuthAccessToken}";
        }
    }
}
