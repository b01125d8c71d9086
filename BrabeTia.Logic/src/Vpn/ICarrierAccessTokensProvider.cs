using System.Collections.Specialized;

namespace BrabeTia.Logic.Vpn
{
    public interface ICarrierAccessTokensProvider
    {
        /// <summary>
        /// The backend access token of each carrier signed in to, keyed by carrier id.
        /// </summary>
        ListDictionary CarrierAccessTokens { get; set; }
    }
}
