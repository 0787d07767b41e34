using System.Threading;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Payments
{
	/// <summary>
	/// What the customer and the cashier see while a payment processor works: the prompt with the
	/// amount, its messages and warnings. The front end installs its own controller in Controller;
	/// this one shows nothing: it waits for the processor and logs its warnings.
	/// </summary>
	public class PaymentUIController
	{
		public static PaymentUIController Controller { get; set; } = new PaymentUIController ();

		/// <summary>
		/// Runs <paramref name="wait"/> on another thread with an event that is set when the prompt
		/// is cancelled and a callback the processor calls once with its outcome, and waits for it:
		/// Success when the processor reported true, else Cancelled.
		/// </summary>
		public virtual PaymentProcessorResult ShowPromptAndWait (Payment payment, Action<ManualResetEvent, Action<bool>> wait, bool useOriginalQuantities = false, bool showQRPaymentImmediately = true, BasePaymentType qrPaymentType = BasePaymentType.Card, int qrIdxCount = 0)
		{
			bool success = false;
			using (var cancel = new ManualResetEvent (false))
			using (var done = new ManualResetEvent (false)) {
				new Thread (() => wait (cancel, result => { success = result; done.Set (); })) { IsBackground = true }.Start ();
				done.WaitOne ();
			}
			return success ? PaymentProcessorResult.Success : PaymentProcessorResult.Cancelled;
		}

		public virtual void ShowPrompt (Payment payment, bool showQRPaymentImmediately, bool useOriginalQuantities = false, bool showLoyaltyCardPrompt = true, ManualResetEvent showAfter = null, BasePaymentType qrPaymentType = BasePaymentType.Card)
		{
		}

		public virtual void SetPromptImage (CardImage image)
		{
		}

		public virtual void SetAmountVisible (bool visible)
		{
		}

		public virtual void SetPromptTitle (Func<string> title)
		{
		}

		public virtual void SetPromptMessage (Func<string> message, BasePaymentType type = BasePaymentType.Card)
		{
		}

		public virtual void HidePrompt ()
		{
		}

		public virtual void ShowWarningMessage (Func<string> message, ErrorSeverity severity = ErrorSeverity.Warning)
		{
			ErrorHandling.LogError (message (), severity);
		}

		public virtual void DisplayLicenseLimitationWarning (Func<string> message)
		{
			ErrorHandling.LogError (message (), ErrorSeverity.Warning);
		}

		/// <summary>A chip card with several applications: <paramref name="selected"/> gets the index of the one to use.</summary>
		public virtual void ShowApplicationChipSelectionPrompt (string [] applications, Action<int> selected)
		{
			selected (0);
		}

		/// <summary>Lets the user interface draw while a processor waits on its thread.</summary>
		public virtual void ProcessUI ()
		{
		}
	}
}
