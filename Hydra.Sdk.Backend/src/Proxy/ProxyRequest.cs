/*
 * Wraps one RestSharp request so that callers can chain path, query and body setters and then send
 * it. Execute builds a fresh RestClient for the base URI and can bypass the system proxy.
 * ExecuteRequest turns transport errors and exceptions into error-state responses instead of
 * faulting the task. A reply body that looks like a JSON object goes through ApiResponseParser,
 * which also sets the result state; any other body goes straight to the mapper.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Hydra.Sdk.Backend.Extension;
using Backend.UserApi.Responses;
using Hydra.Sdk.Backend.Mapper;
using Hydra.Sdk.Backend.Response;
using Hydra.Sdk.Windows.Logger;
using RestSharp;

namespace Hydra.Sdk.Backend.Proxy
{
    internal class ProxyRequest 
    {
        /// <summary>
        /// Filled in by the setters and sent by ExecuteRequest. Each setter returns this, so a
        /// whole chain adds to this one request.
        /// </summary>
        protected readonly RestRequest RestRequest;

        private readonly string baseUri;
        private readonly bool useProxy;

        internal ProxyRequest(string baseUri, RestRequest restRequest, bool useProxy)
        {
            this.baseUri = baseUri;
            RestRequest = restRequest;
            this.useProxy = useProxy;
        }

        /// <summary>
        /// Adds the value to the query string.
        /// </summary>
        internal ProxyRequest AddQueryParameter(string name, object value)
        {
            // ParameterType.QueryString puts the value in the URL even on a POST, which is how
            // login and purchase send their values.
            RestRequest.AddParameter(name, value, ParameterType.QueryString);
            return this;
        }

        internal ProxyRequest SetResourcePath(string resourcePath)
        {
            RestRequest.Resource = resourcePath;
            return this;
        }

        internal ProxyRequest SetBody(object objectItem)
        {
            RestRequest.AddObject(objectItem);
            return this;
        }

        internal ProxyRequest SetBody(string queryString)
        {
            // Sends the string as a form-encoded body under that content type; the proxy methods
            // here use only the object overload.
            RestRequest.AddParameter("application/x-www-form-urlencoded", queryString, ParameterType.RequestBody);
            return this;
        }
        

        internal virtual Task<T> Execute<T>(BaseResponseMapper<T> baseResponseMapper) where T : BaseResponse
        {
            // A new client is built on every call, so no client settings carry over from one
            // request to the next.
            var restClient = new RestClient(baseUri);
            // An empty proxy sends the request directly, past the system proxy.
            if (!useProxy)
                restClient.Proxy = new WebProxy();

            return ExecuteRequest(restClient, baseResponseMapper);
        }

        protected async Task<T> ExecuteRequest<T>(RestClient restClient, BaseResponseMapper<T> baseResponseMapper)
            where T : BaseResponse
        {
            try
            {
                IRestResponse restResponse =
                    await restClient.ExecuteTaskAsync(RestRequest).ConfigureAwait(false);

                // Error marks transport failures where no HTTP reply was read. An HTTP error
                // status such as 500 still reaches the parsing below.
                if (restResponse.ResponseStatus == ResponseStatus.Error)
                {
                    // GetLeftPart(UriPartial.Path) drops the query string, so the logged URL
                    // leaves out the access token and the other query values. Without a response
                    // URI, the client's base URL is logged instead.
                    HydraLogger.Trace("Request {0} failed. Message: {1}; Description: {2}",
                        (object)restResponse.ResponseUri?.GetLeftPart(UriPartial.Path) ?? restClient.BaseUrl,
                        restResponse.ErrorMessage ?? string.Empty,
                        restResponse.StatusDescription ?? string.Empty);
                    return Activator.CreateInstance<T>().SetNotRespondingErrorState(restResponse.ErrorMessage);
                }

                HydraLogger.Trace("Made request to: {0}{1}", restClient.BaseUrl, RestRequest.Resource);

                return CreateResponseObject(restResponse, baseResponseMapper);
            }
            catch (Exception ex)
            {
                // Anything thrown while sending, decoding or mapping ends up here, so the task
                // completes with an error response instead of faulting.
                HydraLogger.Trace(ex.Message);
                return Activator.CreateInstance<T>().SetErrorState(ex.Message);
            }
        }

        private T CreateResponseObject<T>(IRestResponse response,
            BaseResponseMapper<T> baseResponseMapper) where T : BaseResponse
        {
            var responseParser = new ApiResponseParser<T>(baseResponseMapper);

            // A null RawBytes throws here, and the catch in ExecuteRequest turns that into an
            // error response.
            string responseText = Encoding.UTF8.GetString(response.RawBytes, 0, response.RawBytes.Length);
            // Only text that starts with "{" and ends with "}" is parsed as a JSON object. A
            // leading space, a JSON array or plain text goes to the mapper directly and gets no
            // RawResult or Result.
            if (responseText.StartsWith("{") && responseText.EndsWith("}"))
                return responseParser.Parse(responseText);

            return baseResponseMapper.FromResponse(responseText);
        }
    }
}
