/*
 * Maps a traffic body by its "result" string. not_authorized becomes an "Unauthorized" error,
 * unlimited sets only the flag, and any other value reads the four traffic counters.
 */
using System;
using Backend.UserApi.Responses;
using Backend.UserApi.Model.Enums;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetRemainingTrafficMapper : BaseResponseMapper<RemainingTrafficResponse>
    {
        internal override RemainingTrafficResponse FromResponse(string data)
        {
            var result = new RemainingTrafficResponse();
            var json = JObject.Parse(data);
            var resultStr = (string)json["result"];

            // The comparison ignores case. A missing "result" key leaves resultStr null, so this
            // call throws.
            if (resultStr.Equals("not_authorized", StringComparison.OrdinalIgnoreCase))
            {
                result.SetError("Unauthorized");
                return result;
            }

            // The raw result string is recorded as an Ok result before the unlimited check, so
            // both later paths carry it.
            result.SetResult(resultStr, ResponseResult.Ok);

            if (resultStr.Equals("unlimited", StringComparison.OrdinalIgnoreCase))
            {
                result.IsUnlimited = true;
                return result;
            }

            // Each counter must be present and numeric; otherwise the long cast throws.
            result.TrafficStart = (long) json["traffic_start"];
            result.TrafficLimit = (long)json["traffic_limit"];
            result.TrafficUsed = (long)json["traffic_used"];
            result.TrafficRemaining = (long)json["traffic_remaining"];

            return result;
        }
    }
}
