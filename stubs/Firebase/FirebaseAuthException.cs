// Stands in for Firebase.Auth.FirebaseAuthException of the Firebase.Auth package (not served): a
// sign-in the service refused, with the service's reply.
using System;

namespace Firebase.Auth
{
    public class FirebaseAuthException : Exception
    {
        public FirebaseAuthException(string responseData)
            : base("The sign-in service refused the request: " + responseData)
        {
            ResponseData = responseData;
        }

        /// <summary>
        /// The body of the refusal: {"error":{"message":"CODE"}}.
        /// </summary>
        public string ResponseData { get; }
    }
}
