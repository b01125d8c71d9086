namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Rule for mobile broadband networks.
    /// </summary>
    public class WWanNetworkRule : NetworkRuleBase
    {
        public WWanNetworkRule(bool enable) : base(NetworkType.WWan, enable)
        {
        }
    }
}
