/*
 * Keeps carrier access tokens in a ListDictionary that is read lazily from a JSON string in
 * application settings. Assigning a new dictionary serializes it back to JSON, saves the settings
 * and then replaces the cache.
 */
using System.Collections.Specialized;
using BrabeTia.Logic.Vpn;
using Newtonsoft.Json;

namespace BrabeTia.Logic.Settings
{
    public class CarrierAccessTokensProvider : ICarrierAccessTokensProvider
    {
        private ListDictionary carrierAccessTokens;

        public ListDictionary CarrierAccessTokens
        {
            get
            {
                if (carrierAccessTokens == null)
                {
                    // This runs only on the first read. If deserializing gives null, for example
                    // when the stored JSON is "null", it falls back to an empty dictionary, so the
                    // getter hands out an empty dictionary instead of null.
                    carrierAccessTokens = JsonConvert.DeserializeObject<ListDictionary>(Properties.Settings.Default.CarrierAccessTokens) ?? new ListDictionary();
                }
                
                return carrierAccessTokens;
            }
            set
            {
                var json = JsonConvert.SerializeObject(value);
                Properties.Settings.Default.CarrierAccessTokens = json;
                Properties.Settings.Default.Save();
                // The cache is replaced only after Save returns.
                carrierAccessTokens = value;
            }
        }
    }
}
