/*
 * Maps Firebase error codes to messages stored in the project's Resources class, using one static
 * table that all instances share.
 */
using System.Collections.Generic;
using BrabeTia.FirebaseAuthentication.Properties;

namespace BrabeTia.FirebaseAuthentication
{
    public class DefaultErrorProvider : IErrorProvider
    {
        private static readonly Dictionary<string, string> Errors;

        static DefaultErrorProvider()
        {
            Errors = new Dictionary<string, string>
            {
                {"INVALID_EMAIL", Resources.InvalidEmailErrorMessage},
                {"EMAIL_NOT_FOUND", Resources.EmailNotFoundErrorMessage},
                {"MISSING_PASSWORD", Resources.MissingPasswordErrorMessage},
                {"INVALID_PASSWORD", Resources.InvalidPasswordErrorMessage},
                {"EMAIL_EXISTS", Resources.EmailExistsErrorMessage}
            };
        }

        public string GetError(string errorCode)
        {
            // "EMAIL_EXISTS" returns Resources.EmailExistsErrorMessage, while an unlisted code
            // such as "TOO_MANY_ATTEMPTS" is returned unchanged. A null code makes ContainsKey
            // throw.
            if (Errors.ContainsKey(errorCode))
            {
                return Errors[errorCode];
            }

            return errorCode;
        }
    }
}
