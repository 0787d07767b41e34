using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Base class for ethernet devices that keep a counter in the database.
/// </summary>
internal class EthernetConfigStore : ConnectorDriverBase<EthernetDeviceConnector>
{
	/// <summary>
	/// Coalesces bursts of counter writes into one database commit after 5000 ms without a new
	/// signal.
	/// </summary>
	private readonly DebounceHelper dbCounterSaveDebounce;
	private CustomConfig counterConfig;
	private readonly object counterLock = new object();

	/// <summary>
	/// Initializes a new instance of the <see cref="EthernetConfigStore" /> class.
	/// </summary>
	protected EthernetConfigStore()
	{
		dbCounterSaveDebounce = new DebounceHelper(DbCounterSaveDebounceOnElapsed, 5000);
	}

	private CustomConfig GetCounterConfig()
	{
		lock (counterLock)
		{
			return counterConfig ??
				   (counterConfig = CustomConfig.GetOrNew("BrimeRexSpeedSteak", string.Empty, "SteakCounter",
					   Connector.NetworkAddress + ":" + Connector.NetworkPort.ToString(), null, null,
					   "Lvlargjee123reghalting mtopood345DbG", false));
		}
	}

	/// <summary>
	/// Gets counter from the database.
	/// </summary>
	/// <returns>Counter.</returns>
	protected int ReadStoredValue()
	{
		int retVal;
		// If the stored text is missing or not an integer, TryParse leaves the counter at 0.
		int.TryParse(GetCounterConfig().GetStringData(), out retVal);

		return retVal;
	}

	/// <summary>
	/// Sets counter to the database.
	/// </summary>
	/// <param name="value">Value</param>
	protected void StoreValue(int value)
	{
		// The counter wraps to 0 once it passes 16777215 (2^24 - 1), so it never needs more than
		// 24 bits.
		if (value > 16777215)
		{
			value = 0;
		}

		GetCounterConfig().SetStringData(
			value.ToString(CultureInfo.InvariantCulture));

		// The value is only changed in memory here; the database write happens later, when the
		// debounce elapses.
		dbCounterSaveDebounce.Signal();
	}

	/// <summary>
	/// Commits the counter to the database.
	/// </summary>
	private void DbCounterSaveDebounceOnElapsed()
	{
		lock (counterLock)
		{
			// The cached config is committed and then dropped, so the next access reloads it from
			// the database.
			if(counterConfig !=null)
				counterConfig.CommitChanges();

			counterConfig = null;
		}
	}

	/// <summary>
	/// Converts item expiration period from DBMS to the format which is used by the driver.
	/// </summary>
	/// <param name="property">The property containing an expiration period.</param>
	/// <returns>An expiration period in the format which is used by the driver.</returns>
	protected static byte[] BuildExpirationBytes(
		ItemExpirationPeriodProperty property)
	{
		// Three zero bytes are returned when the property is null, the period is undefined or the
		// length is not positive.
		var retVal = new byte[3]; // If length is 0.
		if (property == null || property.PeriodType == ItemExpirationPeriodProperty.PeriodTypes.notSet ||
			property.PeriodLength <= 0)
		{
			return retVal;
		}

		// The first two bytes hold the length big-endian and the third byte holds the unit: 0x01
		// for days, 0x02 for months. Only the low 16 bits of the length are kept.
		if (property.PeriodType == ItemExpirationPeriodProperty.PeriodTypes.days)
		{
			retVal = new[] { (byte)(property.PeriodLength >> 8), (byte)(property.PeriodLength), (byte)(0x01) };
		}
		if (property.PeriodType == ItemExpirationPeriodProperty.PeriodTypes.weeks)
		{
			// Weeks are sent as days, e.g. 3 weeks gives 21, which becomes bytes 0x00 0x15 0x01.
			int shelfLifeInDays = property.PeriodLength * 7;
			retVal = new[] { (byte)(shelfLifeInDays >> 8), (byte)(shelfLifeInDays), (byte)(0x01) };
		}
		else if (property.PeriodType == ItemExpirationPeriodProperty.PeriodTypes.months)
		{
			retVal = new[] { (byte)(property.PeriodLength >> 8), (byte)(property.PeriodLength), (byte)(0x02) };
		}
		else if (property.PeriodType == ItemExpirationPeriodProperty.PeriodTypes.years)
		{
			// Years are sent as months, e.g. 2 years gives 24, which becomes bytes 0x00 0x18 0x02.
			int shelfLifeInMonths = property.PeriodLength * 12;
			retVal = new[] { (byte)(shelfLifeInMonths >> 8), (byte)(shelfLifeInMonths), (byte)(0x02) };
		}

		return retVal;
	}

	/// <summary>
	/// Deletes the stored counter of the device before deleting the device.
	/// </summary>
	public override void Delete(ConnectParametersCollection parameters)
	{
		string ipAddress = (string) parameters[ConnectParameters.NetworkAddress];
		int port = (int) parameters[ConnectParameters.NetworkPort];
		// The lookup uses the same address:port key as GetCounterConfig, so the device's stored
		// counter rows are removed before the device itself is deleted.
		foreach (CustomConfig item in CustomConfig.Get("BrimeRexSpeedSteak", string.Empty, "SteakCounter",
			ipAddress + ":" + port.ToString(), null, null, true))
		{
			CustomConfig.Delete(item.Id);
		}
		
		base.Delete(parameters);
	}
}
