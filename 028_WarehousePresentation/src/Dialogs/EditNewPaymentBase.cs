namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// The window in which the payments of an operation are entered; the validators at
	/// /Warehouse/Payment/Validator are handed it.
	/// </summary>
	public abstract class EditNewPaymentBase : DialogBase
	{
	}
}
