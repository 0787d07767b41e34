using System.Threading;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Mono.Addins;

namespace Warehouse.Business.Devices
{
	/// <summary>
	/// The devices the operations are finished on (BusinessDomain.DeviceManager): the enabled devices
	/// (Device) are connected through their drivers by purpose when one of them is first asked for,
	/// and again after DisconnectDevices. A device that fails to connect is logged and left out,
	/// and a command for it is refused with a device error that the user may retry.
	/// </summary>
	public partial class DeviceManager : DeviceManagerBase
	{
		private readonly object syncRoot = new object ();
		private readonly List<IConnectableDevice> connected = new List<IConnectableDevice> ();
		private readonly List<IKitchenPrinterController> kitchenPrinters = new List<IKitchenPrinterController> ();
		private bool devicesConnected;
		private ICashReceiptPrinterController cashReceiptPrinter;
		private IConnectableDevice salesDataController;
		private IConnectableDevice customerOrderPrinter;
		private IExternalDisplayController externalDisplay;
		private IElectronicScaleController electronicScale;
		private readonly ManualResetEvent basicHardwareInitialized = new ManualResetEvent (false);

		/// <summary>Held while an operation is finished, so that two are never printed at once.</summary>
		public Semaphore FinalizeOperationLock { get; } = new Semaphore (1, 1);

		public event EventHandler<HandleHardwareErrorArgs> HardwareErrorMessage;
		public event EventHandler<ProgressStartEventArgs> ReceiptPrintStart;
		public event EventHandler ReceiptPrintEnd;
		public event EventHandler<ProgressStartEventArgs> MeasuringWeightStart;
		public event EventHandler MeasuringWeightEnd;
		/// <summary>Raised before a command that shows its own dialog runs.</summary>
		public event EventHandler DialogShown;
		/// <summary>Raised while a device command is waited on.</summary>
		public event EventHandler HardwareResponseWaitPoll;
		public event EventHandler ElectronicScaleChanged;
		public event EventHandler<FinalizeOperationEventArgs> AfterOperationFinalized;
		/// <summary>Raised for the customer display (a window on a monitor) beside the external display device.</summary>
		public event EventHandler ClientDisplayShowRegisterClosed;
		public event EventHandler ClientDisplayShowWelcomeMessage;
		public event EventHandler<DisplaySaleDetailEventArgs> ClientDisplayShowSaleDetail;
		public event EventHandler<DisplayTotalEventArgs> ClientDisplayShowTotal;
		public event EventHandler<DisplayPaymentEventArgs> ClientDisplayShowPayment;

		public override ICashReceiptPrinterController CashReceiptPrinterDriver { get { ConnectDevices (); return cashReceiptPrinter; } }

		public override IConnectableDevice SalesDataControllerDriver { get { ConnectDevices (); return salesDataController; } }

		/// <summary>The printer of the customers' orders: a receipt printer or a kitchen printer.</summary>
		public override IConnectableDevice CustomerOrderPrinter { get { ConnectDevices (); return customerOrderPrinter; } }

		public bool CustomerOrderPrinterConnected => CustomerOrderPrinter != null;

		public List<IKitchenPrinterController> KitchenPrinters { get { ConnectDevices (); return kitchenPrinters; } }

		public override IExternalDisplayController ExternalDisplayDriver { get { ConnectDevices (); return externalDisplay; } }

		public IElectronicScaleController ElectronicScaleDriver { get { ConnectDevices (); return electronicScale; } }

		public bool ElectronicScaleConnected => ElectronicScaleDriver != null;

		public override WaitHandle BasicHardwareInitialized { get { ConnectDevices (); return basicHardwareInitialized; } }

