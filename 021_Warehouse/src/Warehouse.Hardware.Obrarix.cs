/*
 * Provides plug-in device drivers registered under a single add-in extension path, plus a base for
 * forms laid out from embedded XML. The scale driver collects items into a temporary delimited
 * file. SetItemInScale writes a header row on first use and then one row per item, and
 * SettingItemsInScaleFinished finds the scale by its IPv4 address through a native SDK, uploads
 * the file, waits for the upload and deletes the file so the next batch starts over. Three serial
 * drivers set port, baud rate, password, encoding and line widths in Connect only while not yet
 * connected, then call the base Connect. Some of them also change their command sets or how
 * payments are encoded.
 */
using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Scale driver that needs no stream connector of its own. Every transfer goes through the native
/// SDK, so SDK setup runs in Connect and teardown runs in Disconnect.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class AclasFiscalDriver : ConnectorDriverBase<EmptyDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// IPv4 address taken from the connect parameters. It is parsed only when the batch is
	/// uploaded, so an address in the wrong form fails at upload time, not at connect time.
	/// </summary>
	private string scaleAddress;
	/// <summary>
	/// Path of the pending batch file, or null when no batch is open. A null value makes the next
	/// SetItemInScale create a new file and write the header row first.
	/// </summary>
	private string dataFilePath;
	/// <summary>
	/// Lazily built cache for SupportedCommands.
	/// </summary>
	private HashSet<DeviceCommands> supportedCommands;

	#region Native methods
	/// <summary>
	/// Must run before any other SDK call. Connect passes null as the user data.
	/// </summary>
	[DllImport("AclasSDK.dll", EntryPoint = "AclasSDK_Initialize")]
	public static extern bool AclasSDK_Initialize(Pointer userData);

	[DllImport("AclasSDK.dll", EntryPoint = "AclasSDK_Finalize")]
	public static extern void AclasSDK_Finalize();

	/// <summary>
	/// Fills info with the type, id and port of the device at the given numeric IPv4 address.
	/// SettingItemsInScaleFinished passes zero for both port and protocol.
	/// </summary>
	[DllImport("AclasSDK.dll", EntryPoint = "AclasSDK_GetDevicesInfo", CharSet = CharSet.Ansi)]
	public static extern bool AclasSDK_GetDevicesInfo(uint address, uint port, uint protocol, ref DevicesInfo info);

	/// <summary>
	/// Starts an upload of the named file and returns a task handle. The callback can be called
	/// from native code while the task is running.
	/// </summary>
	[DllImport("AclasSDK.dll", EntryPoint = "AclasSDK_ExecTaskA")]
	public static extern IntPtr AclasSDK_ExecTaskA(uint deviceId, uint port, uint deviceTypeId, uint taskType, uint dataType, string fileName, TaskCallback callback, Pointer userData);

	[DllImport("AclasSDK.dll", EntryPoint = "AclasSDK_WaitForTask")]
	public static extern void AclasSDK_WaitForTask(IntPtr task);

	/// <summary>
	/// StdCall signature for the progress callback. The delegate instance must stay reachable until
	/// the task ends.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void TaskCallback(uint status, uint index, uint total, IntPtr userData);

	/// <summary>
	/// Pack=1 with sequential layout makes the managed fields line up byte for byte with the native
	/// structure, so every field must keep its order and size. Only the first three fields are
	/// read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct DevicesInfo
	{
		public uint DeviceTypeId;

		public uint DeviceId;

		public uint PortNumber;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
		public byte[] Reserved1;

		public uint Reserved2;

		public uint Reserved3;

		public byte Reserved4;

		public byte Reserved5;

		public byte Reserved6;

		public ulong Reserved7;

		public long Reserved8;

		public uint Reserved9;

		public uint Reserved10;

		public ushort Reserved11;

		public ushort Reserved12;

		public ushort Reserved13;

		public ushort Reserved14;

		public ushort Reserved15;

		public ushort Reserved16;

		public ushort Reserved17;

		public ushort Reserved18;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=12)]
		public byte[] Reserved19;

		public byte Reserved20;

		public byte Reserved21;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
		public byte[] Reserved22;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
		public byte[] Reserved23;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst=155)]
		public byte[] Reserved24;
	}
	#endregion

	public AclasFiscalDriver()
	{
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{ new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442647808)), new DeviceInfo(StringDecoder.GetString(442647788), StringDecoder.GetString(442647858)), new DeviceInfo(StringDecoder.GetString(442647788), StringDecoder.GetString(442647852)) };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442647688), true);
		attributes.Add(StringDecoder.GetString(442647715), StringDecoder.GetString(442647873));
		return attributes;
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get 
		{
			// Built once from the base set with CommTest added, and the same set is returned on
			// later calls.
			return this.supportedCommands ?? (this.supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands) { DeviceCommands.CommTest });
		}
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Settings and SDK setup apply only to a first connect, so calling Connect again on a live
		// connection does not initialise the SDK twice.
		if (!base.Connector.IsConnected)
		{
			this.scaleAddress = (string)parameters[ConnectParameters.Address];
			base.Connector.ReadTimeout = 10000;
			// Code page 1200 is UTF-16 little-endian.
			base.SetEncoding(1200);
			AclasSDK_Initialize(null);
		}
		base.Connect(parameters);
	}

	public override void Disconnect()
	{
		// Teardown runs on every call, including when Connect never initialised the SDK.
		AclasSDK_Finalize();
		base.Disconnect();
	}

	public override void SetItemInScale(string barcode, string name, double price, string date, string sku, ItemExpirationPeriodProperty expirationProperty)
	{
		try
		{
			// The header row is written only once per batch file, before the first item row.
			if (this.dataFilePath == null)
			{
				this.dataFilePath = Path.GetTempFileName();
				this.WriteRecord(new string[] { StringDecoder.GetString(442648030), StringDecoder.GetString(442648007), StringDecoder.GetString(442648054), StringDecoder.GetString(442648033), StringDecoder.GetString(442647959), StringDecoder.GetString(442647963), StringDecoder.GetString(442647951), StringDecoder.GetString(442647987), StringDecoder.GetString(442647975), StringDecoder.GetString(442648148), StringDecoder.GetString(442648135), StringDecoder.GetString(442648178), StringDecoder.GetString(442648161), StringDecoder.GetString(442648080), StringDecoder.GetString(442648067), StringDecoder.GetString(442648127), StringDecoder.GetString(442648111), StringDecoder.GetString(442648281), StringDecoder.GetString(442648309), StringDecoder.GetString(442648288), StringDecoder.GetString(442648211), StringDecoder.GetString(442648205), StringDecoder.GetString(442648248), StringDecoder.GetString(442648238), StringDecoder.GetString(442648412), StringDecoder.GetString(442648386), StringDecoder.GetString(442648432), StringDecoder.GetString(442648422), StringDecoder.GetString(442648340), StringDecoder.GetString(442648346), StringDecoder.GetString(442648328), StringDecoder.GetString(442648377), StringDecoder.GetString(442648532), StringDecoder.GetString(442648519), StringDecoder.GetString(442648573), StringDecoder.GetString(442648546), StringDecoder.GetString(442648466), StringDecoder.GetString(442648454), StringDecoder.GetString(442648501), StringDecoder.GetString(442648484), StringDecoder.GetString(442646609), StringDecoder.GetString(442646594), StringDecoder.GetString(442646645), StringDecoder.GetString(442646648), StringDecoder.GetString(442646627), StringDecoder.GetString(442646550), StringDecoder.GetString(442646554), StringDecoder.GetString(442646542), StringDecoder.GetString(442646578), StringDecoder.GetString(442646569), StringDecoder.GetString(442646721), StringDecoder.GetString(442646781), StringDecoder.GetString(442646763), StringDecoder.GetString(442646683), StringDecoder.GetString(442646667), StringDecoder.GetString(442646695), StringDecoder.GetString(442646879), StringDecoder.GetString(442646901), StringDecoder.GetString(442646881), StringDecoder.GetString(442646812), StringDecoder.GetString(442646787), StringDecoder.GetString(442646847), StringDecoder.GetString(442646830), StringDecoder.GetString(442647007) });
			}
			// hasMarker chooses between two values for the ninth field.
			bool hasMarker = date.Contains(StringDecoder.GetString(442646989));
			// The first two characters of date, keeping only digits, give a number that is reduced
			// by 10. For example, "13.07.24" gives 13 - 10 = 3, and Substring(2, 5) gives ".07.2",
			// which becomes "072". A date shorter than seven characters, or one with no digit in
			// its first two characters, throws, and the catch below turns that into a ForceOffline
			// hardware error.
			string yearText = Str.Filter(date.Substring(0, 2), char.IsDigit);
			uint yearValue = uint.Parse(yearText) - 10U;
			string dateDigits = Str.Filter(date.Substring(2, 5), char.IsDigit);
			// The number of days is at least 1: a null expiration property, or a period of zero or
			// less, becomes 1. The last field stamps the current local time in a fixed format.
			this.WriteRecord(new string[] { barcode, dateDigits, StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), name, string.Empty, string.Empty, price.ToString(CultureInfo.InvariantCulture), hasMarker ? StringDecoder.GetString(442647013) : StringDecoder.GetString(442647037), yearValue.ToString(), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), string.Empty, StringDecoder.GetString(442647029), Math.Max(1, expirationProperty?.GetPeriodInDays() ?? 1).ToString(CultureInfo.InvariantCulture), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647021), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), string.Empty, StringDecoder.GetString(442647029), string.Empty, StringDecoder.GetString(442646934), StringDecoder.GetString(442646934), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), string.Empty, StringDecoder.GetString(442647029), StringDecoder.GetString(442647029), DateTime.Now.ToString(StringDecoder.GetString(442646967)) });
		}
		catch (Exception ex)
		{
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442646975), HardwareErrorSeverity.ForceOffline), ex);
		}
	}

	private void WriteRecord(string[] fields)
	{
		// Appends one row: the fields joined by a separator and followed by a terminator, written
		// in defaultEnc. Fields are not escaped, so a name that contains the separator shifts the
		// columns after it.
		File.AppendAllText(this.dataFilePath, string.Join(StringDecoder.GetString(442647129), fields) + StringDecoder.GetString(442647105), defaultEnc);
	}

	public override void SettingItemsInScaleFinished()
	{
		try
		{
			// A string that does not split into four dot-separated parts parses to 0. A part that
			// is not a number throws and is reported through the catch below.
			uint address = this.ParseIpAddress(this.scaleAddress);
			DevicesInfo info = default(DevicesInfo);
			// If no device answers at that address, nothing is uploaded, but the file is still
			// deleted, so the batch is dropped without an error.
			if (AclasSDK_GetDevicesInfo(address, 0U, 0U, ref info))
			{
				// The callback ignores progress reports. It is still passed because the SDK takes
				// a function pointer.
				TaskCallback callback = new TaskCallback((status, index, total, userData) => { });
				// WaitForTask blocks until the upload ends, so the file must not be deleted before
				// it returns.
				AclasSDK_WaitForTask(AclasSDK_ExecTaskA(info.DeviceId, info.PortNumber, info.DeviceTypeId, 0U, 0U, dataFilePath, callback, null));
				// Keeps the delegate from being collected while native code may still call it
				// through the pointer it was given.
				GC.KeepAlive(callback);
			}
			// Clearing the path makes the next SetItemInScale start a new file with a header. If
			// no item was set since the last upload, the path is null and File.Delete throws
			// ArgumentNullException, which the catch turns into a hardware error.
			File.Delete(this.dataFilePath);
			this.dataFilePath = null;
		}
		catch (Exception ex)
		{
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442646975), HardwareErrorSeverity.ForceOffline), ex);
		}
	}

	private uint ParseIpAddress(string ipv4Address)
	{
		string[] arrAddress = ipv4Address.Split('.');
		if (arrAddress.Length != 4)
		{
			return 0U;
		}
		uint result = 0U;
		for (int i = 0; i < arrAddress.Length; i++)
		{
			uint part = Convert.ToUInt32(arrAddress[i]);
			if (part <= 255U)
			{
				result += part << (3 - i) * 8;
			}
			else
			{
				return result;
			}
		}
		return result;
	}
}


