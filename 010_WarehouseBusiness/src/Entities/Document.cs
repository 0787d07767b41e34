using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>An operation as a document made with a partner; here only the fields report queries name.</summary>
	public partial class Document
	{
		public static class Fields
		{
			public static readonly DbField PartnerId = DataField.PartnerId;
		}
	}
}
