using Gtk;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation
{
	/// <summary>
	/// A page of the main window's work book (FrmMain.AddNewPage): its title on the tab, and the
	/// description and type that tell it apart from other pages.
	/// </summary>
	public abstract partial class WbpBase : Warehouse.Component.WorkBook.WorkBookPage
	{
		public virtual string PageDescription
		{
			get { return PageTitle; }
		}

		/// <summary>The kind of page; pages of one kind share their saved state.</summary>
		protected virtual string PageType
		{
			get { return GetType ().FullName; }
		}

		/// <summary>Whether the page keeps the layout of its grids between runs.</summary>
		protected virtual bool PersistGridsState
		{
			get { return false; }
		}

		/// <summary>
		/// Raised for the key presses the main window gets while this is its current page and the
		/// focus is outside the page.
		/// </summary>
		public event KeyPressEventHandler OuterKeyPressed;

		/// <summary>Whether the page was disposed, for work that comes back to it later.</summary>
		protected bool disposed;

		public override void Dispose ()
		{
			disposed = true;
			base.Dispose ();
		}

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

		/// <summary>The stored look of the page, kept under a name; null when the page has none.</summary>
		public virtual ViewProfile ViewProfile
		{
			get { return null; }
		}
	}
}
