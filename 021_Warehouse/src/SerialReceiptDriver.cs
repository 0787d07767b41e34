/*
 * Registers a Mono.Addins driver extension built on ClPrinterDriver over a SerialDeviceConnector.
 * It reports three supported device entries and narrows the inherited command set. Connect sets up
 * the serial port, password, encoding and line widths. The driver also maps payment types to
 * printer strings and cancels a fiscal operation only if the last document number has not moved
 * since it was last recorded. The command set is built on first read and then cached in a field.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class SerialReceiptDriver: ClPrinterDriver<SerialDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// Cache for SupportedCommands; it stays null until the first read and is then reused for the
	/// life of the instance.
	/// </summary>
	private HashSet<DeviceCommands> supporedCmds;

	public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes()
	{
		var attr = new Warehouse.Data.SerializableDictionary<string, object>();
		attr.Add(StringDecoder.GetString(442650061), true);
		attr.Add(StringDecoder.GetString(442648955), true);
		attr.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
		attr.Add(StringDecoder.GetString(442650084), true);
		attr.Add(StringDecoder.GetString(442650001), 9600);
		attr.Add(StringDecoder.GetString(442647933), true);
		attr.Add(StringDecoder.GetString(442647913), 1251);
		attr.Add(StringDecoder.GetString(442648881), true);
		attr.Add(StringDecoder.GetString(442649046), true);
		return attr;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{
			new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652392)),
			new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652315)),
			new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652343))
		};
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if (supporedCmds == null)
			{
				// Copies the base set, so the removals below do not change the inherited set.
				supporedCmds = new HashSet<DeviceCommands>(base.SupportedCommands);
				// Remove ignores commands that the base set lacks, and Add below ignores commands
				// that are already present.
				supporedCmds.Remove(DeviceCommands.FSStartCloseDocument);	//FSStartCloseDocument	= 20,
				supporedCmds.Remove(DeviceCommands.FSEndCloseDocument);		//FSEndCloseDocument	= 9,
				supporedCmds.Remove(DeviceCommands.FSRegisterByText);		//FSRegisterByText		= 21,
				supporedCmds.Remove(DeviceCommands.FSMakeRegText);			//FSMakeRegText			= 10,
				supporedCmds.Remove(DeviceCommands.FSDiscountByText);		//FSDiscountByText		= 22,
				supporedCmds.Remove(DeviceCommands.FSMakeDiscountText);		//FSMakeDiscountText	= 11, 
				supporedCmds.Remove(DeviceCommands.FSDeliveryCharges);		//FSDeliveryCharges		= 23,
				supporedCmds.Remove(DeviceCommands.FSMakePublicText);		//FSMakePublicText		= 12;
				supporedCmds.Remove(DeviceCommands.FSDeliveryChargesText);	//FSDeliveryChargesText	= 24,
				supporedCmds.Remove(DeviceCommands.FSBeginFormatDocument);	//FSBeginFormatDocument = 13,
				supporedCmds.Add(DeviceCommands.FSFreeTextLine);			//FSFreeTextLine		= 128, 
				supporedCmds.Add(DeviceCommands.FSGetReceiptCalculationData);//FsGetReceiptCalculationData = 133
			}
			return supporedCmds;
		}
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			SetPassword(parameters);
			SetEncoding(parameters);

			// Item names get one more character per line than fiscal and non-fiscal text.
			this.itemNameCharsPerLine = 29;
			this.fiscalTextCharsPerLine = 28;
			this.nonFiscalTextCharsPerLine = 28;
		}

		base.Connect(parameters);
	}

	/// <summary>
	/// Compares the device's last document number with lastFiscalReceiptNumber to decide whether
	/// there is still an operation to cancel.
	/// </summary>
	public override void CancelFiscalOperation(out bool canceled) 
	{
		string fiscalDocNumberBefore;
		GetLastDocumentNumber(out fiscalDocNumberBefore);
		// A changed number means a document was completed after the stored value was taken, so
		// nothing is cancelled and the stored number is updated; for example, stored 15 and device
		// 16 gives canceled false and stores 16.
		if (fiscalDocNumberBefore != lastFiscalReceiptNumber)
		{
			canceled = false;
			lastFiscalReceiptNumber = fiscalDocNumberBefore;
			return;
		}
		// Sends FSContinuePrintOperation with no payload, then re-reads the number so that the
		// next call compares against the state after this one.
		SendMessage(130, DeviceCommands.FSContinuePrintOperation, System.Array.Empty<byte>());
		canceled = true;
		GetLastDocumentNumber(out lastFiscalReceiptNumber);
	}

	/// <summary>
	/// Cash and PrePayment share one string, and Check and Cashless each get their own; Bank,
	/// CreditCard, Debt and any other value fall through to the final string.
	/// </summary>
	protected override string PaymentTypeToString(BasePaymentType payType)
	{
		switch (payType)
		{
			case BasePaymentType.Cash:
			case BasePaymentType.PrePayment:
				return StringDecoder.GetString(442651912);
			case BasePaymentType.Bank:
				break;
			case BasePaymentType.CreditCard:
				break;
			case BasePaymentType.Debt:
				break;
			case BasePaymentType.Check:
				return StringDecoder.GetString(442651904);
			case BasePaymentType.Cashless:
				return StringDecoder.GetString(442651952);
			default:
				break;
		}
		return StringDecoder.GetString(442651960);
	}
}
