using System;
using System.Threading.Tasks;

namespace Hydra.Sdk.Windows.Services
{
    /// <summary>
    /// Watches the machine's connection to the backend.
    /// </summary>
    public interface INetworkService
    {
        event EventHandler ConnectionStarted;

        event EventHandler ConnectionStopped;

        event EventHandler NetworkChanged;

        void StopService();

        void StartService();

        Task StartServiceDelayed();
    }
}
