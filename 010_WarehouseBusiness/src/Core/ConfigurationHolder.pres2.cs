namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		/// <summary>Whether saving an item asks before a sale price lower than its purchase price.</summary>
		[ConfigurationMember ("true", DbKey = "WarnPricesSaleLowerThanPurchase")]
		public bool WarnPricesSaleLowerThanPurchase { get; set; }
	}
}
