namespace Hydra.Sdk.Windows.Enum
{
    /// <summary>
    /// What the engine does with the domains of a fireshield category; Value is written as the
    /// category's "type".
    /// </summary>
    public class FireshieldCategoryType : Enumeration
    {
        public static readonly FireshieldCategoryType Vpn = new FireshieldCategoryType("Vpn", "vpn");

        public static readonly FireshieldCategoryType Bypass = new FireshieldCategoryType("Bypass", "bypass");

        public static readonly FireshieldCategoryType Block = new FireshieldCategoryType("Block", "block");

        private FireshieldCategoryType(string name, string value) : base(name, value)
        {
        }
    }
}
