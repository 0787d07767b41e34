namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		/// <summary>Whether saving a sale also issues its invoice (a setup purpose makes it a custom default).</summary>
		[ConfigurationMember ("false")]
		public bool AutoCreateInvoiceOnSale { get; set; }
	}
}
