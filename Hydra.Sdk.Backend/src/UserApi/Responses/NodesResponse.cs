using Hydra.Sdk.Backend.Response;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// The carrier's countries with their server counts: the backend client's name for
    /// <see cref="GetCountriesResponse"/>, which holds the list.
    /// </summary>
    public class NodesResponse : GetCountriesResponse
    {
    }
}
