using System.Configuration;

namespace BrabeTia.Logic.Configuration
{
    /// <summary>
    /// The Firebase applications e-mail sign-in tries, from the host application's config file:
    /// <code>
    /// &lt;configSections&gt;
    ///   &lt;section name="firebaseConfiguration" type="BrabeTia.Logic.Configuration.FirebaseConfiguration, BrabeTia.Logic" /&gt;
    /// &lt;/configSections&gt;
    /// &lt;firebaseConfiguration&gt;
    ///   &lt;firebaseApplications&gt;
    ///     &lt;add key="API_KEY" storageBucket="BUCKET" /&gt;
    ///   &lt;/firebaseApplications&gt;
    /// &lt;/firebaseConfiguration&gt;
    /// </code>
    /// </summary>
    public class FirebaseConfiguration : ConfigurationSection
    {
        public const string SectionName = "firebaseConfiguration";

        /// <summary>
        /// Null when the config file has no such section.
        /// </summary>
        public static FirebaseConfiguration FirebaseConfig => (FirebaseConfiguration)ConfigurationManager.GetSection(SectionName);

        [ConfigurationProperty("firebaseApplications")]
        public FirebaseApplicationsCollection FirebaseApplications => (FirebaseApplicationsCollection)this["firebaseApplications"];
    }
}
