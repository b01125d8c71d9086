using System.Collections.Generic;
using Hydra.Sdk.Windows.Enum;

namespace Hydra.Sdk.Windows.Services
{
    /// <summary>
    /// Reads and edits the stored fireshield config: categories, their domain rules, services,
    /// the alert page and the on/off switch.
    /// </summary>
    public interface IFireshieldService
    {
        string GetFireshieldConfig();

        void ReplaceFireshieldConfig(string newFireshieldConfig);

        void EnsureFireshieldConfig();

        void EnsureCategory(string categoryName, FireshieldCategoryType fireshieldCategoryType);

        void RemoveCategory(string categoryName);

        void EnsureCategoryRules(string categoryName, IList<string> categoryRules);

        void RemoveCategoryRules(string categoryName);

        void AddService(string serviceDatabaseName);

        void RemoveService(string serviceDatabaseName);

        void EnableFireshield(bool enabled);

        void ConfigureAlertPage(string domain, string path);

        void DeleteFireshieldConfig();
    }
}
