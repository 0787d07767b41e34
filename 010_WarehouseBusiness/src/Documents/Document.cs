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

		/// <summary>Gives the lines the item and partner codes they print with; the documents with no such lines leave it empty.</summary>
		public virtual void SetItemPartnerCodes ()
		{
		}
	}
}
