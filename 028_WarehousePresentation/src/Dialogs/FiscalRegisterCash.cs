using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Cash put into or taken out of the drawer of the fiscal register: the amount asked for is
	/// registered on the cash receipt printer (a withdrawal as a negative amount).
	/// </summary>
	public class FiscalRegisterCash : ChooseNumber
	{
		readonly global::RegisterCashDirection direction;
		readonly bool registerOnDevice;

		/// <param name="allowDecimal">Whether the amount may have a fraction.</param>
		/// <param name="registerOnDevice">Whether the amount is registered on the cash receipt printer once it is given.</param>
		public FiscalRegisterCash (global::RegisterCashDirection direction, bool allowDecimal, bool registerOnDevice)
			: base (null, false, allowDecimal, null, null)
		{
			this.direction = direction;
			this.registerOnDevice = registerOnDevice;
			DialogControl.Title = direction == RegisterCashDirection.Deposit ? Translator.GetString ("Cash in") : Translator.GetString ("Cash out");
		}

		public override ResponseType Run ()
		{
			ResponseType response = base.Run ();
			ICashReceiptPrinterController printer = BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
			if (response == ResponseType.Ok && registerOnDevice && printer != null)
				printer.RegisterCash (direction == RegisterCashDirection.Deposit ? GetNumber () : -GetNumber ());
			return response;
		}
	}
}
