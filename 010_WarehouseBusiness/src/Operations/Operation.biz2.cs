namespace Warehouse.Business.Operations
{
	public abstract partial class Operation
	{
		public string LocationCode { get; set; }
		public string PartnerCode { get; set; }
		/// <summary>Whether the prices the operation was given include their VAT.</summary>
		public bool BasePricesOnPricePlusVAT { get; set; }
	}

	public abstract partial class Operation<T>
	{
		public void RemoveDetail (int index, bool logChange)
		{
			details.RemoveAt (index);
		}
	}
}
