using Warehouse.Business.Devices;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// Defines an identification dialog with base functionalities enchanted by the CustomDraw library.
	/// </summary>
	public abstract class LayoutIdentificationDialogBase : LayoutDialogBase
	{
		/// <summary>
		/// Initializes a new instance of <see cref="LayoutIdentificationDialogBase"/> class with a specified parent.
		/// </summary>
		/// <param name="parent">The parent of the object.</param>
		public LayoutIdentificationDialogBase(object parent) : base(parent)
		{
		}

		/// <summary>
		/// Called whenever a new user identification comes.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The event arguments.</param>
		public virtual void OnIdentificationRecognized(object sender, IdentificationReadArgs e)
		{
		}
	}
}
