/*
 * Maps a login body into a login response, copying the access token plus subscriber and bundle
 * fields, all as strings.
 */
using Backend.UserApi.Responses;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class PostLoginMapper : BaseResponseMapper<LoginResponse>
    {
        internal override LoginResponse FromResponse(string data)
        {
            var res = JObject.Parse(data);

            // Numeric fields stay strings. A missing subscriber or bundle object makes the next
            // index throw, while a missing leaf key just yields null.
            return new LoginResponse
            {
                AccessToken = (string)res["access_token"],
                Name = (string)res["subscriber"]["name"],
                UserId = (string)res["subscriber"]["id"],
                DevicesLimit = (string)res["subscriber"]["bundle"]["devices_limit"],
                ActivatedDevices = (string)res["subscriber"]["activated_devices"],
                ActiveSessions = (string)res["subscriber"]["active_sessions"],
                SessionsLimit = (string)res["subscriber"]["bundle"]["sessions_limit"]
            };
        }
    }
}
