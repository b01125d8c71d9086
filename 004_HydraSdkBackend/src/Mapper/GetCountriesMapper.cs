using System.Linq;
using Hydra.Sdk.Backend.Misc;
using Hydra.Sdk.Backend.Response;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetCountriesMapper : BaseResponseMapper<GetCountriesResponse>
    {
        /// <summary>
        /// Fails if "countries" is missing or an entry lacks an integer "servers"; CarrierId and
        /// Token stay unset.
        /// </summary>
        internal override GetCountriesResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);

            var countries = json["countries"].Select(token => new VpnServerCountry
            {
                Country = (string)token["country"],
                Servers = (int)token["servers"],
            }).ToList();

            return new GetCountriesResponse()
            {
                VpnCountries = countries
            };
        }
    }
}
