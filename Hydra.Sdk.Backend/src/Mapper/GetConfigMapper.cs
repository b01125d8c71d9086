/*
 * Turns a JSON object body into a flat dictionary of string keys to string values.
 */
using System.Collections.Generic;
using Hydra.Sdk.Backend.Response;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetConfigMapper : BaseResponseMapper<GetConfigResponse>
    {
        internal override GetConfigResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);

            var configRes = new GetConfigResponse { Data = new Dictionary<string, string>() };

            foreach (var value in json)
            {
                // Each top-level value is cast to string. A JSON null gives a null entry, and a
                // nested object or array value throws on the cast.
                configRes.Data[value.Key] = (string) value.Value;
            }

            return configRes;
        }
    }
}
