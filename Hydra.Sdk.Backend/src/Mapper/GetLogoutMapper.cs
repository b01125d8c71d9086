/*
 * Ignores the body and returns an empty logout response.
 */
using Backend.UserApi.Responses;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetLogoutMapper : BaseResponseMapper<LogoutResponse>
    {
        internal override LogoutResponse FromResponse(string data)
        {
            return new LogoutResponse();
        }
    }
}
