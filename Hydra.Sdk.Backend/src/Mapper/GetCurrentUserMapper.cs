/*
 * Builds the current-user response from the "subscriber" object of the body. Subscriber's
 * constructor reads each field, so missing fields throw there.
 */
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Response.GetCurrentUser;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetCurrentUserMapper : BaseResponseMapper<CurrentResponse>
    {
        internal override CurrentResponse FromResponse(string data)
        {
            var subscriber = new Subscriber((JObject)JObject.Parse(data)["subscriber"]);
            return new CurrentResponse
            {
                Subscriber = subscriber
            };
        }
    }
}