internal abstract class XmlFormProviderBase : CustomFormProvider
{
	protected XmlFormProviderBase()
	{
	}

	public override XElement GetFormRoot()
	{
		// Loads an embedded XML resource from this assembly whose name is a fixed prefix plus
		// FormName with its extension replaced. It then selects the element whose XPath is
		// formatted with FormName. If nothing matches, XPathSelectElement returns null.
		return BusinessHelper.LoadXML(Assembly.GetExecutingAssembly(), StringDecoder.GetString(442638696) + Path.ChangeExtension(base.FormName, StringDecoder.GetString(442638652))).Root.XPathSelectElement(string.Format(StringDecoder.GetString(442638630), base.FormName));
	}

	public override MarginsI PageMargins
	{
		get
		{
			// Zero margins on every side, so the form layout alone sets the printed area.
			return new MarginsI(0, 0, 0, 0, UnitType.Measure);
		}
	}
}



[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalPrinterDriver5 : NoUsnPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
	public SerialFiscalPrinterDriver5()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442648955), true);
		attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
		attributes.Add(StringDecoder.GetString(442650084), true);
		attributes.Add(StringDecoder.GetString(442650001), 115200);
		attributes.Add(StringDecoder.GetString(442647933), true);
		attributes.Add(StringDecoder.GetString(442647913), 1251);
		attributes.Add(StringDecoder.GetString(442648881), true);
		attributes.Add(StringDecoder.GetString(442651936), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654323)), new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654311)), new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654228)) };
	}

	/// <summary>
	/// The serial port falls back to 9600 baud when the parameters give no rate. Item names wrap at
	/// 22 characters and receipt text at 36.
	/// </summary>
	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			base.SetPassword(parameters);
			base.SetEncoding(parameters);
			base.itemNameCharsPerLine = 22;
			base.fiscalTextCharsPerLine = 36;
			base.nonFiscalTextCharsPerLine = 36;
		}
		base.Connect(parameters);
	}
}


