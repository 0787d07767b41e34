using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// What the parts ask of the device manager (BusinessDomain.DeviceManager): the connected devices by purpose,
	/// connecting one device, running a device command, the printers' identification and the titles of receipts.
	/// </summary>
	public abstract class DeviceManagerBase
	{
		public abstract ICashReceiptPrinterController CashReceiptPrinterDriver { get; }

		public abstract IConnectableDevice SalesDataControllerDriver { get; }

		public abstract IConnectableDevice CustomerOrderPrinter { get; }

		public abstract IExternalDisplayController ExternalDisplayDriver { get; }

		public bool CashReceiptPrinterConnected => CashReceiptPrinterDriver != null;

		public bool ExternalDisplayConnected => ExternalDisplayDriver != null;

		/// <summary>Set once the enabled devices have been connected.</summary>
		public abstract WaitHandle BasicHardwareInitialized { get; }

		public abstract IConnectableDevice ConnectDevice (Device device);

		public abstract void DisconnectDevice (IConnectableDevice driver);

		public abstract void TryDeviceCommand (Action command, bool interactive = false, bool subscribe = true);

		/// <summary>
		/// Reads the printer's serial and fiscal memory numbers into <paramref name="fiscalDeviceSerial"/> and
		/// <paramref name="fiscalDeviceId"/>; a device error goes to <paramref name="hardwareError"/> and leaves them as they were.
		/// </summary>
		public void GetFiscalDeviceIds (ICashReceiptPrinterController printer, ref string fiscalDeviceId, ref string fiscalDeviceSerial, ref HardwareErrorException hardwareError)
		{
			if (!printer.SupportedCommands.Contains (DeviceCommands.GetSerialNumbers))
				return;
			try {
				string serial = null, fiscalMemorySerial = null;
				TryDeviceCommand (() => printer.GetSerialNumbers (out serial, out fiscalMemorySerial));
				fiscalDeviceSerial = serial;
				fiscalDeviceId = fiscalMemorySerial;
			} catch (HardwareErrorException ex) {
				hardwareError = ex;
			}
		}

		/// <summary>Looks for a certificate among the user's and the machine's personal ones and hands the first that matches to <paramref name="action"/>.</summary>
		public bool TryFindInstalledX509Certificate (Func<X509Certificate2, bool> match, Action<X509Certificate2> action)
		{
			foreach (StoreLocation location in new [] { StoreLocation.CurrentUser, StoreLocation.LocalMachine }) {
				var store = new X509Store (StoreName.My, location);
				try {
					store.Open (OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
					X509Certificate2 certificate = store.Certificates.Cast<X509Certificate2> ().FirstOrDefault (match);
					if (certificate == null)
						continue;
					action (certificate);
					return true;
				} catch (CryptographicException) {
				} finally {
					store.Close ();
				}
			}
			return false;
		}

		/// <summary>The title a driver prints at the top of a receipt of the given kind.</summary>
		public static string GetReceiptTitleString (ReceiptTitleType titleType, IConnectableDevice driver)
		{
			switch (titleType) {
				case ReceiptTitleType.CashReceipt:
					return Translator.GetString ("CASH RECEIPT");
				case ReceiptTitleType.CustomerOrder:
				case ReceiptTitleType.CustomerOrderNotFiscalizedWithVatCustomerOrder:
					return Translator.GetString ("CUSTOMER RECEIPT");
				case ReceiptTitleType.DeliveryNote:
					return Translator.GetString ("DELIVERY NOTE");
				case ReceiptTitleType.KitchenOrder:
				case ReceiptTitleType.NewOrder:
					return Translator.GetString ("KITCHEN ORDER");
				case ReceiptTitleType.KitchenOrderDeletion:
					return Translator.GetString ("DELETED ORDER");
				case ReceiptTitleType.PaymentNote:
					return Translator.GetString ("PAYMENT NOTE");
				default:
					return Translator.GetString ("NON-FISCAL RECEIPT");
			}
		}
	}
}
