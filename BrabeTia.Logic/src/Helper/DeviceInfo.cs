using System;

namespace BrabeTia.Logic.Helper
{
    public static class DeviceInfo
    {
        /// <summary>
        /// The id of this device: created once and kept in the user settings, so it stays the same
        /// across runs.
        /// </summary>
        public static string DeviceId
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.DeviceId))
                {
                    Properties.Settings.Default.DeviceId = Guid.NewGuid().ToString("N");
                    Properties.Settings.Default.Save();
                }

                return Properties.Settings.Default.DeviceId;
            }
        }
    }
}
