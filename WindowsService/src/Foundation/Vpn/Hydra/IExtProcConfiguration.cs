/*
 * Tool directories for 32 and 64 bits, plus a keyed storage directory getter.
 */
namespace WindowsService.Foundation.Vpn.Hydra
{
    internal interface IExtProcConfiguration
    {
        string Tools32Directory { get; }
        string Tools64Directory { get; }

        string GetOrCreateIsolatedStorageDirectory(string key);
    }
}
