/*
 * Replaces the global payment UI controller with one that routes payment prompts and messages to
 * three callbacks given to Install, and Uninstall puts the previous controller back. The callbacks
 * and the previous controller are static, so one installation serves the whole process, and
 * messages sent before Install are dropped by the null-conditional calls. ShowPromptAndWait runs
 * the payment wait on a background task under the caller's transaction context and blocks the
 * calling thread until that wait reports completion.
 */
using System;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Component;
using Warehouse.Widgets.CustomDraw;

namespace Warehouse.TouchScreen
{
	sealed class PromptPaymentController : PaymentUIController
	{
		static PaymentUIController _prior;
		static Action<Func<string>, RoundedMessage.MessageType> _showMessage;
		static Action<Func<string>, ManualResetEvent> _showPrompt;
		static Action _hidePrompt;

		public PromptPaymentController()
		{
		}

		public static void Install
		(
			Action<Func<string>, RoundedMessage.MessageType> showMessage,
			Action<Func<string>, ManualResetEvent> showPrompt,
			Action hidePrompt
		)
		{
			_showMessage = showMessage;
			_showPrompt = showPrompt;
			_hidePrompt = hidePrompt;
			// Callbacks are replaced on every call, but a repeated Install does not overwrite the
			// controller that Uninstall restores.
			if (PaymentUIController.Controller is PromptPaymentController)
			{
				return;
			}
			_prior = PaymentUIController.Controller;
			PaymentUIController.Controller = new PromptPaymentController();
		}

		public static void Uninstall()
		{
			// Nothing to restore when Install never replaced a controller or Uninstall already
			// ran.
			if (_prior == null)
			{
				return;
			}
			PaymentUIController.Controller = _prior;
			_prior = null;
		}

		public override PaymentProcessorResult ShowPromptAndWait(Payment payment, Action<ManualResetEvent, Action<bool>> wait, bool useOriginalQuantities = false, bool showQRPaymentImmediately = true, BasePaymentType qrPaymentType = BasePaymentType.Card, int qrIdxCount = 0)
		{
			// The caller's transaction context is captured here, set on the background thread and
			// cleared there in finally, so the wait's work runs in the same transaction.
			var @as = TransactionContext.GetCurrent(BusinessDomain.DataAccessProvider);
			var on = new ManualResetEvent(false);
			var result = PaymentProcessorResult.Succeed;
			_showMessage?.Invoke(() => String.Format(Translator.GetString("TS.OnlinePayment.PaymentPrompt"), Currency.ToString(useOriginalQuantities ? payment.OriginalQuantity : payment.Quantity)) + "\n" + Translator.GetString("TS.OnlinePayment.PaymentPrompt.Tail"), RoundedMessage.MessageType.CardPayment);

			// QR payments shown at once also get a continue prompt tied to the same event that
			// ends the wait.
			if (showQRPaymentImmediately && (qrPaymentType == BasePaymentType.QrPayment))
			{
				_showPrompt?.Invoke(() => Translator.GetString("TS.OnlinePayment.PaymentPrompt.Continue"), on);
			}

			DataHelper.FireAndForget(() => {
				try
				{
					TransactionContext.SetCurrent(@as, BusinessDomain.DataAccessProvider);

					// The completion callback records cancellation, hides the prompt and sets the
					// event; result is read only after WaitOne returns, so it sees this write.
					wait(on, cancelled => 
					{
						if (cancelled)
						{
							result = PaymentProcessorResult.Cancelled;
						}
						_hidePrompt?.Invoke();
						on.Set();
					});
				}
				finally
				{
					TransactionContext.SetCurrent(null, BusinessDomain.DataAccessProvider);
				}
			});
			// Blocks the calling thread until the completion callback sets the event.
			on.WaitOne();
			return result;
		}

		public override void ShowPrompt(Payment payment, bool showQRPaymentImmediately, bool useOriginalQuantities = false, bool showLoyaltyCardPrompt = true, ManualResetEvent showAfter = null, BasePaymentType qrPaymentType = BasePaymentType.Card)
		{
			_showMessage?.Invoke(() =>
			{
				// QR payments end the message with the loyalty tail instead of the normal one.
				return qrPaymentType != BasePaymentType.QrPayment
					? String.Format(Translator.GetString("TS.OnlinePayment.PaymentPrompt"), Currency.ToString(useOriginalQuantities ? payment.OriginalQuantity : payment.Quantity)) + "\n" + Translator.GetString("TS.OnlinePayment.PaymentPrompt.Tail")
					: String.Format(Translator.GetString("TS.OnlinePayment.PaymentPrompt"), Currency.ToString(useOriginalQuantities ? payment.OriginalQuantity : payment.Quantity)) + "\n" + Translator.GetString("TS.OnlinePayment.PaymentPrompt.Loyalty");
			}, qrPaymentType == BasePaymentType.QrPayment ? RoundedMessage.MessageType.CardPayment : RoundedMessage.MessageType.CardPayment);

			// The continue prompt appears only for QR payments with the loyalty prompt enabled and
			// is handed showAfter.
			if (showLoyaltyCardPrompt && (qrPaymentType == BasePaymentType.QrPayment))
			{
				_showPrompt?.Invoke(() => Translator.GetString("TS.OnlinePayment.PaymentPrompt.Continue"), showAfter);
			}
		}

		/// <summary>
		/// Image, amount visibility and title have no effect in this controller.
		/// </summary>
		public override void SetPromptImage(CardImage image)
		{
		}

		public override void SetAmountVisible(bool visible)
		{
		}

		public override void SetPromptTitle(Func<string> title)
		{
		}

		public override void SetPromptMessage(Func<string> message, BasePaymentType type = BasePaymentType.Card)
		{
			_showMessage?.Invoke(message, type == BasePaymentType.QrPayment ? RoundedMessage.MessageType.CardPayment : RoundedMessage.MessageType.CardPayment);
		}

		public override void HidePrompt()
		{
			_hidePrompt?.Invoke();
		}

		public override void ShowWarningMessage(Func<string> text, ErrorSeverity severity = ErrorSeverity.Warning)
		{
			RoundedMessage.MessageType type;
			switch (severity)
			{
				case ErrorSeverity.Info:
					type = RoundedMessage.MessageType.Information;
					break;

				case ErrorSeverity.Warning:
				case ErrorSeverity.Error:
				case ErrorSeverity.Critical:
					type = RoundedMessage.MessageType.Warning;
					break;

				// Any other severity shows nothing and returns without the pause.
				default:
					return;
			}
			_showMessage?.Invoke(text, type);

			// Ensures that message can be read.
			System.Threading.Thread.Sleep(5000);
		}

		public override void DisplayLicenseLimitationWarning(Func<string> text)
		{
			_showMessage?.Invoke(text, RoundedMessage.MessageType.Warning);

			// Ensures that message can be read.
			System.Threading.Thread.Sleep(10000);
		}

		public override void ShowApplicationChipSelectionPrompt(string[] applicationNames, Action<int> selected)
		{
			// No choice is offered: the first application is always selected.
			selected(0);
		}

		public override void ProcessUI()
		{
			ComponentHelper.ProcessUIEvents();
		}
	}
}
