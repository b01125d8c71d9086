/*
 * Turns the backend's bypass-domains JSON into a response that keeps the domain strings in their
 * array order.
 */
using System.Linq;
using Backend.UserApi.Responses;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetBypassDomainsMapper : BaseResponseMapper<BypassDomainsResponse>
    {
        /// <summary>
        /// Fails if "domains" is missing.
        /// </summary>
        internal override BypassDomainsResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);

            return new BypassDomainsResponse
            {
                Domains = json["domains"].Select(token => (string)token).ToList()
            };
        }
    }
}
