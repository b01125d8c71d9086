/*
 * Firewall contract: initialize, refresh rules, report activity, and signal critical module
 * activation.
 */
using System;

namespace WindowsService.Foundation.Firewall
{
    internal interface IFirewall
    {
        event EventHandler CriticalModuleActivated;

        bool IsActive { get; }

        void UpdateRules();
        void Initialize();
    }
}
