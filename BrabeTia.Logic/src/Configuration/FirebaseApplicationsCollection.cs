/*
 * Lets the configuration system build and index the firebaseApplications entries. Each entry is
 * created empty, filled from its attributes, and then keyed by its API key.
 */
using System.Configuration;

namespace BrabeTia.Logic.Configuration
{
    /// <summary>
    /// The Firebase applications of <see cref="FirebaseConfiguration"/>, one per API key.
    /// </summary>
    [ConfigurationCollection(typeof(FirebaseApplicationConfigurationElement))]
    public class FirebaseApplicationsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FirebaseApplicationConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The cast holds because CreateNewElement is the only source of elements here; Key is
            // required, so every entry has one.
            return ((FirebaseApplicationConfigurationElement)element).Key;
        }
    }
}
