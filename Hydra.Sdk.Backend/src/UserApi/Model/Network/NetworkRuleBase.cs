namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// A carrier's rule for one kind of network: whether the VPN is enabled there (action
    /// "enable").
    /// </summary>
    public abstract class NetworkRuleBase
    {
        protected NetworkRuleBase(NetworkType type, bool enable)
        {
            Type = type;
            Enable = enable;
        }

        public NetworkType Type { get; }
        public bool Enable { get; }
    }
}
