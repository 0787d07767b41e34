using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
	/// <summary>
	/// A driver registered at /Warehouse/Business/Drivers, read from one instance of it: the models
	/// it lists, its settings, its commands and the purposes its interfaces serve.
	/// </summary>
	public class DriverInfo
	{
		public Type DriverType { get; }

		public DeviceInfo [] SupportedDevices { get; }

		public SerializableDictionary<string, object> Attributes { get; }

		public HashSet<DeviceCommands> SupportedCommands { get; }

		/// <summary>The connector the driver reaches its device through (the T of DriverBase&lt;T&gt; or ElectronicScaleBase&lt;T&gt;), or null.</summary>
		public Type ConnectorType { get; }

		public DevicePurpose Purposes { get; }

		public bool IsElectronicScaleMeasuringDriver => typeof (IElectronicScaleController).IsAssignableFrom (DriverType) && SupportedCommands.Contains (DeviceCommands.GetWeight);

		public bool IsElectronicScaleProgrammingDriver => SupportedCommands.Contains (DeviceCommands.SetItemInScale);

		public bool IsAccessControllerDriver => typeof (IAccessController).IsAssignableFrom (DriverType);

		public string Name => DriverType.Name;

		private DriverInfo (IAddinDriver driver)
		{
			DriverType = driver.GetType ();
			SupportedDevices = driver.GetSupportedDevices ();
			Attributes = driver.GetAttributes ();
			SupportedCommands = (driver as IConnectableDevice)?.SupportedCommands ?? new HashSet<DeviceCommands> ();
			for (Type type = DriverType; type != null && ConnectorType == null; type = type.BaseType)
				if (type.IsGenericType && typeof (DeviceConnector).IsAssignableFrom (type.GetGenericArguments () [0]))
					ConnectorType = type.GetGenericArguments () [0];

			var purposes = new Dictionary<Type, DevicePurpose> {
				{ typeof (ICashReceiptPrinterController), DevicePurpose.CashReceiptPrinter | DevicePurpose.CustomerOrderPrinter },
				{ typeof (ISalesDataController), DevicePurpose.SalesDataController },
				{ typeof (IKitchenPrinterController), DevicePurpose.KitchenPrinter | DevicePurpose.CustomerOrderPrinter },
				{ typeof (IExternalDisplayController), DevicePurpose.ExternalDisplay },
				{ typeof (IElectronicScaleController), DevicePurpose.ElectronicScale }
			};
			foreach (var purpose in purposes.Where (p => p.Key.IsAssignableFrom (DriverType)))
				Purposes |= purpose.Value;
		}

		private static List<DriverInfo> all;

		/// <summary>
		/// The drivers the add-in host holds; one whose models or settings cannot be read (a hidden
		/// name, a missing resource) is logged and left out.
		/// </summary>
		public static IReadOnlyList<DriverInfo> GetAll ()
		{
			if (all != null)
				return all;
			var drivers = new List<DriverInfo> ();
			if (!AddinManager.IsInitialized)
				return drivers;
			foreach (TypeExtensionNode node in AddinManager.GetExtensionNodes ("/Warehouse/Business/Drivers"))
				try {
					var driver = (IAddinDriver) node.CreateInstance ();
					// read, the driver goes (a licensed one leaves the licence consumers)
					using (driver as IDisposable)
						drivers.Add (new DriverInfo (driver));
				} catch (Exception ex) {
					ErrorHandling.LogException (ex);
				}
			return all = drivers;
		}

		public static DriverInfo GetByType (string typeName)
		{
			return GetAll ().FirstOrDefault (d => d.DriverType.FullName == typeName);
		}
	}
}
