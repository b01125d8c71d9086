/*
 * Reads the "countries" array of a JSON body into entries holding a name and a server count.
 * CarrierId and Token are left unset.
 */
using System.Linq;
using Hydra.Sdk.Backend.Misc;
using Backend.UserApi.Responses;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetCountriesMapper : BaseResponseMapper<NodesResponse>
    {
        internal override NodesResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);

            // A missing "countries" key makes Select run on null and throw. A non-numeric
            // "servers" value throws on the int cast.
            var countries = json["countries"].Select(token => new VpnServerCountry
            {
                Country = (string)token["country"],
                Servers = (int)token["servers"],
            }).ToList();

            return new NodesResponse()
            {
                VpnCountries = countries
            };
        }
    }
}
