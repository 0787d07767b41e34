using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// What the payment window (EditNewPayment) hands to the page that saves the operation: the
	/// payments entered, the payment widgets' choices, and those widgets' work after the save.
	/// </summary>
	public class PaymentSettings
	{
		/// <summary>The page the payments were entered for.</summary>
		public WbpOperationBase Page { get; set; }

		/// <summary>The payments entered in the payment window, paid and still due.</summary>
		public List<Payment> Payments { get; } = new List<Payment> ();

		/// <summary>The partner the invoice receipt is made out to, when not the operation's.</summary>
		public Partner InvoiceReceiptPartner { get; set; }
		public bool PrintInvoiceCopy { get; set; }
		public int InvoiceCopyCount { get; set; }

		/// <summary>Raised once the operation is saved (the sender is the page).</summary>
		public event EventHandler<OperationSavedEventArgs> AfterOperationSaved;

		/// <summary>
		/// Gives the operation the payments entered in the payment window, in place of the new
		/// ones it had, just before it is saved with them.
		/// </summary>
		public void ProcessExternalPayments (Operation operation)
		{
			foreach (Payment payment in operation.Payments.Where (p => p.Id < 0).ToList ())
				operation.Payments.Remove (payment);
			foreach (Payment payment in Payments)
				operation.Payments.Add (payment);
		}

		/// <summary>
		/// Tells the payment widgets that the operation (the page's, when none is given) is saved;
		/// with <paramref name="waitForPendingOperation"/> only once the page finished saving it.
		/// </summary>
		public void OnAfterOperationSaved (Operation operation = null, bool waitForPendingOperation = false)
		{
			operation = operation ?? Page?.Operation;
			if (waitForPendingOperation && Page != null && !Page.WaitForPendingOperationCompletion (operation, operation.LocationId))
				return;

			AfterOperationSaved?.Invoke (Page, new OperationSavedEventArgs (operation));
		}
	}
}
