using System;
using Hydra.Sdk.Backend.Response;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Mapper
{
    /// <summary>
    /// Never throws: bad JSON or a null result both become an error response.
    /// </summary>
    class GetCountersMapper : BaseResponseMapper<GetCountersResponse>
    {
        internal override GetCountersResponse FromResponse(string data)
        {
            try
            {
                return JsonConvert.DeserializeObject<GetCountersResponse>(data) ?? CreateErrorResponse();
            }
            catch (Exception)
            {
                return CreateErrorResponse();
            }
        }

        private GetCountersResponse CreateErrorResponse()
        {
            var response = new GetCountersResponse();
            // Marks failure with no message text.
            response.SetError(null);

            return response;
        }
    }
}
