/*
 * Holds an assigned server's address and country as a value compared on both fields.
 */
namespace Hydra.Sdk.Windows.Misc
{
    /// <summary>
    /// The server a provide assigned, with its country.
    /// </summary>
    public class CurrentServerInfo
    {
        public CurrentServerInfo(string ip, string country)
        {
            Ip = ip;
            Country = country;
        }

        public string Ip { get; }

        public string Country { get; }

        public override bool Equals(object obj)
        {
            return obj is CurrentServerInfo other && other.Ip == Ip && other.Country == Country;
        }

        public override int GetHashCode()
        {
            // Null fields hash like the empty string, so infos that are equal under Equals always
            // hash alike.
            return (Ip ?? string.Empty).GetHashCode() ^ (Country ?? string.Empty).GetHashCode();
        }
    }
}
