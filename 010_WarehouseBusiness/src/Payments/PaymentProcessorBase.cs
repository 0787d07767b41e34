using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Payments
{
	/// <summary>
	/// A payment processor, registered at /Warehouse/Business/PaymentProcessor: for each enabled
	/// PaymentProcessor record the program connects one of its type with the record's settings,
	/// and the payments of the types it handles go through it before they are saved.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/PaymentProcessor")]
	public abstract class PaymentProcessorBase : PaymentProcessorInfo
	{
		/// <summary>The type name of the hotel link that the sales of the day are sent to at its end.</summary>
		public const string VendusTypeName = "Vendus";

		/// <summary>The settings this processor was connected with.</summary>
		protected PaymentProcessorParametersCollection connectParams;

		/// <summary>Takes the settings; the processor opens its device or service when it first needs it.</summary>
		public virtual void Connect (PaymentProcessorParametersCollection parameters)
		{
			connectParams = parameters;
		}

		/// <summary>Lets go of the device or service; the next payment connects again.</summary>
		public virtual void Disconnect ()
		{
		}

		/// <summary>Charges a payment before it is saved; a payment that is not this processor's is left as it is.</summary>
		public virtual PaymentProcessorResult ProcessPayment (Payment payment)
		{
			return PaymentProcessorResult.NotProcessed;
		}

		/// <summary>Called once the payment is saved.</summary>
		public virtual PaymentProcessorResult PaymentCommitted (Payment payment)
		{
			return PaymentProcessorResult.NotProcessed;
		}

		/// <summary>Called before a saved payment is deleted: a processor may take the charge back.</summary>
		public virtual PaymentProcessorResult PaymentDeleting (Payment payment)
		{
			return PaymentProcessorResult.NotProcessed;
		}
	}
}
