// Stands for the sign-in service's store: the Firebase applications (API key and storage bucket), each
// with its accounts (e-mail, password, local id) and the projects (backend carrier ids) kept for each
// account in the application's bucket, read from sign-in-data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace FirebaseStandIn
{
    public class SignInData
    {
        public List<ApplicationData> Applications { get; set; }

        public static SignInData Load(string path)
        {
            return JsonConvert.DeserializeObject<SignInData>(File.ReadAllText(path));
        }

        public ApplicationData FindApplication(string apiKey)
        {
            return Applications.FirstOrDefault(application => application.ApiKey == apiKey);
        }

        public ApplicationData FindBucket(string storageBucket)
        {
            return Applications.FirstOrDefault(application => application.StorageBucket == storageBucket);
        }
    }

    public class ApplicationData
    {
        public string ApiKey { get; set; }
        public string StorageBucket { get; set; }
        public List<AccountData> Accounts { get; set; }

        /// <summary>
        /// E-mail addresses match whatever their case.
        /// </summary>
        public AccountData FindAccount(string email)
        {
            return Accounts.FirstOrDefault(account => string.Equals(account.Email, email, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class AccountData
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string LocalId { get; set; }

        /// <summary>
        /// Carrier ids of the VPN backend the account may sign in to.
        /// </summary>
        public List<string> Projects { get; set; }
    }
}
