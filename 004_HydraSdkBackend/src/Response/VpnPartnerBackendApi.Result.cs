using Hydra.Sdk.Backend.Misc;
using Newtonsoft.Json;

namespace Hydra.Sdk.Backend.Response
{
    /// <summary>
    /// No fields of its own: Verify reports only success and result state.
    /// </summary>
    public class GetVerifyResponse : BaseApiResult
    {
    }

    /// <summary>
    /// Traffic counters Rx and Tx; both stay 0 on failure.
    /// </summary>
    public class GetCountersResponse : BaseApiResult
    {
        public long Rx { get; set; }

        public long Tx { get; set; }
    }
}
