namespace Hydra.Sdk.Windows.Enum
{
    /// <summary>
    /// Why a connect attempt did not start the tunnel.
    /// </summary>
    public enum ServiceError
    {
        UnknownProblem,
        AlreadyConnected,
        PreviousConnectionNotFinished,
        TokenRejected,
        ApiRequestFailure,
        ServiceTcpClientNotConnected,
        ServerNotFound,
        NotLogged
    }
}
