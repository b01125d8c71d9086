/*
 * Result of an integrity check: a flag and, when the check failed, the exception message.
 */
namespace Hydra.Sdk.Backend.Parameter
{
    public class RequestParamsIntegrity
    {
        public RequestParamsIntegrity(bool isIntegral, string errorMessage = null)
        {
            IsIntegral = isIntegral;
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
        public bool IsIntegral { get; }
    }
}
