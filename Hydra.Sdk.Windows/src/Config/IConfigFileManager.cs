using System.Threading.Tasks;

namespace Hydra.Sdk.Windows.Config
{
    /// <summary>
    /// Keeps the fireshield config and its category rule files in the SDK folder.
    /// </summary>
    internal interface IConfigFileManager
    {
        Task EnsureFileRules(string fireshieldPatch);

        string GetFireshieldConfigTemplate();

        void SaveFireshieldConfig(string config);

        bool FireshieldConfigExists();

        string GetFireshieldConfig();

        void DeleteFireshieldConfig();
    }
}
