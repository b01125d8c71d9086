/*
 * Holds the parameters for a remote config request: access token, device id, device type and an
 * optional carrier. The short constructor fixes the device type to WindowsExe and chains to the
 * full one. The full one's integrity check runs before CarrierId is set, so the carrier is never
 * validated.
 */
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Common.Extension;

namespace Backend.UserApi.Parameters
{
    public sealed class RemoteConfigParams : BaseRequestParam
    {
        public RemoteConfigParams(
            string accessToken,
            DeviceType deviceType,
            string deviceId) {

            AccessToken = accessToken;
            DeviceType = deviceType;
            DeviceId = deviceId;
            ThrowIfNotIntegral();
        }

        /// <summary>
        /// Remote config of the given carrier for this Windows device.
        /// </summary>
        public RemoteConfigParams(string accessToken, string deviceId, string carrierId)
            : this(accessToken, DeviceType.WindowsExe, deviceId)
        {
            CarrierId = carrierId;
        }

        /// <summary>
        /// Carrier whose config is asked for; when null, the configured carrier is used.
        /// </summary>
        public string CarrierId { get; }
        public string AccessToken { get; }
        public string DeviceId { get; }
        public DeviceType DeviceType { get; }

        public override void ThrowIfNotIntegral() {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
            DeviceId.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(DeviceId)));
            // DeviceType.None counts as missing, just as an empty string does for the text fields.
            DeviceType.ThrowIf(() => DeviceType == DeviceType.None, RequestParametersException.Create(nameof(DeviceType)));
        }
    }
}
