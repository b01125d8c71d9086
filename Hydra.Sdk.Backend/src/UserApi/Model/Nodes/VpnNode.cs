namespace Backend.UserApi.Model.Nodes
{
    /// <summary>
    /// A place to connect to: a carrier and the server representation (the country code) asked
    /// for in provide.
    /// </summary>
    public class VpnNode
    {
        public VpnNode(Carrier carrier, string serverRepresentation)
        {
            Carrier = carrier;
            ServerRepresentation = serverRepresentation;
        }

        public Carrier Carrier { get; }
        public string ServerRepresentation { get; }
    }
}
