/*
 * A backend response carrying two 64-bit counters, Rx and Tx.
 */
namespace Backend.UserApi.Responses
{
    public class CountersResponse : BaseResponse
    {
        public long Rx { get; set; }

        public long Tx { get; set; }
    }
}
