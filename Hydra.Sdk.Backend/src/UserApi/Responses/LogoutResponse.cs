/*
 * Logout result with no fields beyond those of BaseResponse.
 */
namespace Backend.UserApi.Responses
{
    public class LogoutResponse : BaseResponse
    {

    }
}
