using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The Windows half of the hardware list a machine code is made from.
/// </summary>
internal sealed partial class LicenseManager
{
	/// <summary>
	/// The processor ids and the size of the first fixed disk; the per-disk lists that
	/// validation also tries are made by GetHardwareInfoWindowsNetworkInfoCollection.
	/// </summary>
	private static string[] GetHardwareInfo3Windows()
	{
		List<string> cpuIds;
		List<Tuple<ulong, bool, string>> deviceSizes;
		LicenseManager.GetHardwareInfoWindowsManagementObjects(out cpuIds, out deviceSizes);
		List<string> list = new List<string>(cpuIds);
		Tuple<ulong, bool, string> disk = deviceSizes.FirstOrDefault((Tuple<ulong, bool, string> d) => !d.Item2);
		if (disk != null)
		{
			list.Add(LicenseManager.FormatSize(disk.Item1));
		}
		return list.ToArray();
	}
}
