/*
 * Backend reply carrying the VPN credentials that the credentials call returns.
 */
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Misc;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Response
{
    public class GetCredentialsResponse : BaseResponse
    {
        public VpnCredentials VpnCredentials { get; set; }
    }
}
