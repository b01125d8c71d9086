namespace Backend.UserApi.Model.Enums
{
    // ReSharper disable InconsistentNaming

    /// <summary>
    /// Error specifics.
    /// </summary>
    public enum ResponseResult
    {
        /// <summary>
        /// Zero is the default before any result is set, distinct from Ok.
        /// </summary>
        None = 0,
        Ok = 1,
        NotAuthorized = 2,
        DevicesExceeded = 3,
        SessionsExceeded = 4,
        NotResponding = 5,
        ServerUnavailable = 6,
        UserSuspended = 7,
        TrafficExceeded = 8,
        InternalServerError = 9,
        OAuthError = 10,
        Invalid = 11,
        NotFound = 12,
        TooManyRequests = 13,
        InvalidResponse = 14,
        /// <summary>
        /// Set by the SDK when a connect attempt failed for a reason no reply told.
        /// </summary>
        Unknown = 15
    }
}
