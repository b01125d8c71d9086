/*
 * Deserializes provide credentials, including the server list and the config patch, from the body.
 * It keeps the raw JSON on them in JsonData.
 */
using Newtonsoft.Json;
using Hydra.Sdk.Backend.Misc;
using Backend.UserApi.Responses;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetProvideMapper : BaseResponseMapper<ProvideResponse>
    {
        internal override ProvideResponse FromResponse(string data)
        {
            var vpnCredentials = JsonConvert.DeserializeObject<VpnProvideCredentials>(data);
            vpnCredentials.JsonData = data;

            return new ProvideResponse
            {
                VpnProvideCredentials = vpnCredentials
            };
        }
    }
}
