/*
 * Builds and sends every partner backend user API call. Each method starts a GET or POST from the
 * base class, sets the resource path, adds query values and hands a shared static mapper to
 * ProxyRequest.Execute, which returns the task of the mapped response. Most calls append a nocache
 * tick count. Login and remote config derive a Base64 device id from the carrier id and the device
 * id. The carrier id comes from the parameters or, when they give none, from the IoC container at
 * call time. Exceptions raised while sending or parsing come back as error-state responses, not as
 * a faulted task.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Extension;
using Hydra.Sdk.Backend.Mapper;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Backend.Response;
using Hydra.Sdk.Windows.IoC;
using Hydra.Sdk.Windows.Provider;

namespace Hydra.Sdk.Backend.Proxy
{
    internal class PartnerBackendServiceProxy : BaseProxy
    {
        /// <summary>
        /// Sent as device_type to remote config in place of the description of
        /// DeviceType.WindowsExe; login sends the description itself.
        /// </summary>
        private const string RemoteConfigWindowsDeviceType = "windows";

        /// <summary>
        /// Resource paths relative to the base URL given to the constructor; each one is set on its
        /// request through SetResourcePath.
        /// </summary>
        private const string LoginPath = "user/login";
        private const string LogoutPath = "user/logout";
        private const string CredentialsPath = "user/credentials";
        private const string ProvidePath = "user/provide";
        private const string CountriesPath = "user/countries";
        private const string CountersPath = "user/counters";
        private const string IsConenctedPath = "user/isVpn";
        private const string ConfigPath = "user/config";
        private const string RemainingTrafficPath = "user/remainingTraffic";
        private const string RemoteConfigPath = "user/remoteConfig";
        private const string PurchasePath = "user/purchase";
        private const string CurrentPath = "user/current";
        private const string Verify = "user/verify";
        private const string LocationsPath = "user/locations";
        private const string BypassDomainsPath = "user/bypassDomains";
        private const string NetworkRulesPath = "user/networkRules";

        /// <summary>
        /// One instance of each mapper is shared by every proxy instance and every concurrent
        /// request, so a mapper must not keep state for one particular response.
        /// </summary>
        private static readonly PostLoginMapper PostLoginMapper;
        private static readonly GetIsConnectedMapper GetIsConnectedMapper;
        private static readonly GetVerifyMapper GetVerifyMapper;
        private static readonly GetCountersMapper GetCountersMapper;
        private static readonly GetCredentialsMapper GetCredentialsMapper;
        private static readonly GetProvideMapper GetProvideMapper;
        private static readonly GetCountriesMapper GetCountriesMapper;
        private static readonly GetConfigMapper GetConfigMapper;
        private static readonly GetLogoutMapper GetLogoutMapper;
        private static readonly GetRemainingTrafficMapper GetRemainingTrafficMapper;
        private static readonly GetRemoteConfigMapper GetRemoteConfigMapper;
        private static readonly PostPurchaseMapper PostPurchaseMapper;
        private static readonly GetCurrentUserMapper GetCurrentUserMapper;
        private static readonly GetLocationsMapper GetLocationsMapper;
        private static readonly GetBypassDomainsMapper GetBypassDomainsMapper;
        private static readonly GetNetworkRulesMapper GetNetworkRulesMapper;

        /// <summary>
        /// Read from the container on every use, so a change to the configured carrier id applies
        /// to the next request. Used only where the parameters name no carrier.
        /// </summary>
        private string CarrierId => HydraIoc.Container.Resolve<IBackendConfigurationProvider>().CarrierId;

        /// <summary>
        /// Runs once, before the type is first used, so every readonly mapper field is set before
        /// any request method reads it.
        /// </summary>
        static PartnerBackendServiceProxy()
        {
            GetLogoutMapper = new GetLogoutMapper();
            PostLoginMapper = new PostLoginMapper();
            GetIsConnectedMapper = new GetIsConnectedMapper();
            GetVerifyMapper = new GetVerifyMapper();
            GetCountersMapper = new GetCountersMapper();
            GetCredentialsMapper = new GetCredentialsMapper();
            GetCountriesMapper = new GetCountriesMapper();
            GetConfigMapper = new GetConfigMapper();
            GetRemainingTrafficMapper = new GetRemainingTrafficMapper();
            GetRemoteConfigMapper = new GetRemoteConfigMapper();
            PostPurchaseMapper = new PostPurchaseMapper();
            GetCurrentUserMapper = new GetCurrentUserMapper();
            GetProvideMapper = new GetProvideMapper();
            GetLocationsMapper = new GetLocationsMapper();
            GetBypassDomainsMapper = new GetBypassDomainsMapper();
            GetNetworkRulesMapper = new GetNetworkRulesMapper();
        }

        /// <summary>
        /// baseUrl goes to BaseProxy, which passes it on to each ProxyRequest; nothing here checks
        /// its form.
        /// </summary>
        internal PartnerBackendServiceProxy(string baseUrl) : base(baseUrl)
        {
        }

        internal Task<LoginResponse> LoginAsync(LoginParams loginParam)
        {
            // Checks the parameters before any of their values is read or sent.
            loginParam.ThrowIfNotIntegral();
            // Only a null CarrierId falls back to the configured carrier id; an empty string is
            // sent as it is.
            string carrierId = loginParam.CarrierId ?? CarrierId;

            // The device id is Base64 of the UTF-8 text carrierId_deviceId, so carrier "c1" and
            // device "d1" give the text "c1_d1" and the id "YzFfZDE=". GetRemoteConfig builds the
            // id the same way, so both calls send the same id for the same inputs.
            string deviceIdBase64 =
                Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Concat(carrierId, "_", loginParam.DeviceId)));

            // The language, country and time zone sent with login are read from this SystemInfo
            // instance.
            var systemInfo = new SystemInfo();
            // Although this is a POST, every value goes in the query string, including the OAuth
            // access token. The nocache tick count makes each login URL distinct, so a cache keyed
            // by URL cannot return an earlier reply.
            return Post()
                .SetResourcePath(LoginPath)
                .AddQueryParameter("access_token", loginParam.OAuthAccessToken)
                .AddQueryParameter("device_id", deviceIdBase64)
                .AddQueryParameter("device_type", loginParam.DeviceType.GetDescription())
                .AddQueryParameter("carrier_id", carrierId)
                .AddQueryParameter("auth_method", loginParam.AuthenticationMethod.Method)
                .AddQueryParameter("device_name", loginParam.DeviceName)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .AddQueryParameter("language", systemInfo.Language)
                .AddQueryParameter("country", systemInfo.Country)
                .AddQueryParameter("tz", systemInfo.Timezone)
                .Execute(PostLoginMapper);
        }

        internal Task<LogoutResponse> LogoutAsync(LogoutParams parameters)
        {
            parameters.ThrowIfNotIntegral();

            // A GET that carries the access token in the query; the mapper builds the
            // LogoutResponse from the reply.
            return Get()
                .SetResourcePath(LogoutPath)
                .AddQueryParameter("access_token", parameters.AccessToken)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetLogoutMapper);
        }

        /// <summary>
        /// The property names of the anonymous object, username and password, become the parameter
        /// names that the backend receives.
        /// </summary>
        internal Task<GetVerifyResponse> VerifyAsync(VerifyParam parameters)
        {
            parameters.ThrowIfNotIntegral();

            // Username and password go in the form body of a POST request, out of the URL.
            return Post()
                .SetResourcePath(Verify)
                .SetBody(new { username = parameters.Username, password = parameters.Password })
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetVerifyMapper);
        }

        /// <summary>
        /// GetCredentialsAsync and GetProvideAsync take the same ProvideParams. Credentials sends
        /// only the token, the cert flag, the optional country and the type. Provide also sends the
        /// optional SDK, app and config versions.
        /// </summary>
        internal Task<GetCredentialsResponse> GetCredentialsAsync(ProvideParams parameters)
        {
            parameters.ThrowIfNotIntegral();

            // country is left out of the query when CountryCode is null rather than sent empty,
            // and type is the VPN type name in lower case.
            return Get()
                .SetResourcePath(CredentialsPath)
                .AddQueryParameter("access_token", parameters.AccessToken)
                .AddQueryParameter("cert", parameters.WithCertificate)
                .AddQueryParameterIfNotNull("country", parameters.CountryCode)
                .AddQueryParameter("type", parameters.VpnType.Type.ToLowerString())
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetCredentialsMapper);
        }

        internal Task<ProvideResponse> GetProvideAsync(ProvideParams parameters)
        {
            parameters.ThrowIfNotIntegral();

            // Each optional value is dropped when it is null, so a call with no country and no
            // versions carries only access_token, cert, type and nocache.
            return Get()
                .SetResourcePath(ProvidePath)
                .AddQueryParameter("access_token", parameters.AccessToken)
                .AddQueryParameter("cert", parameters.WithCertificate)
                .AddQueryParameterIfNotNull("country", parameters.CountryCode)
                .AddQueryParameter("type", parameters.VpnType.Type.ToLowerString())
                .AddQueryParameterIfNotNull("sdk_version", parameters.SdkVersion)
                .AddQueryParameterIfNotNull("app_version", parameters.AppVersion)
                .AddQueryParameterIfNotNull("config_version", parameters.ConfigVersion)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetProvideMapper);
        }

        /// <summary>
        /// The access token is optional here: with null, the request has no access_token parameter
        /// at all. BackendService.NodesAsync passes the carrier's token.
        /// </summary>
        internal Task<NodesResponse> GetCountriesAsync(string accessToken = null)
        {
            // The type is fixed to hydra-tcp, whatever protocol the caller uses elsewhere.
            return Get()
                .SetResourcePath(CountriesPath)
                .AddQueryParameterIfNotNull("access_token", accessToken)
                .AddQueryParameter("type", "hydra-tcp")
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetCountriesMapper);
        }

        /// <summary>
        /// This method does no integrity check of its own; BackendService.CountersAsync checks the
        /// parameters before calling it.
        /// </summary>
        internal Task<CountersResponse> GetCounters(CountersParams parameters)
        {
            return Get()
                .SetResourcePath(CountersPath)
                .AddQueryParameter("access_token", parameters.AccessToken)
                .AddQueryParameter("username", parameters.Username)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetCountersMapper);
        }

        /// <summary>
        /// Needs no token and no parameters: only the path and nocache are sent.
        /// </summary>
        internal Task<GetIsConnectedResponse> IsConnectedAsync()
        {
            return Get()
                .SetResourcePath(IsConenctedPath)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetIsConnectedMapper);
        }

        /// <summary>
        /// As in IsConnectedAsync, only the path and nocache go out.
        /// </summary>
        internal Task<GetConfigResponse> GetConfigAsync()
        {
            return Get()
                .SetResourcePath(ConfigPath)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetConfigMapper);
        }

        /// <summary>
        /// No check here either; BackendService.RemainingTrafficAsync checks integrity first.
        /// </summary>
        internal Task<RemainingTrafficResponse> GetRemainingTrafficAsync(RemainingTrafficParams parameters)
        {
            return Get()
                .SetResourcePath(RemainingTrafficPath)
                .AddQueryParameter("access_token", parameters.AccessToken)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetRemainingTrafficMapper);
        }

        /// <summary>
        /// Neither this method nor BackendService.RemoteConfigAsync checks the parameters. A null
        /// DeviceId therefore gives the text "c1_" for carrier "c1" before the Base64 step, because
        /// string.Concat treats null as empty.
        /// </summary>
        internal Task<RemoteConfigResponse> GetRemoteConfig(RemoteConfigParams parameters)
        {
            // Same fallback as in login: only a null CarrierId uses the configured carrier id.
            string carrierId = parameters.CarrierId ?? CarrierId;
            string deviceIdBase64 =
                Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Concat(carrierId, "_", parameters.DeviceId)));

            string deviceType;
            // Only WindowsExe is renamed, to "windows"; every other type is sent as its
            // description, as login sends it.
            if (parameters.DeviceType == DeviceType.WindowsExe)
            {
                deviceType = RemoteConfigWindowsDeviceType;
            }
            else
            {
                deviceType = parameters.DeviceType.GetDescription();
            }

            return Get()
                .SetResourcePath(RemoteConfigPath)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .AddQueryParameter("carrier_id", carrierId)
                .AddQueryParameter("access_token", parameters.AccessToken)
                .AddQueryParameter("device_type", deviceType)
                .AddQueryParameter("device_id", deviceIdBase64)
                .Execute(GetRemoteConfigMapper);
        }

        /// <summary>
        /// A POST, but every value, the purchase token included, travels in the query string, and
        /// no body is set.
        /// </summary>
        internal Task<PurchaseResponse> PostPurchaseAsync(PurchaseParams parameters)
        {
            return Post()
                .SetResourcePath(PurchasePath)
                .AddQueryParameter("access_token", parameters.AccessToken)
                .AddQueryParameter("type", parameters.Type)
                .AddQueryParameter("token", parameters.Token)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(PostPurchaseMapper);
        }
        
        /// <summary>
        /// Takes the bare token instead of a params object. BackendService.CurrentAsync rejects a
        /// null or empty token before it calls here.
        /// </summary>
        internal Task<CurrentResponse> GetCurrentUserAsync(string accessToken)
        {
            return Get()
                .SetResourcePath(CurrentPath)
                .AddQueryParameter("access_token", accessToken)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetCurrentUserMapper);
        }

        /// <summary>
        /// The access token is the carrier's token from the parameters. type is the protocol type
        /// name as given, without the lower-casing that the credentials and provide calls apply.
        /// </summary>
        internal Task<LocationsResponse> GetLocationsAsync(LocationsParams parameters)
        {
            parameters.ThrowIfNotIntegral();

            return Get()
                .SetResourcePath(LocationsPath)
                .AddQueryParameter("access_token", parameters.Carrier.Token)
                .AddQueryParameter("type", parameters.ProtocolType.Type)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetLocationsMapper);
        }

        /// <summary>
        /// The hash is the one remote config announced for the list ("files.bpl").
        /// </summary>
        internal Task<BypassDomainsResponse> GetBypassDomainsAsync(BypassDomainsParams parameters)
        {
            // Checks the parameters before Carrier and Hash are read.
            parameters.ThrowIfNotIntegral();

            // The server is optional: Server?.Address turns a missing server into null, and
            // AddQueryParameterIfNotNull then drops the server parameter.
            return Get()
                .SetResourcePath(BypassDomainsPath)
                .AddQueryParameter("access_token", parameters.Carrier.Token)
                .AddQueryParameter("carrier_id", parameters.Carrier.Id)
                .AddQueryParameterIfNotNull("server", parameters.Server?.Address)
                .AddQueryParameter("hash", parameters.Hash)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetBypassDomainsMapper);
        }

        /// <summary>
        /// The hash is the one remote config announced for the rules ("files.cnl").
        /// </summary>
        internal Task<NetworkRulesResponse> GetNetworkRulesAsync(NetworkRulesParams parameters)
        {
            // Same request shape as GetBypassDomainsAsync; the two differ only in path and mapper.
            parameters.ThrowIfNotIntegral();

            return Get()
                .SetResourcePath(NetworkRulesPath)
                .AddQueryParameter("access_token", parameters.Carrier.Token)
                .AddQueryParameter("carrier_id", parameters.Carrier.Id)
                .AddQueryParameterIfNotNull("server", parameters.Server?.Address)
                .AddQueryParameter("hash", parameters.Hash)
                .AddQueryParameter("nocache", DateTime.Now.Ticks)
                .Execute(GetNetworkRulesMapper);
        }

    }
}
