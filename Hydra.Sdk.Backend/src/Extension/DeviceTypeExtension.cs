/*
 * Reads the Description attribute text of a DeviceType value through reflection; for example,
 * Mobile gives "mobile" and WindowsExe gives "windows-exe".
 */
using System.Linq;
using Hydra.Sdk.Backend.Misc;

namespace Hydra.Sdk.Backend.Extension
{
    public static class DeviceTypeExtension
    {
        public static string GetDescription(this DeviceType deviceType)
        {
            var type = typeof (DeviceType);
            var memberInfos = type.GetMember(deviceType.ToString());
            // An undefined value such as (DeviceType)7 stringifies to "7", which names no member,
            // so an empty string comes back.
            if (memberInfos.Length == 0)
                return string.Empty;
            var attributes = memberInfos[0]
                .GetCustomAttributes(typeof (System.ComponentModel.DescriptionAttribute), false)
                .Cast<System.ComponentModel.DescriptionAttribute>().ToArray();

            return attributes.Length == 0 ? string.Empty : attributes[0].Description;
        }
    }
}
