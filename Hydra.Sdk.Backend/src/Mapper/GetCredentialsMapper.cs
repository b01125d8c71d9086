/*
 * Deserializes VPN credentials from the body and keeps the raw JSON on them in JsonData, which the
 * serializer skips.
 */
using Hydra.Sdk.Backend.Response;
using Newtonsoft.Json;
using Hydra.Sdk.Backend.Misc;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetCredentialsMapper : BaseResponseMapper<GetCredentialsResponse>
    {
        internal override GetCredentialsResponse FromResponse(string data)
        {
            var vpnCredentials = JsonConvert.DeserializeObject<VpnCredentials>(data);
            // The body must hold a JSON object; a body of "null" leaves vpnCredentials null here.
            vpnCredentials.JsonData = data;

            return new GetCredentialsResponse
            {
                VpnCredentials = vpnCredentials
            };
        }
    }
}
