using Warehouse.Business.Operations;

namespace Warehouse.Business.Devices
{
	/// <summary>
	/// The devices the operations are finished on (BusinessDomain.DeviceManager). No fiscal
	/// printer is connected through it in this build, so a fiscal receipt it is asked for is
	/// refused with a device error.
	/// </summary>
	public partial class DeviceManager
	{
		/// <summary>
		/// Finishes an operation: with CommitDocument it is saved with its payments first; with SaveInvoice its invoice is saved (InvoiceNumberInUseException
		/// when an issued one's number is taken); with PrintFiscal its fiscal receipt is printed.
		/// </summary>
		public void FinalizeOperation (FinalizeOperationOptions options)
		{
			CommitDocument (options.Action, options.Sale, options.EditedAdvancePayments, options.FinalPayments);
			if ((options.Action & FinalizeAction.SaveInvoice) != 0 && options.Invoice != null)
				options.Invoice.CommitChanges ();

			if ((options.Action & FinalizeAction.PrintFiscal) != 0)
				throw new HardwareErrorException (new ErrorState (Translator.GetString ("The fiscal printer is not connected."), HardwareErrorSeverity.Error));
		}
	}
}
