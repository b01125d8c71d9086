/*
 * Turns a JSON object reply into a typed response. It parses the text, maps the "result" string to
 * a ResponseResult, and returns an error response at once when the reply carries a non-null error
 * value. Otherwise the configured mapper builds the response from the full text, and the raw and
 * parsed result are attached to it. Malformed JSON yields a failed response marked InvalidResponse
 * that holds the raw text.
 */
using System;
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Mapper;
using Backend.UserApi.Model.Enums;
using Hydra.Sdk.Backend.Parameter;
using Hydra.Sdk.Windows.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hydra.Sdk.Backend.Response
{
    public class ApiResponseParser<T> where T : BaseResponse
    {
        private readonly BaseResponseMapper<T> baseResponseMapper;

        internal ApiResponseParser(BaseResponseMapper<T> baseResponseMapper)
        {
            this.baseResponseMapper = baseResponseMapper;
        }

        internal T Parse(string response)
        {
            JObject jsonResponse;
            try
            {
                // Only a JsonReaderException is caught below. Any other exception passes to the
                // caller, and ProxyRequest turns it into an error state.
                jsonResponse = JObject.Parse(response);
            }
            catch (JsonReaderException)
            {
                HydraLogger.Trace("Backend returned incorrect json: {0}", response);
                //JSON Data was badly formatted!
                T invalidResult = Activator.CreateInstance<T>();
                invalidResult.SetError("Incorrect json response")
                    .SetResult(response, ResponseResult.InvalidResponse);
                return invalidResult;
            }

            // A missing result key gives null, which maps to None. A result that is an object or
            // an array cannot be cast to string and throws.
            string result = (string) jsonResponse["result"];
            ResponseResult resultState = ParseResponseResult(result);

            // The key is matched without regard to case, so "Error" counts too. A JSON null error
            // is ignored, while an empty string error still fails the response.
            if (jsonResponse.TryGetValue("error", StringComparison.OrdinalIgnoreCase, out var errorValue))
            {
                if (errorValue != null && errorValue.Value<string>() != null)
                {
                    HydraLogger.Trace("Request returned error: {0}. Result: {1}", errorValue.Value<string>(), result);

                    T errorResult = Activator.CreateInstance<T>();
                    errorResult.SetError(errorValue.Value<string>()).SetResult(result, resultState);
                    return errorResult;
                }
            }

            // A reply whose result is not OK but that has no error still reaches the mapper, and
            // IsSuccess is not cleared here, so callers need to check Result as well.
            T responseObject = baseResponseMapper.FromResponse(response);
            responseObject.SetResult(result, resultState);
            return responseObject;
        }

        /// <summary>
        /// Compares the text with fixed names, ignoring case; null, empty and unknown text all give
        /// None. For example, "ok" and "Unlimited" both give Ok, and "TooManyRequests" matches the
        /// TOOMANYREQUESTS spelling.
        /// </summary>
        private static ResponseResult ParseResponseResult(string result)
        {
            if (String.IsNullOrEmpty(result))
            {
                return ResponseResult.None;
            }

            if (result.Equals("OK", StringComparison.OrdinalIgnoreCase) ||
                result.Equals("Unlimited", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.Ok;
            }

            if (result.Equals("NOT_AUTHORIZED", StringComparison.OrdinalIgnoreCase) ||
                result.Equals("UNAUTHORIZED", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.NotAuthorized;
            }

            if (result.Equals("DEVICES_EXCEED", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.DevicesExceeded;
            }

            if (result.Equals("SESSIONS_EXCEED", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.SessionsExceeded;
            }

            if (result.Equals("SERVER_UNAVAILABLE", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.ServerUnavailable;
            }

            if (result.Equals("USER_SUSPENDED", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.UserSuspended;
            }

            if (result.Equals("TRAFFIC_EXCEED", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.TrafficExceeded;
            }

            if (result.Equals("INTERNAL_SERVER_ERROR", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.InternalServerError;
            }

            if (result.Equals("OAUTH_ERROR", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.OAuthError;
            }

            if (result.Equals("INVALID", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.Invalid;
            }

            if (result.Equals("NOT_FOUND", StringComparison.OrdinalIgnoreCase))
            {
                return ResponseResult.NotFound;
            }

            // Four spellings, with and without underscores, all map to TooManyRequests.
            if (result.Equals("TOO_MANY_REQUESTS", StringComparison.OrdinalIgnoreCase) ||
                result.Equals("TOOMANYREQUESTS", StringComparison.OrdinalIgnoreCase) ||
                result.Equals("TOO_MANYREQUESTS", StringComparison.OrdinalIgnoreCase) ||
                result.Equals("TOOMANY_REQUESTS", StringComparison.OrdinalIgnoreCase)
            )
            {
                return ResponseResult.TooManyRequests;
            }


            return ResponseResult.None;
        }
    }
}