[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialCashRegisterDriver : ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
	private HashSet<DeviceCommands> supportedCommands;

	public SerialCashRegisterDriver()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442648955), true);
		attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
		attributes.Add(StringDecoder.GetString(442650084), true);
		attributes.Add(StringDecoder.GetString(442650001), 9600);
		attributes.Add(StringDecoder.GetString(442647933), true);
		attributes.Add(StringDecoder.GetString(442647913), 1251);
		attributes.Add(StringDecoder.GetString(442648881), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{ new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652430)) };
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get 
		{
			// Built once. Confirm and cancel commands for fiscal, non-fiscal, cash, gift and
			// custom documents are removed, so callers do not offer those steps for this device,
			// and GetTaxEid is added.
			if (this.supportedCommands == null)
			{
				this.supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				this.supportedCommands.Remove(DeviceCommands.ConfirmFiscalDocument);
				this.supportedCommands.Remove(DeviceCommands.CancelFiscalDocument);
				this.supportedCommands.Remove(DeviceCommands.CancelNonFiscalDocument);
				this.supportedCommands.Remove(DeviceCommands.ConfirmNonFiscalDocument);
				this.supportedCommands.Remove(DeviceCommands.CancelCashReceipt);
				this.supportedCommands.Remove(DeviceCommands.ConfirmCashReceipt);
				this.supportedCommands.Remove(DeviceCommands.CancelGiftReceipt);
				this.supportedCommands.Remove(DeviceCommands.ConfirmGiftReceipt);
				this.supportedCommands.Remove(DeviceCommands.CancelCustomReceipt);
				this.supportedCommands.Remove(DeviceCommands.ConfirmCustomReceipt);
				this.supportedCommands.Add(DeviceCommands.GetTaxEid);
			}
			return this.supportedCommands;
		}
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			base.SetPassword(parameters);
			base.SetEncoding(parameters);
			// On this model item names get 29 characters per line, wider than the 28 used for
			// fiscal and non-fiscal text.
			base.itemNameCharsPerLine = 29;
			base.fiscalTextCharsPerLine = 28;
			base.nonFiscalTextCharsPerLine = 28;
		}
		base.Connect(parameters);
	}

	/// <summary>
	/// Compares the device's last document number with the one saved earlier. A different number
	/// means a receipt was closed since then, so nothing is cancelled: ok is false and the new
	/// number is saved. Otherwise command 130 cancels the open operation and the number is read
	/// again, so the next call compares against the current state.
	/// </summary>
	public override void CancelFiscalOperation(out bool ok)
	{
		((CashReceiptPrinterBase<SerialDeviceConnector>)this).GetLastDocumentNumber(out string lastFiscalReceiptNo);
		if (lastFiscalReceiptNo != base.lastFiscalReceiptNumber)
		{
			ok = false;
			base.lastFiscalReceiptNumber = lastFiscalReceiptNo;
		}
		else
		{
			base.SendMessage(130, DeviceCommands.CancelFiscalOperation, Array.Empty<byte>());
			ok = true;
			((CashReceiptPrinterBase<SerialDeviceConnector>)this).GetLastDocumentNumber(out lastFiscalReceiptNumber);
		}
	}

	/// <summary>
	/// Builds the payload as the payment type code followed by the amount. The amount uses the
	/// device's decimal separator and no group separator, so the device always gets a plain number.
	/// The amount is sent with command 53 and then taken off the running balance; for example, a
	/// balance of 20 paid with 12.5 leaves 7.5.
	/// </summary>
	public override void Payment(double sum, BasePaymentType type, long taxGroupFlags = 0L)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(this.PaymentTypeToString(type));
		NumberFormatInfo numberFormat = new NumberFormatInfo();
		numberFormat.NumberDecimalSeparator = base.priceDecimalSeparator;
		numberFormat.NumberGroupSeparator = string.Empty;
		sb.Append(sum.ToString(StringDecoder.GetString(442651935), numberFormat));
		base.SendMessage(53, DeviceCommands.Payment, defaultEnc.GetBytes(sb.ToString()));
		base.balance = base.balance - sum;
	}
}


