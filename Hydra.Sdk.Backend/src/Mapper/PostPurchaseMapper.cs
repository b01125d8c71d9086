/*
 * Reports a purchase as done only when the body's "result" equals ok, ignoring case. Any other
 * value gives IsPurchased false.
 */
using System;
using Backend.UserApi.Responses;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class PostPurchaseMapper : BaseResponseMapper<PurchaseResponse>
    {
        internal override PurchaseResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);
            var result = (string)json["result"];

            // A missing "result" key leaves result null, so Equals throws here.
            if (!result.Equals("ok", StringComparison.OrdinalIgnoreCase))
            {
                return new PurchaseResponse()
                {
                    IsPurchased = false,
                };
            }

            return new PurchaseResponse()
            {
                IsPurchased = true,
            };
        }
    }
}
