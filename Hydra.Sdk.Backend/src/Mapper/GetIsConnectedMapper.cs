/*
 * Reads the boolean "vpn" field of the body into a connected flag. A missing field throws on the
 * cast to bool.
 */
using Hydra.Sdk.Backend.Response;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetIsConnectedMapper : BaseResponseMapper<GetIsConnectedResponse>
    {
        internal override GetIsConnectedResponse FromResponse(string data)
        {
            bool isConnected = (bool)JObject.Parse(data)["vpn"];
            return new GetIsConnectedResponse()
            {
                IsConnected = isConnected
            };
        }
    }
}