[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialScaleDisplayDriver : FiscalPrinterDriverBase<SerialDeviceConnector>, IAddinDriver, IExternalDisplayController, IConnectableDevice, IDisposable
{
	public SerialScaleDisplayDriver()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442650061), true);
		attributes.Add(StringDecoder.GetString(442650084), true);
		attributes.Add(StringDecoder.GetString(442650001), 115200);
		attributes.Add(StringDecoder.GetString(442648955), true);
		attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442647029));
		attributes.Add(StringDecoder.GetString(442637340), true);
		attributes.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442647029));
		attributes.Add(StringDecoder.GetString(442648881), true);
		attributes.Add(StringDecoder.GetString(442651936), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		attributes.Add(StringDecoder.GetString(442652503), 2);
		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{ new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442685656)) };
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			// SetPassword runs first, then base.password is set directly from the raw parameter,
			// so the raw value is the one that stays.
			this.SetPassword(parameters);
			base.password = (string)parameters[ConnectParameters.Password];
			// The encoding is fixed at code page 1251 no matter what the connect parameters say.
			base.SetEncoding(1251);
			base.fiscalMemoryFreeSpaceFreeIncrement = 32U;
			base.fiscalMemoryLifeRecordFreeSpaceIncrement = 500;
			// Allows up to 20 send retries before the connector gives up.
			base.Connector.MaxSendRetries = 20;
			base.nonFiscalTextCharsPerLine = 30;
			base.fiscalTextCharsPerLine = 30;
		}
		base.Connect(parameters);
	}

	protected override string PaymentTypeToString(BasePaymentType type)
	{
		switch (type)
		{
			// Card and Complementary map to the same code. AccountDeposit and Certificates each
			// have their own code, and every other type, including cash, uses the default code.
			case BasePaymentType.Card:
			case BasePaymentType.Complementary:
			{
				return StringDecoder.GetString(442647443);
			}
			case BasePaymentType.AccountDeposit:
			{
				return StringDecoder.GetString(442649316);
			}
			case BasePaymentType.Certificates:
			{
				return StringDecoder.GetString(442649926);
			}
			default:
			{
				return StringDecoder.GetString(442647029);
			}
		}
	}
}
