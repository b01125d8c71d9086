using System.Configuration;

namespace BrabeTia.Logic.Properties
{
    /// <summary>
    /// The user's settings, kept in user.config between runs and written by <see cref="ApplicationSettingsBase.Save"/>.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// JSON object of the backend access token per carrier id.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("{}")]
        public string CarrierAccessTokens
        {
            get => (string)this[nameof(CarrierAccessTokens)];
            set => this[nameof(CarrierAccessTokens)] = value;
        }

        /// <summary>
        /// Code of the country last connected to; empty when none.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastConnectedCountry
        {
            get => (string)this[nameof(LastConnectedCountry)];
            set => this[nameof(LastConnectedCountry)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastConnectedCountryCarrier
        {
            get => (string)this[nameof(LastConnectedCountryCarrier)];
            set => this[nameof(LastConnectedCountryCarrier)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastConnectedCountryToken
        {
            get => (string)this[nameof(LastConnectedCountryToken)];
            set => this[nameof(LastConnectedCountryToken)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastConnectedCountryServers
        {
            get => (int)this[nameof(LastConnectedCountryServers)];
            set => this[nameof(LastConnectedCountryServers)] = value;
        }

        /// <summary>
        /// Connect automatically on open Wi-Fi networks.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PublicWifi
        {
            get => (bool)this[nameof(PublicWifi)];
            set => this[nameof(PublicWifi)] = value;
        }

        /// <summary>
        /// Connect automatically on secured Wi-Fi networks.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PrivateWifi
        {
            get => (bool)this[nameof(PrivateWifi)];
            set => this[nameof(PrivateWifi)] = value;
        }

        /// <summary>
        /// Connect automatically on networks other than Wi-Fi (e.g. Ethernet).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OtherNetworks
        {
            get => (bool)this[nameof(OtherNetworks)];
            set => this[nameof(OtherNetworks)] = value;
        }

        /// <summary>
        /// The id of this device, created on first use; empty until then.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DeviceId
        {
            get => (string)this[nameof(DeviceId)];
            set => this[nameof(DeviceId)] = value;
        }
    }
}
