namespace Warehouse.Business.Payments
{
	/// <summary>The picture a payment prompt shows the customer: what to do with the card.</summary>
	public enum CardImage
	{
		None,
		INSERT_CHIP,
		ENTER_PIN,
		REMOVE_CARD
	}
}
