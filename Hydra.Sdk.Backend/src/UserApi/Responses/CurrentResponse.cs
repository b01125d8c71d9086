/*
 * Current-user reply carrying the subscriber details the backend returned.
 */
using Hydra.Sdk.Backend.Response.GetCurrentUser;
using Newtonsoft.Json;


namespace Backend.UserApi.Responses
{
    public class CurrentResponse : BaseResponse
    {
        public Subscriber Subscriber { get; set; }
    }
}
