/*
 * Registers a serial fiscal printer driver that also implements IExternalDisplayController. It
 * advertises one device, a fixed set of attributes, and an extended command set. On first connect
 * it sets the port and a 9600 baud rate, loads the operator, stores the VAT number, selects code
 * page 1251 and starts the sequence number at 32, then hands over to FiscalPrinterDriver6.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialFiscalDriver3 : FiscalPrinterDriver6<SerialDeviceConnector>, IExternalDisplayController
{
	/// <summary>
	/// Cache for SupportedCommands, filled on first read.
	/// </summary>
	private HashSet<DeviceCommands> supportedCommands;

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var result = new SerializableDictionary<string, object>();

		result.Add(StringDecoder.GetString(442650061), true);
		result.Add(StringDecoder.GetString(442650084), true);
		result.Add(StringDecoder.GetString(442650001), 9600);
		result.Add(StringDecoder.GetString(442648955), true);
		result.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		result.Add(StringDecoder.GetString(442637340), true);
		result.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442649237));
		result.Add(StringDecoder.GetString(442648881), true);
		result.Add(StringDecoder.GetString(442649046), true);

		return result;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442685674), StringDecoder.GetString(442685597)) };
	}

	/// <summary>
	/// Built once: a copy of base.SupportedCommands plus the commands listed. Commands already in
	/// the base collapse because this is a HashSet, and later changes to the base set are not
	/// picked up.
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands => supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands)
	{
		DeviceCommands.GetDeviceState,
		DeviceCommands.ExecuteCommandWithResult,
		DeviceCommands.ExecuteCommand,
		DeviceCommands.ClearError,
		DeviceCommands.ResetDevice,
		DeviceCommands.ContinueReceiptPrint,
		DeviceCommands.Sale,
		DeviceCommands.Refund,
		DeviceCommands.Void,
		DeviceCommands.GetReceiptRecordInfo,
		DeviceCommands.OpenPaidInOutReceipt,
		DeviceCommands.OpenPaidOutReceipt,
		DeviceCommands.DrawerBeep,
		DeviceCommands.DrawerLight,
		DeviceCommands.DisplayUpperText,
		DeviceCommands.DisplayLowerText,
		DeviceCommands.ClearDisplay,
		DeviceCommands.DisplayShowDateTime,
		DeviceCommands.GetDeviceTime,
		DeviceCommands.SetDeviceTime,
		DeviceCommands.GetShiftTotal,
		DeviceCommands.CloseShift,
		DeviceCommands.ZReport,
		DeviceCommands.XReport,
		DeviceCommands.PrintReceiptCopy,
		DeviceCommands.GetReceiptInfo,
		DeviceCommands.GetLastReceiptNumber,
		DeviceCommands.OpenSlipReceipt,
		DeviceCommands.OpenFiscalReceipt,
		DeviceCommands.CheckReceiptClose,
		DeviceCommands.PrintSlipReceiptLine,
		DeviceCommands.CloseSlipReceipt
	});

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);

			LoadOperatorId(parameters);

			// A direct cast, so the VatNumber entry must be a string or null. Any other type
			// throws InvalidCastException.
			VatRegistrationCode = (string)parameters[ConnectParameters.VatNumber];
			SetEncoding(1251);
			// Set only on a fresh connect, so every new connection restarts numbering at 32.
			SequenceNumber = 32;
		}
		base.Connect(parameters);
	}
}
