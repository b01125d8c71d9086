using System.ComponentModel;

namespace Hydra.Sdk.Backend.Misc
{
    /// <summary>
    /// Types of devices when logging in
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// The description text, not the member name, is the value read by GetDescription; renaming
        /// a member leaves it unchanged.
        /// </summary>
        [Description("none")]
        None = 0,
        [Description("mobile")]
        Mobile = 1,
        [Description("windows-exe")]
        WindowsExe = 2
    }
}
