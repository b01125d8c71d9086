/*
 * Ignores the body and returns an empty verify response with no fields set.
 */
using Hydra.Sdk.Backend.Response;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetVerifyMapper : BaseResponseMapper<GetVerifyResponse>
    {
        internal override GetVerifyResponse FromResponse(string data)
        {
            return new GetVerifyResponse()
            {
            };
        }
    }
}
