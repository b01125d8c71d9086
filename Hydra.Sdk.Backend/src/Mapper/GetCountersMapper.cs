/*
 * Deserializes a counters body and turns every failure into an error response rather than an
 * exception.
 */
using System;
using Backend.UserApi.Responses;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Mapper
{
    class GetCountersMapper : BaseResponseMapper<CountersResponse>
    {
        internal override CountersResponse FromResponse(string data)
        {
            try
            {
                // A body of "null" deserializes to null, which also yields the error response.
                return JsonConvert.DeserializeObject<CountersResponse>(data) ?? CreateErrorResponse();
            }
            catch (Exception)
            {
                return CreateErrorResponse();
            }
        }

        private CountersResponse CreateErrorResponse()
        {
            var response = new CountersResponse();
            // The error is recorded with no message.
            response.SetError(null);

            return response;
        }
    }
}
