using System;
using BrabeTia.Logic.Vpn.Countries;
using BrabeTia.Logic.Vpn.Traffic;
using BrabeTia.Logic.Vpn.VpnState;

namespace BrabeTia.Logic.Vpn
{
    /// <summary>
    /// One object for the VPN service, the countries and the state and traffic mediators.
    /// </summary>
    public interface IVpnServicesProxy : IVpnService, IVpnCountriesParser, IVpnCountriesStorage, IVpnStateMediator, IVpnTrafficMediator
    {
        event EventHandler LogOffSuccessfulEvent;
    }
}
