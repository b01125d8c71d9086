/*
 * Exception that carries a VpnError. No message is passed, so the base default message applies.
 */
using System;

namespace Hydra.Sdk.Vpn2.Service.ErrorHandling
{
    public class VpnException : Exception
    {
        public VpnException(VpnError error)
        {
            Error = error;
        }

        public VpnError Error { get; }
    }
}
