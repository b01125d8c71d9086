using System.Configuration;

namespace BrabeTia.Logic.Configuration
{
    /// <summary>
    /// A Firebase application: its API key and the storage bucket that keeps its users' project lists.
    /// </summary>
    public class FirebaseApplicationConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("key", IsRequired = true, IsKey = true)]
        public string Key => (string)this["key"];

        [ConfigurationProperty("storageBucket", IsRequired = true)]
        public string StorageBucket => (string)this["storageBucket"];
    }
}
