namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Rule for any network no other rule names.
    /// </summary>
    public class DefaultNetworkRule : NetworkRuleBase
    {
        public DefaultNetworkRule(bool enable) : base(NetworkType.Default, enable)
        {
        }
    }
}
