/// <summary>The type names of this part's payment processors that other classes look them up by.</summary>
static class PaymentProcessors
{
	public const string Cashmatic = "Cashmatic";
}
