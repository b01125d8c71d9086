namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Kind of network a rule applies to; parsed from a rule's "type", ignoring case.
    /// </summary>
    public enum NetworkType
    {
        Default,
        Wifi,
        WWan,
        Lan
    }
}
