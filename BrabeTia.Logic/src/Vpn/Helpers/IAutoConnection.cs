/*
 * Decides whether the VPN should connect automatically and publishes connection attempts through
 * the TryingConnect event, which carries a boolean.
 */
using BrabeTia.Logic.Common;
using System;

namespace BrabeTia.Logic.Vpn.Helpers
{
    public interface IAutoConnection
    {
        event EventHandler<EventArgs<bool>> TryingConnect;

        bool ShouldConnectAutomatically();

        void RaiseTryingConnect(bool canConnect);
    }
}
