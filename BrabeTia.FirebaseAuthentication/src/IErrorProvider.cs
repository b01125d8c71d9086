/*
 * Turns an error code from sign-in into a message.
 */
namespace BrabeTia.FirebaseAuthentication
{
    public interface IErrorProvider
    {
        string GetError(string errorCode);
    }
}