		/// <summary>Connects each enabled device by its purposes, once until DisconnectDevices.</summary>
		public void ConnectDevices ()
		{
			lock (syncRoot) {
				if (devicesConnected || BusinessDomain.DataAccessProvider == null)
					return;
				devicesConnected = true;
				foreach (Device device in Device.GetAll ().Where (d => d.IsActive && d.Purpose != DevicePurpose.None)) {
					IConnectableDevice driver;
					try {
						driver = ConnectDevice (device);
					} catch (Exception ex) {
						ErrorHandling.LogException (ex, "Device " + device.Name + " did not connect");
						continue;
					}
					connected.Add (driver);
					if ((device.Purpose & DevicePurpose.CashReceiptPrinter) != 0 && cashReceiptPrinter == null)
						cashReceiptPrinter = driver as ICashReceiptPrinterController;
					if ((device.Purpose & DevicePurpose.SalesDataController) != 0 && salesDataController == null)
						salesDataController = driver as ISalesDataController;
					if ((device.Purpose & DevicePurpose.CustomerOrderPrinter) != 0 && customerOrderPrinter == null)
						customerOrderPrinter = driver;
					if ((device.Purpose & DevicePurpose.KitchenPrinter) != 0 && driver is IKitchenPrinterController kitchenPrinter)
						kitchenPrinters.Add (kitchenPrinter);
					if ((device.Purpose & DevicePurpose.ExternalDisplay) != 0 && externalDisplay == null)
						externalDisplay = driver as IExternalDisplayController;
					if ((device.Purpose & DevicePurpose.ElectronicScale) != 0 && electronicScale == null)
						electronicScale = driver as IElectronicScaleController;
				}
			}
			basicHardwareInitialized.Set ();
			if (electronicScale != null)
				ElectronicScaleChanged?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Disconnects the devices; the next one asked for connects them again with their current settings.</summary>
		public void DisconnectDevices ()
		{
			bool hadScale;
			lock (syncRoot) {
				hadScale = electronicScale != null;
				foreach (IConnectableDevice driver in connected)
					DisconnectDevice (driver);
				connected.Clear ();
				kitchenPrinters.Clear ();
				cashReceiptPrinter = null;
				salesDataController = customerOrderPrinter = null;
				externalDisplay = null;
				electronicScale = null;
				devicesConnected = false;
				basicHardwareInitialized.Reset ();
			}
			if (hadScale)
				ElectronicScaleChanged?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Makes the device's driver, connects it with the device's settings and initializes it.</summary>
		public override IConnectableDevice ConnectDevice (Device device)
		{
			DriverInfo info = device.DriverInfo;
			if (info == null)
				throw new HardwareErrorException (new ErrorState (string.Format (Translator.GetString ("The driver of the device \"{0}\" is not installed."), device.Name), HardwareErrorSeverity.Error));

			var driver = (IConnectableDevice) Activator.CreateInstance (info.DriverType);
			if (driver is DriverBase withOwner)
				withOwner.Owner = device;
			try {
				driver.Connect (device.GetParameters ());
				driver.Initialize ();
			} catch {
				DisconnectDevice (driver);
				throw;
			}
			return driver;
		}

		/// <summary>Disconnects the driver and lets it go (a licensed one leaves the licence consumers).</summary>
		public override void DisconnectDevice (IConnectableDevice driver)
		{
			try {
				driver.Disconnect ();
				(driver as IDisposable)?.Dispose ();
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
			}
		}

		/// <summary>The receipt printer, connected now if it was not; a device error when none is set up or it does not answer.</summary>
		public ICashReceiptPrinterController ConnectCashReceiptPrinter ()
		{
			ICashReceiptPrinterController printer = CashReceiptPrinterDriver;
			if (printer != null)
				return printer;

			printer = (ICashReceiptPrinterController) ConnectByPurpose (DevicePurpose.CashReceiptPrinter, Translator.GetString ("The fiscal printer is not connected."));
			lock (syncRoot)
				cashReceiptPrinter = printer;
			return printer;
		}

		/// <summary>The printer of the customers' orders, connected now if it was not; a device error when none is set up or it does not answer.</summary>
		public void ConnectCustomerOrderPrinter ()
		{
			if (CustomerOrderPrinter != null)
				return;

			IConnectableDevice printer = ConnectByPurpose (DevicePurpose.CustomerOrderPrinter, Translator.GetString ("The customer orders printer is not connected."));
			lock (syncRoot)
				customerOrderPrinter = printer;
		}

		private IConnectableDevice ConnectByPurpose (DevicePurpose purpose, string notConnected)
		{
			Device device = Device.GetAll ().FirstOrDefault (d => d.IsActive && (d.Purpose & purpose) != 0);
			if (device == null)
				throw new HardwareErrorException (new ErrorState (notConnected, HardwareErrorSeverity.Error));
			IConnectableDevice driver;
			try {
				driver = ConnectDevice (device);
			} catch (HardwareErrorException) {
				throw;
			} catch (Exception ex) {
				throw new HardwareErrorException (new ErrorState (notConnected, HardwareErrorSeverity.Error), ex);
			}
			lock (syncRoot)
				connected.Add (driver);
			return driver;
		}

		/// <summary>
		/// Finishes an operation: with CommitDocument it is saved with its payments first; with SaveInvoice its invoice is saved (InvoiceNumberInUseException
		/// when an issued one's number is taken); with PrintFiscal its fiscal receipt is printed, with PrintKitchen its kitchen order, with
		/// PrintCustomerOrder the customer's order. A device error is thrown for the caller to offer a retry.
		/// </summary>
		public void FinalizeOperation (FinalizeOperationOptions options)
		{
			CommitDocument (options.Action, options.Sale, options.EditedAdvancePayments, options.FinalPayments);
			if ((options.Action & FinalizeAction.SaveInvoice) != 0)
				(options.Invoice ?? options.Document)?.CommitChanges ();

			if ((options.Action & (FinalizeAction.PrintFiscal | FinalizeAction.PrintReceiptFromCashDesk)) != 0)
				PrintFiscalReceipt (options);
			if ((options.Action & FinalizeAction.PrintKitchen) != 0)
				foreach (IKitchenPrinterController printer in KitchenPrinters)
					PrintOrder (printer, options.KitchenSale ?? options.Sale, options.KitchenTitle ?? Title (options.KitchenOrderTitle, printer), options.KitchenShowPrice);
			if ((options.Action & (FinalizeAction.PrintCashReceiptOnInvoiceAlways | FinalizeAction.PrintCashReceiptOnInvoiceIfNotPrintedByDefault |
				FinalizeAction.PrintCashReceiptOnCreditNoteAlways | FinalizeAction.PrintCashReceiptOnCreditNoteIfNotPrintedByDefault)) != 0 && CustomerOrderPrinter != null && options.CashReceiptSale != null)
				PrintOrder (CustomerOrderPrinter, options.CashReceiptSale, null, true);
			if ((options.Action & FinalizeAction.PrintCustomerOrder) != 0 && CustomerOrderPrinter != null)
				PrintOrder (CustomerOrderPrinter, options.CustomerOrderSale ?? options.Sale, Title (options.CustomerOrderTitle, CustomerOrderPrinter), true);

			AfterOperationFinalized?.Invoke (this, new FinalizeOperationEventArgs (options));
		}

		private void PrintFiscalReceipt (FinalizeOperationOptions options)
		{
			Sale sale = options.CashReceiptSale ?? options.Sale;
			if (SalesDataControllerDriver is ISalesDataController controller) {
				RunPrinting (() => controller.SignSale (sale, options.FinalPayments), options.SilentMode);
				return;
			}

			ICashReceiptPrinterController printer = ConnectCashReceiptPrinter ();
			var payments = options.FinalPayments.Count > 0 ? options.FinalPayments.Select (p => (p.Quantity, PaymentType.GetById (p.TypeId)?.BaseType ?? BasePaymentType.Cash, p.Id)) :
				new [] { (sale.TotalPlusVAT, PaymentType.GetById (options.Invoice?.PaymentMethodId ?? 0)?.BaseType ?? BasePaymentType.Cash, 0L) };
			RunPrinting (() => {
				try {
					printer.OpenFiscal ();
					foreach (SaleDetail detail in sale.Details) {
						VATGroup vatGroup = detail.VatGroup;
						FiscalPrinterTaxGroup taxGroup = Enum.TryParse (vatGroup?.Code, true, out FiscalPrinterTaxGroup group) ? group : FiscalPrinterTaxGroup.Default;
						printer.AddItem (detail.ItemCode, detail.ItemName, detail.Quantity, detail.MUnitName, detail.PriceOutPlusVAT,
							detail.VatRate, -detail.Discount, taxGroup, detail.ItemId);
					}
					foreach (var (amount, type, id) in payments)
						printer.Payment (amount, type, id);
					printer.CloseFiscal (out _);
				} catch (HardwareErrorException) {
					try {
						printer.CancelFiscalOperation (out _);
					} catch (HardwareErrorException ex) {
						ErrorHandling.LogException (ex);
					}
					throw;
				}
			}, options.SilentMode);
		}

		private static string Title (ReceiptTitleType? titleType, IConnectableDevice printer) =>
			titleType == null ? null : GetReceiptTitleString (titleType.Value, printer);

		private static void PrintOrder (IConnectableDevice printer, Sale sale, string title, bool showPrice)
		{
			var lines = new List<string> ();
			if (!string.IsNullOrEmpty (title))
				lines.Add (title);
			lines.AddRange (sale.Details.Select (d => d.Quantity.ToString ("0.###") + " x " + d.ItemName +
				(showPrice ? " " + Currency.ToString (d.TotalPlusVAT, PriceType.Sale) : string.Empty)));
			if (showPrice)
				lines.Add (Translator.GetString ("Total") + " " + Currency.ToString (sale.TotalPlusVAT, PriceType.Sale));

			if (printer is IKitchenPrinterController kitchenPrinter) {
				foreach (string line in lines)
					kitchenPrinter.PrintFreeText (line);
				kitchenPrinter.PaperCut ();
			} else if (printer is ICashReceiptPrinterController receiptPrinter) {
				receiptPrinter.OpenNonFiscal (false);
				foreach (string line in lines)
					receiptPrinter.PrintTextNonFiscal (line);
				receiptPrinter.CloseNonFiscal ();
			}
		}

		/// <summary>Prints; after a device error (a printer whose line broke is one) the devices connect again for the retry.</summary>
		private void RunPrinting (Action print, bool silent = false)
		{
			if (!silent)
				ReceiptPrintStart?.Invoke (this, new ProgressStartEventArgs (Translator.GetString ("Printing receipt...")));
			try {
				print ();
			} catch (HardwareErrorException) {
				DisconnectDevices ();
				throw;
			} catch (System.IO.IOException ex) {
				DisconnectDevices ();
				throw new HardwareErrorException (new ErrorState (ex.Message, HardwareErrorSeverity.Error), ex);
			} finally {
				if (!silent)
					ReceiptPrintEnd?.Invoke (this, EventArgs.Empty);
			}
		}

		public void OpenCashDrawer (FinalizeOperationOptions options = null)
		{
			if (CashReceiptPrinterDriver is ICashReceiptPrinterController printer && printer.SupportedCommands.Contains (DeviceCommands.OpenCashDrawer))
				printer.OpenCashDrawer ();
		}

		/// <summary>Cancels the fiscal receipt left open on the receipt printer; <paramref name="annulled"/> tells whether one was.</summary>
		public void CancelFiscalReceipt (ref bool annulled)
		{
			CancelReceipt (CashReceiptPrinterDriver, ref annulled);
		}

		/// <summary>Cancels the receipt left open on the sales data controller, when it prints receipts.</summary>
		public void CancelCollectSalesDataReceipt (ref bool annulled)
		{
			CancelReceipt (SalesDataControllerDriver as ICashReceiptPrinterController, ref annulled);
		}

		private static void CancelReceipt (ICashReceiptPrinterController printer, ref bool annulled)
		{
			if (printer == null || !printer.SupportedCommands.Contains (DeviceCommands.CancelFiscalOperation))
				return;
			printer.CancelFiscalOperation (out bool cancelled);
			annulled |= cancelled;
		}

		/// <summary>Tells the customer on the display that the scanned code is no item.</summary>
		public void BarcodeScannerItemNotFound ()
		{
			ShowOnDisplay (Translator.GetString ("Item not found"), string.Empty);
		}

		/// <summary>Shows the total on the customer display, when there is one.</summary>
		public void DisplayTotal (double total)
		{
			ShowOnDisplay (Translator.GetString ("Total"), Currency.ToString (total, PriceType.Sale));
			ClientDisplayShowTotal?.Invoke (this, new DisplayTotalEventArgs (total));
		}

		public void DisplayPayment (double total, double received)
		{
			ShowOnDisplay (Translator.GetString ("Total") + " " + Currency.ToString (total, PriceType.Sale),
				Translator.GetString ("Change") + " " + Currency.ToString (Math.Max (0, received - total), PriceType.Sale));
			ClientDisplayShowPayment?.Invoke (this, new DisplayPaymentEventArgs (total, received));
		}

		public void DisplaySaleDetail (Operation operation, List<OperationDetail> details, OperationDetail detail)
		{
			ShowOnDisplay (detail.ItemName, detail.Quantity.ToString ("0.###") + " x " + Currency.ToString (detail.PriceOutPlusVAT, PriceType.Sale));
			ClientDisplayShowSaleDetail?.Invoke (this, new DisplaySaleDetailEventArgs (operation, details, detail));
		}

		private void ShowOnDisplay (string upper, string lower)
		{
			IExternalDisplayController display = ExternalDisplayDriver;
			if (display == null)
				return;
			display.DisplayClear ();
			display.DisplayUpperText (DriverBase.GetAlignedString (upper, display.DisplayCharsPerLine));
			display.DisplayLowerText (DriverBase.GetAlignedString (lower, display.DisplayCharsPerLine, DriverBase.TextAlign.Right));
		}

		/// <summary>Reads the weight from the connected scale; a device error when there is none.</summary>
		public double GetWeightFromElectronicScale (double price = 0, Action onMeasuring = null)
		{
			IElectronicScaleController scale = ElectronicScaleDriver ??
				throw new HardwareErrorException (new ErrorState (Translator.GetString ("The electronic scale is not connected."), HardwareErrorSeverity.Error));
			return GetWeightFromElectronicScale (scale, syncRoot, price, onMeasuring);
		}

		/// <summary>Reads the weight from the connected scale, showing the message that asks for the item to be put on it while it measures.</summary>
		public double GetWeightFromElectronicScale (double price, Func<string> measuringMessage)
		{
			IElectronicScaleController scale = ElectronicScaleDriver ??
				throw new HardwareErrorException (new ErrorState (Translator.GetString ("The electronic scale is not connected."), HardwareErrorSeverity.Error));
			return GetWeightFromElectronicScale (scale, syncRoot, price, null, measuringMessage ());
		}

		public double GetWeightFromElectronicScale (IElectronicScaleController scale, object scaleLock, double price, Action onMeasuring, string measuringText = null)
		{
			MeasuringWeightStart?.Invoke (this, new ProgressStartEventArgs (measuringText ?? Translator.GetString ("Measuring weight...")));
			try {
				onMeasuring?.Invoke ();
				double weight;
				lock (scaleLock) {
					if (price > 0 && scale.SupportedCommands.Contains (DeviceCommands.SetPrice))
						scale.SetPrice (price);
					scale.GetWeight (out weight);
				}
				return weight;
			} finally {
				MeasuringWeightEnd?.Invoke (this, EventArgs.Empty);
			}
		}

		/// <summary>Asks the handlers of HardwareErrorMessage what to do about a device error; no handler means no retry.</summary>
		public HardwareErrorResponse HandleHardwareError (HardwareErrorException ex, MessageButtons buttons = MessageButtons.Retry | MessageButtons.Cancel)
		{
			var args = new HandleHardwareErrorArgs (ex, buttons);
			HardwareErrorMessage?.Invoke (this, args);
			return args.Response;
		}

		/// <summary>
		/// Runs a device command: with <paramref name="interactive"/> the command shows its own dialog (DialogShown is raised first),
		/// with <paramref name="subscribe"/> the waiting is announced (HardwareResponseWaitPoll). Device errors reach the caller.
		/// </summary>
		public override void TryDeviceCommand (Action command, bool interactive = false, bool subscribe = true)
		{
			if (interactive)
				DialogShown?.Invoke (this, EventArgs.Empty);
			if (subscribe)
				HardwareResponseWaitPoll?.Invoke (this, EventArgs.Empty);
			command ();
		}

		/// <summary>
		/// Runs a command of the receipt printer as TryDeviceCommand does; a device error is handed to HandleHardwareError with
		/// <paramref name="showButtons"/>, and the command runs again, with the answer, while the user asks to retry.
		/// True when it ran through.
		/// </summary>
		public bool TryReceiptPrinterCommand (Action<HardwareErrorResponse> command, bool interactive = false, bool subscribe = true, MessageButtons showButtons = MessageButtons.All)
		{
			HardwareErrorResponse response = default;
			while (true) {
				try {
					TryDeviceCommand (() => command (response), interactive, subscribe);
					return true;
				} catch (HardwareErrorException ex) {
					response = HandleHardwareError (ex, showButtons);
					if (!response.Retry)
						return false;
				}
			}
		}

		/// <summary>Runs the command when a sales data controller or a receipt printer is connected; a device error otherwise.</summary>
		public bool TrySalesControllerOrCashReceiptPrinterCommand (Action command, MessageButtons showButtons = MessageButtons.All)
		{
			return TryReceiptPrinterCommand (response => {
				if (SalesDataControllerDriver == null)
					ConnectCashReceiptPrinter ();
				command ();
			}, true, false, showButtons);
		}

		/// <summary>Finishes a return of a sale as FinalizeOperation finishes a sale.</summary>
		public void FinalizeOperation (FinalizeOperationRetOptions options)
		{
			CommitDocument (options.Action, options.RetSale, options.EditedAdvancePayments, options.FinalPayments);
		}

		/// <summary>
		/// With CommitDocument the operation is saved with its payments; with CollectSaleData the
		/// enabled collectors (/Warehouse/Business/Devices/CollectOperationData) sign it with its final payments.
		/// </summary>
		private static void CommitDocument (FinalizeAction action, Operation operation, BindList<Payment> payments, BindList<Payment> finalPayments)
		{
			if ((action & FinalizeAction.CommitDocument) != 0) {
				operation.Payments.AddRange (payments);
				operation.CommitChanges ();
			}

			if ((action & FinalizeAction.CollectSaleData) != 0 && AddinManager.IsInitialized)
				foreach (ICollectOperationData collector in AddinManager.GetExtensionObjects<ICollectOperationData> ())
					if (collector.IsEnable ())
						collector.CollectAndSignOperations (operation, finalPayments);
		}
	}
}
