namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Rule for wired networks.
    /// </summary>
    public class LanNetworkRule : NetworkRuleBase
    {
        public LanNetworkRule(bool enable) : base(NetworkType.Lan, enable)
        {
        }
    }
}
