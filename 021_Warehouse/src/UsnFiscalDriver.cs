using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;

/// <summary>
/// Base class for fiscal printers which support USN receipts.
/// </summary>
class UsnFiscalDriver<T> : CashReceiptPrinterDriver2<T>
	where T : DeviceConnector, new()
{
	private bool inUsn;

	private HashSet<DeviceCommands> supportedCommands;

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if (supportedCommands == null)
			{
				// The set is copied from the base commands and then adjusted, so the base driver's
				// set stays unchanged.
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Remove(DeviceCommands.PrintFiscalNonfiscal);
				supportedCommands.Remove(DeviceCommands.GetFMWDetailsUSN);
				supportedCommands.Add(DeviceCommands.OpenFiscalUSNSale);
				supportedCommands.Add(DeviceCommands.OpenFiscalUSNAnnul);
				supportedCommands.Add(DeviceCommands.OpenFiscalUSNReturn);
				supportedCommands.Add(DeviceCommands.PrintFiscalTextUSN);
			}
			return supportedCommands;
		}
	}

	/// <summary>
	/// Initializes the fiscal printer after checking that the current localization is supported.
	/// </summary>
	public override void Initialize()
	{
		if (!BusinessDomain.WorkflowManager.LocalizationCode.IsIn(new[] { StringDecoder.GetString(442652605), StringDecoder.GetString(442652582) }))
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442650711), HardwareErrorSeverity.Critical), null);

		base.Initialize();
	}

	/// <summary>
	/// Opens a fiscal USN receipt for sale.
	/// </summary>
	/// <param name="employeeName"></param>
	public override void OpenFiscalUSNSale(string employeeName)
	{
		// The running balance and item count are reset on each receipt open.
		balance = 0;
		itemCount = 0;

		Connector.StartDataLogging();
		SendMessage(48, DeviceCommands.OpenFiscalUSNSale, defaultEnc
			.GetBytes(string.Concat(StringDecoder.GetString(442650742), employeeName, StringDecoder.GetString(442632097))));
		// A sale receipt leaves inUsn false, so its payment goes through the base implementation.
		inUsn = false;
	}

	/// <summary>
	/// Opens a fiscal USN receipt for annul.
	/// </summary> 
	public override void OpenFiscalUSNAnnul(string employeeName, string fiscalCode, DateTime createDate, string sumInFigures)
	{
		balance = 0;
		itemCount = 0;

		Connector.StartDataLogging();
		SendMessage(48, DeviceCommands.OpenFiscalUSNAnnul, defaultEnc
			.GetBytes(string.Format("{0} annul|{1}|{2:dd.MM.yyyy HH:mm}|{3}", employeeName, fiscalCode, createDate, sumInFigures)));
		// Annul and return receipts set inUsn, so Payment sends the USN payment message instead of
		// the regular one.
		inUsn = true;
	}

	/// <summary>
	/// Opens a fiscal USN receipt for return.
	/// </summary>
	public override void OpenFiscalUSNReturn(string employeeName, string fiscalCode, DateTime createDate, string sumInFigures)
	{
		balance = 0;
		itemCount = 0;

		Connector.StartDataLogging();
		SendMessage(48, DeviceCommands.OpenFiscalUSNReturn, defaultEnc
			.GetBytes(string.Format("{0} euseru|{1}|{2:dd.MM.yyyy HH:mm}|{3}", employeeName, fiscalCode, createDate, sumInFigures)));
		inUsn = true;
	}

	/// <summary>
	/// Sends the payment of an open USN annul or return receipt; other receipts use the regular payment.
	/// </summary>
	public override void Payment(double sum, BasePaymentType paymentType, long paymentMode = 0)
	{
		if (inUsn)
		{
			// No payment message is sent when nothing is owed on the receipt.
			if (Number.IsZero(balance))
				return;

			SendMessage(53, DeviceCommands.Payment, defaultEnc.GetBytes(StringDecoder.GetString(442647129)));
			// The sum and payment type arguments are ignored here; the balance is cleared after
			// the single payment message.
			balance = 0;
			return;
		}

		base.Payment(sum, paymentType, paymentMode);
	}
}
