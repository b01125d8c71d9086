namespace Hydra.Sdk.Backend.Response
{
    /// <summary>
    /// Logout carries no payload; success or failure lives in the base result.
    /// </summary>
    public class GetLogoutResponse : BaseApiResult
    {

    }
}
