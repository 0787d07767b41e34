using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business.Devices;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A device the program works with: its driver (a type registered at /Warehouse/Business/Drivers),
	/// the model, the purposes the device manager connects it for and the settings the driver is
	/// connected with. Kept in the database for the workstation the devices are attached to, one
	/// customconfig row a device (category "Devices").
	/// </summary>
	public class Device : XmlEntityBase<Device>
	{
		private static readonly Device instance = new Device ();
		private static readonly object cacheLock = new object ();
		private static readonly object writeLock = new object ();
		private static Device [] entityCache;
		private static System.DateTime? nextCacheRefresh;
		private static Data.DataProvider cacheProvider;
		private static long? lastWorkstationId;

		protected override string DatabaseCategory => "Devices";

		protected override bool WorkstationSpecific => true;

		protected override long? LastDatabaseWorkstationId { get => lastWorkstationId; set => lastWorkstationId = value; }

		protected override Device [] EntityCache
		{
			// the devices of another database are read again
			get { lock (cacheLock) return cacheProvider == BusinessDomain.DataAccessProvider ? GetEntityCache (entityCache, nextCacheRefresh) : null; }
			set { lock (cacheLock) { entityCache = value; nextCacheRefresh = GetNextCacheRefresh (100000); cacheProvider = BusinessDomain.DataAccessProvider; } }
		}

		protected override object WriteLock => writeLock;

		public string Name { get; set; } = string.Empty;

		/// <summary>The driver's full type name.</summary>
		public string Driver { get; set; }

		public string Manufacturer { get; set; }

		public string Model { get; set; }

		public DevicePurpose Purpose { get; set; }

		public bool Enabled { get; set; } = true;

		/// <summary>A scale whose weight an item's quantity is measured with.</summary>
		public bool MeasureWeight { get; set; }

		/// <summary>The text a receipt printer prints above a receipt, with its size markup.</summary>
		public string HeaderText { get; set; }

		/// <summary>The text a receipt printer prints below a receipt, with its size markup.</summary>
		public string FooterText { get; set; }

		public bool DoubleTextWidth { get; set; }

		public bool DoubleTextHeight { get; set; }

		/// <summary>A receipt printer prints the date and time under a receipt's title.</summary>
		public bool PrintDateAndTime { get; set; }

		[JsonIgnore]
		public string LogicalAddress
		{
			get => Parameters.TryGetValue (ConnectParameters.DeviceLogicalAddress, out object address) ? address as string : null;
			set => Parameters [ConnectParameters.DeviceLogicalAddress] = value;
		}

		public Dictionary<ConnectParameters, object> Parameters { get; set; } = new Dictionary<ConnectParameters, object> ();

		[JsonIgnore]
		public DriverInfo DriverInfo => DriverInfo.GetByType (Driver);

		/// <summary>Enabled, and its driver is here to connect it.</summary>
		[JsonIgnore]
		public bool IsActive => Enabled && DriverInfo != null;

		public ConnectParametersCollection GetParameters ()
		{
			var parameters = new ConnectParametersCollection ();
			foreach (var parameter in Parameters)
				parameters [parameter.Key] = parameter.Value is long number && number >= int.MinValue && number <= int.MaxValue ? (int) number : parameter.Value;
			return parameters;
		}

		public override object Clone ()
		{
			var clone = (Device) base.Clone ();
			clone.Parameters = new Dictionary<ConnectParameters, object> (Parameters);
			return clone;
		}

		public static IEnumerable<Device> GetAll ()
		{
			return instance.GetAllEntities (true);
		}

		public static Device GetById (long id)
		{
			return GetAll ().FirstOrDefault (d => d.id == id);
		}

		/// <summary>The first enabled device that signs the sales data, or null.</summary>
		public static Device GetDefaultSalesDataController ()
		{
			return GetAll ().FirstOrDefault (d => d.IsActive && (d.Purpose & DevicePurpose.SalesDataController) != 0);
		}

		/// <summary>Deletes the device; its driver first removes what it keeps for it.</summary>
		public static void Delete (long id)
		{
			Device device = GetById (id);
			try {
				if (device?.DriverInfo != null && Activator.CreateInstance (device.DriverInfo.DriverType, true) is DriverBase driver)
					driver.Delete (device.GetParameters ());
			} catch (Exception ex) {
				ErrorHandling.LogException (ex, null, Warehouse.Data.ErrorSeverity.Warning);
			}
			instance.DeleteEntity (id);
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}
