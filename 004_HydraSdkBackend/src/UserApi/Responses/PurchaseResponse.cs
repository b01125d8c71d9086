namespace Hydra.Sdk.Backend.Response
{
    /// <summary>
    /// Purchase outcome; false both when not purchased and when the call failed.
    /// </summary>
    public class PostPurchaseResponse : BaseApiResult
    {
        public bool IsPurchased { get; set; }
    }
}
