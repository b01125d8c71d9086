/*
 * Contract for email and password sign-in that returns a FirebaseResponse, with an optional
 * caller-supplied error mapping.
 */
using System.Threading.Tasks;

namespace BrabeTia.FirebaseAuthentication
{
    public interface IAuthenticationService
    {
        Task<FirebaseResponse> LogOn(string email, string password, string applicationKey);
        Task<FirebaseResponse> LogOn(string email, string password, string applicationKey,
            IErrorProvider errorProvider);
    }
}
