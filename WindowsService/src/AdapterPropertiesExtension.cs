/*
 * Extension methods that change an adapter's DNS servers or IP connection metric through the WMI
 * Win32_NetworkAdapterConfiguration class. Both scan every configuration instance and act on those
 * that are IP-enabled and whose MAC address, with colons removed, equals the interface's physical
 * address string. Each matching instance gets the change, and no match means nothing is changed.
 */
using System.Management;
using System.Net.NetworkInformation;

namespace WindowsService
{
	internal static class AdapterPropertiesExtension
	{
		public static void SetDns(this NetworkInterface networkInterface, string dns)
		{
			var physicalAddress = networkInterface.GetPhysicalAddress().ToString();
			using (var networkConfigMng = new ManagementClass("Win32_NetworkAdapterConfiguration"))
			{
				var adapters = networkConfigMng.GetInstances();
				foreach (ManagementObject adapter in adapters)
				{
					// The comparison is ordinal, so a match depends on the WMI MAC string and
					// PhysicalAddress.ToString using the same letter case.
					if ((bool)adapter["IPEnabled"] && ((string)adapter["MACAddress"]).Replace(":", string.Empty) == physicalAddress)
					{
						var newDns = adapter.GetMethodParameters("SetDNSServerSearchOrder");
						newDns["DNSServerSearchOrder"] = dns.Split(',');
						adapter.InvokeMethod("SetDNSServerSearchOrder", newDns, null);
					}
				}
			}
		}

		public static void SetMetric(this NetworkInterface networkInterface, int metric)
		{
			var physicalAddress = networkInterface.GetPhysicalAddress().ToString();
			using (var networkConfigMng = new ManagementClass("Win32_NetworkAdapterConfiguration"))
			{
				var adapters = networkConfigMng.GetInstances();
				foreach (ManagementObject adapter in adapters)
				{
					if ((bool)adapter["IPEnabled"] && ((string)adapter["MACAddress"]).Replace(":", string.Empty) == physicalAddress)
					{
						var newMetric = adapter.GetMethodParameters("SetIPConnectionMetric");
						newMetric["IPConnectionMetric"] = metric;
						adapter.InvokeMethod("SetIPConnectionMetric", newMetric, null);
					}
				}
			}
		}
	}
}
