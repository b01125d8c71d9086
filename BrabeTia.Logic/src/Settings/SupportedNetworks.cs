/*
 * Exposes the three auto-connect choices as read-write properties over the shared user settings.
 * Each setter stores the value and saves at once, so a change survives a restart with no later
 * save call. Getters read the live setting, which defaults to public Wi-Fi on and the other two
 * off.
 */
using BrabeTia.Logic.Vpn.Networks;

namespace BrabeTia.Logic.Settings
{
    /// <summary>
    /// The network kinds the user lets the client connect on automatically, kept in the user settings.
    /// </summary>
    public class SupportedNetworks : ISupportedNetworks
    {
        public bool PublicWifi
        {
            get => Properties.Settings.Default.PublicWifi;
            set
            {
                Properties.Settings.Default.PublicWifi = value;
                // Save writes every user setting held by Default, not only this one.
                Properties.Settings.Default.Save();
            }
        }

        public bool PrivateWifi
        {
            get => Properties.Settings.Default.PrivateWifi;
            set
            {
                Properties.Settings.Default.PrivateWifi = value;
                Properties.Settings.Default.Save();
            }
        }

        public bool OtherNetworks
        {
            get => Properties.Settings.Default.OtherNetworks;
            set
            {
                Properties.Settings.Default.OtherNetworks = value;
                Properties.Settings.Default.Save();
            }
        }
    }
}
