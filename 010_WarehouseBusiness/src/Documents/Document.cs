using Warehouse.Business.Documenting;

namespace Warehouse.Business.Documents
{
	/// <summary>A document printed for an operation on its form (a receipt, a protocol), which several can be printed of at once.</summary>
	public abstract class Document : DocumentBase
	{
		public override object Clone ()
		{
			return MemberwiseClone ();
		}

		/// <summary>The formats a form shows a page's number and the number of pages in.</summary>
		public static string CurrentPageFormat => Translator.GetString ("Page {0}");
		public static string TotalPagesFormat => Translator.GetString ("of {0}");

		/// <summary>The name of the program the document is printed by.</summary>
		public static string ProductId => Warehouse.Data.DataHelper.ProductName;

		/// <summary>Gives the lines the item and partner codes they print with; the documents with no such lines leave it empty.</summary>
		public virtual void SetItemPartnerCodes ()
		{
		}
	}
}
