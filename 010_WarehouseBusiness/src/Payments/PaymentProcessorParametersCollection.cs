namespace Warehouse.Business.Payments
{
	/// <summary>The settings a payment processor is connected with, by parameter.</summary>
	public class PaymentProcessorParametersCollection : Dictionary<PaymentProcessorParameters, object>
	{
	}
}
