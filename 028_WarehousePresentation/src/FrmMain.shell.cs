using Gtk;

namespace Warehouse.Presentation
{
	public partial class FrmMain
	{
		/// <summary>
		/// Hands the key presses that nothing in the window handled to the current page, unless the
		/// focus is inside that page, which gets them itself.
		/// </summary>
		void frmMain_KeyPressEvent (object o, KeyPressEventArgs args)
		{
			if (workBook.CurrentPage is WbpBase page && !(frmMain.Focus?.IsAncestor (page) ?? false))
				page.OnOuterKeyPressed (o, args);
		}
	}
}
