/*
 * Fixed English texts for sign-in failures. Each is an expression-bodied property that returns the
 * same literal on every read, and the class is internal to its assembly.
 */
namespace BrabeTia.FirebaseAuthentication.Properties
{
    /// <summary>
    /// Messages shown for the sign-in service's error codes.
    /// </summary>
    internal static class Resources
    {
        internal static string InvalidEmailErrorMessage => "The e-mail address is not valid.";

        internal static string EmailNotFoundErrorMessage => "There is no account with this e-mail address.";

        /// <summary>
        /// Unlike its neighbours, this text asks the user for input rather than naming a fault.
        /// </summary>
        internal static string MissingPasswordErrorMessage => "Please enter your password.";

        internal static string InvalidPasswordErrorMessage => "The password is incorrect.";

        internal static string EmailExistsErrorMessage => "An account with this e-mail address already exists.";
    }
}
