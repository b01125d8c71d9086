/*
 * Backend reply for the isVpn request, with its answer in IsConnected.
 */
using Backend.UserApi.Responses;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Response
{
    public class GetIsConnectedResponse : BaseResponse
    {
        public bool IsConnected { get; set; }
    }
}
