/*
 * Extension helpers that mark a BaseResponse as failed through SetError and return the same
 * instance, keeping its derived type so callers can chain or return it directly.
 */
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Responses;

namespace Hydra.Sdk.Backend.Extension
{
    internal static class BaseApiResultExtensions
    {
        internal static T SetErrorState<T>(this T apiResult, string errorMessage = null)
            where T : BaseResponse
        {
            apiResult.SetError(errorMessage);
            return apiResult;
        }

        internal static T SetNotRespondingErrorState<T>(this T apiResult, string errorMessage = null)
            where T : BaseResponse
        {
            apiResult.SetError(errorMessage);
            // Assigned after SetError, so NotResponding is the final Result whatever SetError
            // itself sets.
            apiResult.Result = ResponseResult.NotResponding;
            return apiResult;
        }
    }
}
