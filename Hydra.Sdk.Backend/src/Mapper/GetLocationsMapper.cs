/*
 * Turns the backend's locations JSON into a response that keeps the location names in their array
 * order.
 */
using System.Linq;
using Backend.UserApi.Responses;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetLocationsMapper : BaseResponseMapper<LocationsResponse>
    {
        /// <summary>
        /// Fails if "locations" is missing.
        /// </summary>
        internal override LocationsResponse FromResponse(string data)
        {
            var json = JObject.Parse(data);

            return new LocationsResponse
            {
                Locations = json["locations"].Select(token => (string)token).ToList()
            };
        }
    }
}
