namespace Backend.UserApi.Model.Provide
{
    /// <summary>
    /// Engine config patch sent with provide ("config"), and its version.
    /// </summary>
    public class Config
    {
        public string Version { get; set; }
        public string Data { get; set; }
    }
}
