// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.PrintServer
{
	/// <summary>
	/// Immutable payment entry for a cash receipt. The constructor sets the payment type id and the
	/// amount, and neither can be changed afterwards.
	/// </summary>
	public class PrintServerCashReceiptPayment
	{
		#region Private members

		private readonly long paymentTypeId;
		private readonly double amount;

		#endregion

		#region Constructors

		public PrintServerCashReceiptPayment(long paymentTypeId, double amount)
		{
			this.paymentTypeId = paymentTypeId;
			this.amount = amount;
		}

		#endregion

		public long PaymentTypeId => this.paymentTypeId;

		public double Amount => this.amount;
	}
}
