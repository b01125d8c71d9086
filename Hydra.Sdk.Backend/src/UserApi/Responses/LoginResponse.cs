using Hydra.Sdk.Backend.Response;

namespace Backend.UserApi.Responses
{
    /// <summary>
    /// Result of a sign-in: the backend client's name for <see cref="PostLoginResponse"/>, which
    /// holds the fields.
    /// </summary>
    public class LoginResponse : PostLoginResponse
    {
    }
}
