namespace Warehouse.Business.Documents
{
	/// <summary>
	/// An invoice in its international form (Invoice.GetInternational, printed when the invoice's
	/// print options ask for it), with a form of its own (015's InternationalInvoiceFormProvider).
	/// </summary>
	public class InternationalInvoice : Invoice
	{
		public override string FormName => "InternationalInvoice";

		public override bool IsInternational => true;
	}
}
