/*
 * Carries a login result, with numeric fields kept as strings. ToString prints one aligned line
 * per field, including the access token.
 */
using Backend.UserApi.Responses;

namespace Hydra.Sdk.Backend.Response
{
    public class PostLoginResponse : BaseResponse
    {
        public string AccessToken { get; set; }
        public string Name { get; set; }
        public string DevicesLimit { get; set; }
        public string ActivatedDevices { get; set; }
        public string ActiveSessions { get; set; }
        public string SessionsLimit { get; set; }
        public string UserId { get; set; }

        public override string ToString()
        {
            // Verbatim interpolated string, so the leading newline and the indentation are part of
            // the output.
            return
            $@"
                     AccessToken        = {AccessToken}
                     Name               = {Name}
                     DevicesLimit       = {DevicesLimit}
                     ActivatedDevices   = {ActivatedDevices}
                     ActiveSessions     = {ActiveSessions}
                     SessionsLimit      = {SessionsLimit}
                     UserId             = {UserId}";
        }
    }
}
