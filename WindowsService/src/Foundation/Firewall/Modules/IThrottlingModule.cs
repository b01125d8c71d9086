/*
 * Firewall module that holds SpeedLimit values per process name and for flow control, with enable
 * switches and a Configure step. The SpeedLimit alias pins the name to the Rules type even with
 * the Hydra config namespace imported.
 */
using Hydra.Sdk.Windows.Config;
using SpeedLimit = WindowsService.Foundation.Firewall.Rules.SpeedLimit;

namespace WindowsService.Foundation.Firewall.Modules
{
    internal interface IThrottlingModule : IFirewallModule
    {
        bool IsEnabled { get; }
        SpeedLimit AddProcess(string processName, SpeedLimit speedLimit);
        void SetFlowControlLimits(SpeedLimit speedLimit);
        void ClearFlowControlLimits(SpeedLimit speedLimit);
        SpeedLimit FindProcessControlHandle(string processName);
        void RemoveProcess(string processName);
        void RemoveAll();

        void Enable();
        void Disable();
        void Configure(ThrottlingConfiguration config);
    }
}
