/*
 * Holds the traffic figures read by the remaining-traffic mapper. When IsUnlimited is true, the
 * four counters keep their default of zero.
 */
namespace Backend.UserApi.Responses
{
    public class RemainingTrafficResponse : BaseResponse
    {
        public bool IsUnlimited { get; set; }
        public long TrafficStart { get; set; }
        public long TrafficLimit { get; set; }
        public long TrafficUsed { get; set; }
        public long TrafficRemaining { get; set; }
    }
}
