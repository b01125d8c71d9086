// Stands in for Firebase.Auth.FirebaseConfig of the Firebase.Auth package (not served): the API key of
// the Firebase application signed in to.
namespace Firebase.Auth
{
    public class FirebaseConfig
    {
        public FirebaseConfig(string apiKey)
        {
            ApiKey = apiKey;
        }

        public string ApiKey { get; }
    }
}
