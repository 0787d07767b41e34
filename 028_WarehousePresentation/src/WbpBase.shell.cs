using Gtk;

namespace Warehouse.Presentation
{
	public abstract partial class WbpBase
	{
		/// <summary>
		/// Raised for the key presses the main window gets while this is its current page and the
		/// focus is outside the page.
		/// </summary>
		public event KeyPressEventHandler OuterKeyPressed;

		internal void OnOuterKeyPressed (object sender, KeyPressEventArgs args)
		{
			OuterKeyPressed?.Invoke (sender, args);
		}

		/// <summary>
		/// What adding a page does when it is not refused; a page that overrides OnPageAdding calls
		/// it once its checks pass.
		/// </summary>
		protected void OnPageAddingFinish ()
		{
			base.OnPageAdding ();
		}
	}
}
