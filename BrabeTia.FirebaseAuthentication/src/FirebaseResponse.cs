namespace BrabeTia.FirebaseAuthentication
{
    /// <summary>
    /// The outcome of a sign-in: the tokens on success, otherwise the message for the caller.
    /// </summary>
    public class FirebaseResponse
    {
        public bool IsSuccess { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string ErrorMessage { get; set; }
    }
}
