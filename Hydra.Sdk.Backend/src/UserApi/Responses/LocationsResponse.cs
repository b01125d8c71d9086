using System.Collections.Generic;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// Names of the carrier's custom locations; null when the call failed.
    /// </summary>
    public class LocationsResponse : BaseResponse
    {
        public List<string> Locations { get; set; }
    }
}
