using Hydra.Sdk.Backend.Response;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetLogoutMapper : BaseResponseMapper<GetLogoutResponse>
    {
        /// <summary>
        /// Ignores the body and always returns an empty logout result.
        /// </summary>
        internal override GetLogoutResponse FromResponse(string data)
        {
            return new GetLogoutResponse();
        }
    }
}
