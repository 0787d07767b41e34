using Gtk;
using Mono.Addins;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An option of the payment window (EditNewPayment), registered at
	/// /Warehouse/Presentation/PaymentWidget: the window shows the widgets by their Order, hands
	/// each the operation, and lets each put its choices in the settings the page saves with.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/PaymentWidget")]
	public interface IPaymentWidget
	{
		int Order { get; }

		/// <summary>The option itself; the widget shows it when it applies.</summary>
		Widget MainWidget { get; }

		/// <summary>The choice whether the option is shown in the payment window.</summary>
		Widget VisibilityWidget { get; }

		/// <summary>Whether the operation may be saved with less paid than its total.</summary>
		bool AllowPartiallyPaidSalesToBeSaved { get; }

		/// <summary>Raised when the option changed the operation's total (its partner's prices).</summary>
		event System.Action OperationTotalChanged;

		void Initialize (Operation operation);

		void PrepareSettings (PaymentSettings settings);
	}
}
