// Stands in for Firebase.Auth.FirebaseAuthLink of the Firebase.Auth package (not served): the tokens
// of a signed-in user.
namespace Firebase.Auth
{
    public class FirebaseAuthLink
    {
        /// <summary>
        /// The ID token that proves the sign-in to other services.
        /// </summary>
        public string FirebaseToken { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// Seconds until <see cref="FirebaseToken"/> expires.
        /// </summary>
        public int ExpiresIn { get; set; }
    }
}
