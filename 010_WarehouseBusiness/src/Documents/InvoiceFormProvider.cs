using System.Xml.Linq;
using Mono.Addins;
using Warehouse.Business.Documenting;

namespace Warehouse.Business.Documents
{
	/// <summary>The printed form of an invoice, from the template that ships with the program.</summary>
	[Extension ("/Warehouse/Business/Documenting/FormTemplate")]
	public class InvoiceFormProvider : CustomFormProvider
	{
		protected override DocumentBase CreateSampleDocument ()
		{
			return new Invoice ();
		}

		public override XElement GetFormRoot ()
		{
			return BusinessHelper.LoadXML (typeof (InvoiceFormProvider).Assembly, "Warehouse.Business.Documents.Invoice.xml")?.Root;
		}
	}
}
