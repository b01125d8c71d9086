using Backend.UserApi.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetNetworkRulesMapper : BaseResponseMapper<NetworkRulesResponse>
    {
        /// <summary>
        /// Keeps the "rules" array as JSON text; fails if it is missing.
        /// </summary>
        internal override NetworkRulesResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);

            return new NetworkRulesResponse
            {
                Rules = json["rules"].ToString(Formatting.None)
            };
        }
    }
}
