/*
 * Launch runs asynchronously, optionally with logs, and yields connect parameters; a storage path
 * is also exposed.
 */
using System.Threading.Tasks;

namespace WindowsService.Foundation.ExtProc.Hydra
{
    internal interface IHydraLauncher
    {
        Task<MelraDorConnectParameters> Launch(bool enableHydraLogs);

        string GetIsolatedStoragePath();
    }
}
