using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Common.Extension;

namespace Hydra.Sdk.Backend.Parameter
{
    /// <summary>
    /// Token, device id and a real device type are required.
    /// </summary>
    public sealed class RemoteConfigParam : BaseRequestParam
    {
        public RemoteConfigParam(
            string accessToken,
            DeviceType deviceType,
            string deviceId) {

            AccessToken = accessToken;
            DeviceType = deviceType;
            DeviceId = deviceId;
            // Validation runs last so every property is set before being checked; a bad value
            // throws from the constructor.
            ThrowIfNotIntegral();
        }

        public string AccessToken { get; }
        public string DeviceId { get; }
        public DeviceType DeviceType { get; }

        public override void ThrowIfNotIntegral() {
            AccessToken.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(AccessToken)));
            DeviceId.ThrowIfNullOrEmpty(RequestParametersException.Create(nameof(DeviceId)));
            // DeviceType.None counts as not set.
            DeviceType.ThrowIf(() => DeviceType == DeviceType.None, RequestParametersException.Create(nameof(DeviceType)));
        }
    }
}
