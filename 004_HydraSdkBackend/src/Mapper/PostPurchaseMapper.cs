using System;
using Hydra.Sdk.Backend.Response;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    /// <summary>
    /// Any result other than "ok", ignoring case, means not purchased.
    /// </summary>
    class PostPurchaseMapper : BaseResponseMapper<PostPurchaseResponse>
    {
        internal override PostPurchaseResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);
            var result = (string)json["result"];

            // Throws when "result" is absent, since the cast gives null.
            if (!result.Equals("ok", StringComparison.OrdinalIgnoreCase))
            {
                return new PostPurchaseResponse()
                {
                    IsPurchased = false,
                };
            }

            return new PostPurchaseResponse()
            {
                IsPurchased = true,
            };
        }
    }
}
