/*
 * Verify reply adding no fields; its success and error come from BaseResponse.
 */
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Misc;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Response
{
    public class GetVerifyResponse : BaseResponse
    {
    }
}
