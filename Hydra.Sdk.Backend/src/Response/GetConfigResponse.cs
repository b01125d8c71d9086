/*
 * Backend reply carrying configuration data as string key-value pairs.
 */
using Backend.UserApi.Responses;
using System.Collections.Generic;

namespace Hydra.Sdk.Backend.Response
{
    public class GetConfigResponse : BaseResponse
    {
        public Dictionary<string, string> Data { get; set; }
    }
}
