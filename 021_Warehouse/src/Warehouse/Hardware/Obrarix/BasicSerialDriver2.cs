/*
 * Registers an add-in driver under the drivers extension path. It supplies default settings (19200
 * baud, code page 1251, printing on) and two firmware variants of one device model; all other
 * behaviour comes from PlainDriverBase.
 */
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	sealed class BasicSerialDriver2 : PlainDriverBase, IAddinDriver
	{
		public override SerializableDictionary<string, object> GetAttributes() {
			var dictionary = new SerializableDictionary<string, object>();
			dictionary.Add("AllowPreferencesChanges", true);
			dictionary.Add("RestartConnectionOnError", true);
			dictionary.Add("BaudRate", 19200);
			dictionary.Add("UsePrinting", true);
			dictionary.Add("CustomEncodingPage", 1251);
			return dictionary;
		}

		public override DeviceInfo[] GetSupportedDevices() {
			return new DeviceInfo[]
			{
				new DeviceInfo("MI-S45T", "v.1.02.5G.fiscal.Srpski"),
				new DeviceInfo("MI-S45T", "v.1.02.S.fiscal.Srpski")
			};
		}
	}
}
