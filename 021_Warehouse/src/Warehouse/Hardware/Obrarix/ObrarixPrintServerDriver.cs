/*
 * Drives a receipt printer indirectly, through the application's internal log table, which serves
 * as a message channel. Each request is written as one or more log entries keyed by the two-digit
 * port, a command and a random identity. The driver then polls for a reply entry matching the same
 * key, parses a receipt id and a JSON ErrorState from it, and deletes what it read. Fiscal and
 * non-fiscal receipts are built up in fields by the Open/Add/Set calls. They are sent only on the
 * matching Close call, after which that state is reset. Every exchange runs through Submit, which
 * detaches the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Management;
using Newtonsoft.Json;

using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.PrintServer;
using Warehouse.Business;
using Warehouse.Business.Devices;
using static Warehouse.Business.Devices.DriverBase;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	#region Printer Driver

	/// <summary>
	/// Mono.Addins registers this class as an extension at the drivers path. It also takes part in
	/// licensing, and its Status reflects whether Reinit found an active license.
	/// </summary>
	[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
	sealed class ObrarixPrintServerDriver : CashReceiptPrinterBase<EmptyDeviceConnector>, IAddinDriver, ILicenseConsumer
	{
		#region Constructors

		public ObrarixPrintServerDriver()
		{
		}

		#endregion

		/// <summary>
		/// Set by the OpenFiscal variants and read in CloseFiscal to choose which command the built
		/// receipt is sent under.
		/// </summary>
		private enum FiscalOperationKind
		{
			Normal,
			Annulment,
			Return
		}

		#region Fields
		/// <summary>
		/// Fiscal receipt under construction: created by an OpenFiscal variant, filled by AddItem
		/// and Payment, and set back to null by CloseFiscal whether or not sending succeeded.
		/// </summary>
		PrintServerCashReceipt receipt;

		/// <summary>
		/// Items added since the last OpenFiscal. Only read by the unlicensed item limit in
		/// AddItem.
		/// </summary>
		int count;

		/// <summary>
		/// Running sum of rounded price times quantity for the open fiscal receipt. CloseFiscal
		/// refuses to send while the payments add up to less than this.
		/// </summary>
		double total;

		/// <summary>
		/// Port number normalised by Connect to at least two digits. It prefixes every request and
		/// reply filter, so two drivers on different ports do not read each other's replies.
		/// </summary>
		string connectParameters;

		/// <summary>
		/// Context from SetOperation that is copied into both receipt kinds on close and then
		/// cleared. It may be null, in which case those receipt fields stay unset.
		/// </summary>
		Operation operation;

		InvoiceBase invoice;

		/// <summary>
		/// Flag from SetInvoice, copied as-is into InvoiceOriginal on both receipt kinds. Unlike
		/// invoice, it is not reset after a close.
		/// </summary>
		bool duplicateInvoice;


		/// <summary>
		/// Value from SetReceiptCode, stamped onto the fiscal receipt as OperationId and cleared by
		/// CloseFiscal.
		/// </summary>
		string operationId;

		/// <summary>
		/// Null when no active license was found. In that case AddItem enforces small item, price
		/// and quantity limits.
		/// </summary>
		License license;

		FiscalOperationKind receiptType;

		/// <summary>
		/// Non-fiscal receipt between OpenNonFiscal and a successful CloseNonFiscal. A failed close
		/// leaves it in place.
		/// </summary>
		PrintServerReceipt nonFiscalReceipt;


		HashSet<DeviceCommands> supportedCommands;
		#endregion

		#region Methods

		public override HashSet<DeviceCommands> SupportedCommands
		{
			get
			{
				// Built once on first access and reused afterwards.
				return supportedCommands ??= new HashSet<DeviceCommands>
				{
					DeviceCommands.OpenNonFiscal,
					DeviceCommands.PrintTextNonFiscal,
					DeviceCommands.CloseNonFiscal,
					DeviceCommands.PrintTitleNonFiscal,
					DeviceCommands.OpenFiscal,
					DeviceCommands.AddItem,
					DeviceCommands.Payment,
					DeviceCommands.CloseFiscal,
					DeviceCommands.PrintTextFiscal,
					DeviceCommands.SetReceiptCode,
					DeviceCommands.SetOperation,
					DeviceCommands.SetInvoice,
					DeviceCommands.OpenFiscalUSNSale,
					DeviceCommands.OpenFiscalUSNAnnul,
					DeviceCommands.OpenFiscalUSNReturn,
					DeviceCommands.AddItemNonFiscal,
					DeviceCommands.AddModifiedItemNonFiscal,
					DeviceCommands.SetOrderCode,
					DeviceCommands.SetTitleNonFiscal,
					DeviceCommands.PrintKeyValueNonFiscal,
					DeviceCommands.Duplicate,
					DeviceCommands.CancelFiscalOperation,
					DeviceCommands.PrintXReport,
					DeviceCommands.PrintZReport,
					DeviceCommands.PrintEJ,
					DeviceCommands.PrintFMByNumbers,
					DeviceCommands.PrintShortFMByNumbers,
					DeviceCommands.PrintFMByDates,
					DeviceCommands.PrintShortFMByDates,
					DeviceCommands.RegisterCash,
					DeviceCommands.ReadSerialNumbers
				};
			}
		}

		public override DeviceInfo[] GetSupportedDevices()
		{
			// A single supported device entry.
			return new DeviceInfo[]
			{
				new(StringDecoder.GetString(442636751))
			};
		}

		public override SerializableDictionary<string, object> GetAttributes()
		{
			// Three attributes: two boolean flags and one string value.
			return new SerializableDictionary<string, object>
			{
				{ StringDecoder.GetString(442656684), true },
				{ StringDecoder.GetString(442654791), StringDecoder.GetString(442649926) },
				{ StringDecoder.GetString(442649046), true }
			};
		}

		public override void Initialize()
		{
			// Refuses to start when the print server configuration is enabled and claims the same
			// logical address as this port. Leading zeros are ignored in the comparison, so "7"
			// and "07" count as the same address.
			var printServerConfiguration = PrintServerConfiguration.Addin;

			// connectParameters must already be set, which Connect does before calling Initialize.
			if (printServerConfiguration.PrintServerEnabled && printServerConfiguration.PrintServerLogicalAddress != null &&
				printServerConfiguration.PrintServerLogicalAddress.TrimStart('0') == connectParameters.TrimStart('0'))
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442637926), HardwareErrorSeverity.Critical));
			}

			// Looks up the license before registering, so Status is meaningful as soon as the
			// driver is registered as a consumer.
			Reinit();

			BusinessDomain.RegisterLicenseConsumer(this);
		}

		public override void Connect(ConnectParametersCollection parameters)
		{
			// The port must parse as an integer. It is then rewritten in invariant culture and
			// padded to two characters, so "3" becomes "03", "007" becomes "07" and "12" stays
			// "12".
			connectParameters = (string)parameters[ConnectParameters.Port];

			if (!int.TryParse(connectParameters, out int index))
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442637926), HardwareErrorSeverity.Critical));
			}

			connectParameters = index.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');

			// Initialize runs only after the port is normalised, because its address comparison
			// and all later messages use that form.
			Initialize();

			base.Connect(parameters);
		}

		public override void Disconnect()
		{
		}

		public override void SetReceiptCode(string operationId)
		{
			this.operationId = operationId;
		}

		public override void SetOrderCode(long orderId)
		{
			// Ignored when no non-fiscal receipt is open.
			if (nonFiscalReceipt != null)
			{
				nonFiscalReceipt.OrderId = orderId;
			}
		}

		public override void SetOperation(Operation operation)
		{
			this.operation = operation;
		}

		public override void SetInvoice(InvoiceBase invoice, bool duplicate)
		{
			this.invoice = invoice;

			duplicateInvoice = duplicate;
		}


		public override void OpenNonFiscal(bool copy)
		{
			// Starts a fresh receipt and discards any unfinished one. A copy is marked as not
			// going to the client.
			nonFiscalReceipt = new() { ToClient = !copy };
		}

		public override void SetTitleNonFiscal(ReceiptTitleType titleType)
		{
			// These setters expect OpenNonFiscal to have been called first.
			nonFiscalReceipt.TitleType = titleType;
		}

		public override void PrintTitleNonFiscal(string title)
		{
			nonFiscalReceipt.Title = title;
		}

		public override void PrintTextNonFiscal(string text)
		{
			nonFiscalReceipt.Lines.Add(new PrintServerReceiptLineText(text));
		}

		public override void PrintKeyValueNonFiscal(string key, string value, string formatting)
		{
			// Key and value may be empty but not null. Formatting must be non-null and non-empty.
			if (key == null)
			{
				throw new ArgumentNullException(StringDecoder.GetString(442636794));
			}

			if (value == null)
			{
				throw new ArgumentNullException(StringDecoder.GetString(442636781));
			}

			if (formatting == null)
			{
				throw new ArgumentNullException(StringDecoder.GetString(442636688));
			}

			// Only the empty case reaches this check, since null was rejected above.
			if (string.IsNullOrEmpty(formatting))
			{
				throw new ArgumentException(StringDecoder.GetString(442660591));
			}

			nonFiscalReceipt.Lines.Add(new PrintServerReceiptLineKeyValue(key, value, formatting));
		}

		public override void AddItemNonFiscal(long cost, string group, string item, long barcode, double price, string measure, double quantity, double discount, double charge, FiscalPrinterTaxGroup taxGroups, string itemType, string[] modifiers)
		{
			// Fails through lastErrorState so callers see the same error object the driver reports
			// elsewhere.
			if (nonFiscalReceipt == null)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653312));
				throw new HardwareErrorException(lastErrorState);
			}

			nonFiscalReceipt.Details.Add(new PrintServerReceiptLineItem(cost, price, measure, quantity, charge, taxGroups, itemType));
		}

		public override void AddModifiedItemNonFiscal(long cost, string group, string item, long barcode, double price, double quantity, string measure, double discount, double charge, double discountCharge, FiscalPrinterTaxGroup taxGroups, string itemType, string modifier, string[] ingredientsAdded, string[] ingredientsRemoved)
		{
			if (nonFiscalReceipt == null)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653312));
				throw new HardwareErrorException(lastErrorState);
			}

			nonFiscalReceipt.ModifiedDetails.Add(new PrintServerReceiptLineModifiedItem(cost, quantity, price, measure, discount, discountCharge, taxGroups, modifier, itemType));
		}

		public override void CloseNonFiscal()
		{
			if (nonFiscalReceipt == null)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653312));
				throw new HardwareErrorException(lastErrorState);
			}

			// Operation and invoice data are attached only at close time, so SetOperation and
			// SetInvoice may be called at any point before closing.
			if (operation != null)
			{
				nonFiscalReceipt.PartnerName = operation.PartnerName2;
				nonFiscalReceipt.UserName = operation.UserName2;
				nonFiscalReceipt.LocationName = operation.Location2;
			}

			if (invoice != null)
			{
				nonFiscalReceipt.InvoiceId = invoice.Number;
				nonFiscalReceipt.InvoiceOriginal = duplicateInvoice;
			}

			// Free text lines are dropped whenever the receipt carries any items, so a receipt
			// with items is sent without its text lines.
			if (nonFiscalReceipt.Details.Count > 0 || nonFiscalReceipt.ModifiedDetails.Count > 0)
			{
				nonFiscalReceipt.Lines.Clear();
			}

			// A null result means no matching reply arrived within CreateReport's 30-second wait.
			var errorState = Submit(SubmitNonFiscalReceipt);

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442636699), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}

			// Cleared only after a successful send. On an exception above, the receipt remains and
			// can be closed again.
			nonFiscalReceipt = null;
			operation = null;
			invoice = null;
		}
		#endregion

		#region Fiscal Receipt


		public override void OpenFiscal()
		{
			// Each Open variant resets the item counter and total and replaces any receipt still
			// in progress.
			receiptType = FiscalOperationKind.Normal;

			count = 0;

			total = 0;

			receipt = new PrintServerCashReceipt();
		}

		public override void OpenFiscalUSNSale(string fmId)
		{
			receiptType = FiscalOperationKind.Normal;

			count = 0;

			total = 0;

			receipt = new PrintServerCashReceipt { USN = fmId };
		}

		public override void OpenFiscalUSNAnnul(string fmId, string ecrId, DateTime timestamp, string fmMemory)
		{
			receiptType = FiscalOperationKind.Annulment;

			count = 0;

			total = 0;

			// Annulment and return receipts also carry the identifiers and timestamp of the
			// original ECR receipt they refer to.
			receipt = new PrintServerCashReceipt { USN = fmId, ECRReceiptID = ecrId, ECRReceiptTimestamp = timestamp, ECRFMemoryID = fmMemory };
		}

		public override void OpenFiscalUSNReturn(string fmId, string ecrId, DateTime timestamp, string fmMemory)
		{
			receiptType = FiscalOperationKind.Return;

			count = 0;

			total = 0;

			receipt = new PrintServerCashReceipt { USN = fmId, ECRReceiptID = ecrId, ECRReceiptTimestamp = timestamp, ECRFMemoryID = fmMemory };
		}


		public override void AddItem(string group, string plu, double quantity, string item, double price, double discount, double charge, FiscalPrinterTaxGroup taxGroups, long cost = 0)
		{
			// Unlicensed limits apply before any other check: a sixth item, a price of 10 or more
			// (before the charge is applied), or a quantity of 3 or more is rejected.
			if (license == null)
			{
				if (count >= 5)
				{
					throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649199), HardwareErrorSeverity.Critical));
				}

				if (price >= 10)
				{
					throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649089), HardwareErrorSeverity.Critical));
				}

				if (quantity >= 3)
				{
					throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442649147), HardwareErrorSeverity.Critical));
				}
			}

			// Items may not be added once any payment has been recorded on the receipt.
			if (receipt == null || receipt.Payments.Count > 0)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653312));
				throw new HardwareErrorException(lastErrorState);
			}

			// Charge is a percentage added to the unit price. For example, price 10 with charge 5
			// becomes 10 + round(0.5) = 10.5 before the final rounding.
			if (!Number.IsZero(charge))
			{
				price += Currency.Round(price * charge / 100, PriceType.Sale);
			}

			price = Currency.Round(price, PriceType.Sale);

			quantity = Quantity.Round(quantity);

			count++;

			// Total is kept rounded after each addition. For example, a price of 2 and a quantity
			// of 1.5 add 3 to it.
			total = Currency.Round(total + (price * quantity), PriceType.Sale);

			// Only the cost id of each item goes into the receipt. Price and quantity feed just
			// the local total check.
			receipt.DetailIds.Add(cost);
		}

		public override void Payment(double amount, BasePaymentType paymentType, long cost = 0)
		{
			if (receipt == null)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653312));
				throw new HardwareErrorException(lastErrorState);
			}

			// Amounts are rounded the same way as item prices, so the sum compared against total
			// in CloseFiscal uses matching rounding.
			amount = Currency.Round(amount, PriceType.Sale);

			receipt.Payments.Add(new PrintServerCashReceiptPayment(cost, amount));
		}

		public override void CloseFiscal(out string receiptId)
		{
			ErrorState errorState = null;

			// With no receipt, or payments short of the item total, nothing is sent. errorState
			// then points to lastErrorState carrying the error, and the ??= below skips Submit.
			if (receipt == null || receipt.Payments.Sum(x => x.Amount) < total)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653312));
				errorState = lastErrorState;
			}

			string closingReference = null;

			// Runs only when the precondition above passed, so receipt is non-null inside the
			// lambda.
			errorState ??= Submit(() =>
			{
				receipt.OperationId = operationId;

				receipt.OperationType = operation?.OperationType;

				receipt.Location = operation?.Location2;

				// The receipt is always flagged for manual cancellation on error.
				receipt.ManualCancelOnError = true;

				// Normal and Return receipts carry the invoice number and flag. Annulment sends
				// none. Each kind goes out under its own command string.
				switch (receiptType)
				{
					case FiscalOperationKind.Normal:
					{
						receipt.InvoiceId = invoice?.Number;

						receipt.InvoiceOriginal = duplicateInvoice;

						return CreateReport(receipt, StringDecoder.GetString(442636559), out closingReference);
					}
					case FiscalOperationKind.Annulment:
						return CreateReport(receipt, StringDecoder.GetString(442636594), out closingReference);
					case FiscalOperationKind.Return:
					{
						receipt.InvoiceId = invoice?.Number;

						receipt.InvoiceOriginal = duplicateInvoice;

						return CreateReport(receipt, StringDecoder.GetString(442636581), out closingReference);
					}
					default:
						throw new ArgumentOutOfRangeException();
				}
			});

			// All per-receipt state is cleared before the outcome is checked, so a failed close
			// still requires a new OpenFiscal.
			receipt = null;

			count = 0;

			total = 0;

			operationId = null;

			// Stays null when no reply arrived in time or the precheck failed.
			receiptId = closingReference;

			operation = null;

			invoice = null;

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}
		}

		public override void CancelFiscalOperation(out bool success)
		{
			string result = null;

			var errorState = Submit(() =>
			{
				// A random identity pairs this request with its reply in the log.
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				SendCommand(DeviceCommands.CancelFiscalOperation, identity, string.Empty);

				ReadResult(DeviceCommands.CancelFiscalOperation, identity, out result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}

			// An unparseable or empty reply leaves success false instead of throwing.
			bool.TryParse(result, out success);
		}

		public override void PrintTextFiscal(string text, TextAlign textAlign)
		{
			if (receipt == null)
			{
				lastErrorState.SetError(StringDecoder.GetString(442653312));
				throw new HardwareErrorException(lastErrorState);
			}
		}
		#endregion

		#region Reports

		public override void PrintDuplicate()
		{
			// Report and service commands share one pattern. Send the command with a random
			// identity, wait up to 20 seconds for the reply, then treat a null state as a timeout
			// and any listed errors as a failure.
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				SendCommand(DeviceCommands.Duplicate, identity, string.Empty);

				ReadResult(DeviceCommands.Duplicate, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}
		}

		public override void GetSerialNumbers(out string zNumber, out string xNumber)
		{
			string result = null;

			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				SendCommand(DeviceCommands.ReadSerialNumbers, identity, string.Empty);

				ReadResult(DeviceCommands.ReadSerialNumbers, identity, out result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}

			// A reply is read only after it matched, so result is non-null here. It must hold at
			// least two '|'-separated fields, and any extra fields are ignored. For example,
			// "15|42" gives a Z number of "15" and an X number of "42".
			var items = result.Split('|');

			if (items.Length < 2)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Critical));
			}

			zNumber = items[0];

			xNumber = items[1];
		}

		public override void DailyXReport(bool reset, out string receiptId, out Dictionary<FiscalPrinterTaxGroup, double> totalAmount)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				// The boolean picks between two fixed argument strings sent with the command.
				SendCommand(DeviceCommands.PrintXReport, identity, reset ? StringDecoder.GetString(442636764) : StringDecoder.GetString(442636584));

				ReadResult(DeviceCommands.PrintXReport, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}

			receiptId = string.Empty;

			totalAmount = new Dictionary<FiscalPrinterTaxGroup, double>();
		}

		public override void DailyZReport(bool selective, out string receiptId, out Dictionary<FiscalPrinterTaxGroup, double> internalFMAmount)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				SendCommand(DeviceCommands.PrintZReport, identity, selective ? StringDecoder.GetString(442636764) : StringDecoder.GetString(442636584));

				ReadResult(DeviceCommands.PrintZReport, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}

			receiptId = string.Empty;

			internalFMAmount = new Dictionary<FiscalPrinterTaxGroup, double>();
		}

		public override void DailyEJReport(bool statistics, out string receiptId, out Dictionary<FiscalPrinterTaxGroup, double> ejAmount)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				SendCommand(DeviceCommands.PrintEJ, identity, statistics ? StringDecoder.GetString(442636764) : StringDecoder.GetString(442636584));

				ReadResult(DeviceCommands.PrintEJ, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}

			receiptId = string.Empty;

			ejAmount = new Dictionary<FiscalPrinterTaxGroup, double>();
		}
		#endregion

		#region Internal Fiscal Memory

		public override void DetailFMReportByNumbers(int startNumber, int endNumber)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				// The range is sent as start and end joined by a fixed separator.
				SendCommand(DeviceCommands.PrintFMByNumbers, identity, startNumber.ToString(CultureInfo.InvariantCulture) + StringDecoder.GetString(442636743) + endNumber.ToString(CultureInfo.InvariantCulture));

				ReadResult(DeviceCommands.PrintFMByNumbers, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}
		}

		public override void ShortFMReportByNumbers(int startNumber, int endNumber)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				SendCommand(DeviceCommands.PrintShortFMByNumbers, identity, startNumber.ToString(CultureInfo.InvariantCulture) + StringDecoder.GetString(442636743) + endNumber.ToString(CultureInfo.InvariantCulture));

				ReadResult(DeviceCommands.PrintShortFMByNumbers, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}
		}

		public override void DetailFMReportByDates(DateTime startDate, DateTime endDate)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				// Dates are rendered in invariant culture, so the text does not depend on the
				// machine's regional settings.
				SendCommand(DeviceCommands.PrintFMByDates, identity, startDate.ToString(CultureInfo.InvariantCulture) + StringDecoder.GetString(442636743) + endDate.ToString(CultureInfo.InvariantCulture));

				ReadResult(DeviceCommands.PrintFMByDates, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}
		}

		public override void ShortFMReportByDates(DateTime startDate, DateTime endDate)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				SendCommand(DeviceCommands.PrintShortFMByDates, identity, startDate.ToString(CultureInfo.InvariantCulture) + StringDecoder.GetString(442636743) + endDate.ToString(CultureInfo.InvariantCulture));

				ReadResult(DeviceCommands.PrintShortFMByDates, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}
		}
		#endregion

		#region Cash Drawer

		public override void RegisterCash(double amount)
		{
			var errorState = Submit(() =>
			{
				var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

				// The amount is written in invariant culture, so the decimal separator is always a
				// dot.
				SendCommand(DeviceCommands.RegisterCash, identity, amount.ToString(CultureInfo.InvariantCulture));

				ReadResult(DeviceCommands.RegisterCash, identity, out var result, out var errorState);

				return errorState;
			});

			if (errorState == null)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442653435), HardwareErrorSeverity.Critical));
			}

			if (errorState.Errors.Count > 0)
			{
				throw new HardwareErrorException(errorState);
			}
		}
		#endregion

		#region Private Methods

		private ErrorState CreateReport(object data, string command, out string receiptID)
		{
			// TypeNameHandling.All embeds .NET type names in the JSON, so the reader can rebuild
			// the exact receipt type.
			var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });

			var jsonitems = new List<string>();
			// The JSON is cut into pieces of at most 2800 characters. For example, 6000 characters
			// become pieces of 2800, 2800 and 400.
			while (json.Length > 0)
			{
				var length = Math.Min(json.Length, 2800);
				jsonitems.Add(json.Substring(0, length));
				json = json.Substring(length);
			}

			// All pieces share one identity and carry the piece count and a zero-based index, so
			// the reader can reassemble them in order.
			var identity = new Random().Next().ToString(CultureInfo.InvariantCulture);

			for (var i = 0; i < jsonitems.Count; i++)
			{
				InternalLogEntry.AddNew(string.Format(StringDecoder.GetString(442636708), connectParameters, '\u0001', identity,
					jsonitems.Count.ToString(CultureInfo.InvariantCulture), i.ToString(CultureInfo.InvariantCulture), jsonitems[i], command));
			}

			// Receipts get 30 seconds to be answered, compared with 20 seconds for plain commands.
			ReadResult(command, identity, 30, out receiptID, out var errorState);

			return errorState;
		}

		private void SendCommand(DeviceCommands command, string identity, string data)
		{
			InternalLogEntry.AddNew(string.Format(StringDecoder.GetString(442636924), connectParameters, '\u0001', command, '\u0001', identity, '\u0001', data, '\u0001'));
		}

		private void ReadResult(DeviceCommands command, string identity, out string receiptId, out ErrorState errorState)
		{
			// Plain commands are matched by their enum name and wait 20 seconds.
			ReadResult(command.ToString(), identity, 20, out receiptId, out errorState);
		}

		private void ReadResult(string command, string identity, int seconds, out string receiptId, out ErrorState errorState)
		{
			// The filter selects entries for this port, command and identity. The reply message
			// itself is then checked against a pattern with named groups.
			var filter = string.Format(StringDecoder.GetString(442636810), connectParameters, '\u0001',
				command, '\u0001', identity, '\u0001');
			// The deadline is measured in local wall-clock time from the start of the wait.
			var dateTime = DateTime.Now.AddSeconds(seconds);

			receiptId = null;

			errorState = null;

			// Polls every 100 ms until the deadline. If nothing matches in time, both outputs stay
			// null, which callers report as a timeout.
			while (DateTime.Now < dateTime)
			{
				var records = InternalLogEntry.GetAll(filter);

				if (records.Count == 0)
				{
					Thread.Sleep(100);

					continue;
				}

				// Only the first record returned is parsed on each pass.
				var regex = System.Text.RegularExpressions.Regex.Match(records[0].Message, string.Format(StringDecoder.GetString(442637018),
					connectParameters, '\u0001', command, identity));

				if (regex.Success)
				{
					receiptId = regex.Groups[StringDecoder.GetString(442637178)].Value;

					var result = regex.Groups[StringDecoder.GetString(442637167)].Value;

					// An empty result group produces a new ErrorState. Otherwise the group is
					// deserialized as JSON into one.
					errorState = string.IsNullOrWhiteSpace(result) ? new ErrorState() : JsonConvert.DeserializeObject<ErrorState>(result);
				}

				// Every record returned by the filter is deleted, matched or not, so a record that
				// fails the pattern is consumed and not retried.
				InternalLogEntry.Delete(records.Select(x => x.Id).ToArray());

				if (regex.Success)
				{
					break;
				}
			}
		}

		private ErrorState Submit(Func<ErrorState> func)
		{
			// The caller's transaction is detached for the duration of func, so the log entries
			// written and polled here are not part of it.
			var transactionContext = TransactionContext.GetCurrent(BusinessDomain.DataAccessProvider);

			try
			{
				if (transactionContext != null)
				{
					TransactionContext.SetCurrent(null, BusinessDomain.DataAccessProvider);
				}

				var errorState = func();

				// The outcome is copied into lastErrorState, which the precondition checks in
				// other methods also use.
				lastErrorState.Load(errorState);

				return errorState;
			}
			finally
			{
				// Restored in finally, so the caller's transaction returns even if func throws.
				if (transactionContext != null)
				{
					TransactionContext.SetCurrent(transactionContext, BusinessDomain.DataAccessProvider);
				}
			}
		}

		private ErrorState SubmitNonFiscalReceipt()
		{
			// The non-fiscal receipt is sent with the same chunking and 30-second wait as fiscal
			// receipts, and its receipt id is discarded.
			return CreateReport(nonFiscalReceipt, StringDecoder.GetString(442637187), out _);
		}
		#endregion

		#region Driver Authentication & License

		public string Name => StringDecoder.GetString(442637080);
		public string Description => Translator.GetString(StringDecoder.GetString(442637093));

		public string LicenseType
		{
			get { return Translator.GetString(StringDecoder.GetString(442649155), StringDecoder.GetString(442649209)); }
		}

		public LicenseConsumerStatus Status
		{
			// Valid only while Reinit has found an active license.
			get { return license != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid; }
		}

		public void Reinit()
		{
			// Called from Initialize. A null result switches AddItem to its limited mode.
			license = new LicenseManager ().FindActiveLicense (true);
		}
		#endregion

		#region IDisposable

		public override void Dispose()
		{
			// Undoes the registration made in Initialize.
			BusinessDomain.UnregisterLicenseConsumer(this);

			base.Dispose();
		}
		#endregion
	}
	#endregion
}
