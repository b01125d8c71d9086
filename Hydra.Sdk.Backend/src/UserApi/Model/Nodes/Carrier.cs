namespace Backend.UserApi.Model.Nodes
{
    /// <summary>
    /// A carrier (a VPN project) and the access token the backend issued for it at login.
    /// </summary>
    public class Carrier
    {
        public Carrier(string id, string token)
        {
            Id = id;
            Token = token;
        }

        public string Id { get; }
        public string Token { get; }
    }
}
