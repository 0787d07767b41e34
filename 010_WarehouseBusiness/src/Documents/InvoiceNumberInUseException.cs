namespace Warehouse.Business.Documents
{
	/// <summary>An invoice is saved under a number that another invoice has.</summary>
	public class InvoiceNumberInUseException : Exception
	{
		public InvoiceNumberInUseException (string number)
			: base (string.Format (Translator.GetString ("Invoice number {0} is already used."), number))
		{
		}
	}
}
