using System.Collections.Generic;
using System.Net.NetworkInformation;

public class MacFinder {

	/// <summary>
	/// The physical addresses of this machine's network interfaces, upper-case hex without
	/// separators; interfaces without an address are left out.
	/// </summary>
	public static string[] GetMacAddress() {
		List<string> macs = new List<string>();
		foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
			string mac = adapter.GetPhysicalAddress().ToString().ToUpper();
			if (mac != "") macs.Add(mac);
		}
		return macs.ToArray();
	}
}
