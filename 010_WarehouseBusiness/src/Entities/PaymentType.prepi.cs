namespace Warehouse.Business.Entities
{
	public partial class PaymentType
	{
		/// <summary>The revision the payment type was last changed in; the POS terminals load the types newer than theirs.</summary>
		public int Nomrev { get; set; }
	}
}
