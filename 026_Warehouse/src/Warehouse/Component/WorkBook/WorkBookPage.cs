using System;
using Gtk;

namespace Warehouse.Component.WorkBook
{
	/// <summary>
	/// A page of the main window's work book. The book calls the On* methods as the page is added,
	/// shown, left and closed.
	/// </summary>
	public abstract class WorkBookPage : EventBox
	{
		public abstract string PageTitle { get; }

		/// <summary>
		/// Raised when the page has agreed to close.
		/// </summary>
		public event EventHandler PageClose;

		/// <summary>
		/// The book that holds the page, or null before it is added and after it is closed.
		/// </summary>
		public WorkBook WorkBook { get; internal set; }

		/// <summary>
		/// Called before the page is added; throw <see cref="WorkPageAddException"/> to refuse.
		/// </summary>
		public virtual void OnPageAdding ()
		{
		}

		public virtual void OnPageAdded ()
		{
		}

		public virtual void OnPageShown ()
		{
		}

		public virtual void OnSwitchToThisPage ()
		{
		}

		public virtual void OnSwitchAwayFromThisPage ()
		{
		}

		/// <summary>
		/// Does nothing by default. Overrides set args.Canceled to keep the page open.
		/// </summary>
		protected virtual void OnPageCloseRequested (object sender, WorkBookPageCloseArgs args)
		{
		}

		protected virtual void OnPageClose ()
		{
		}

		/// <summary>Closes the page as <see cref="RequestClose"/> does.</summary>
		public void Close ()
		{
			RequestClose ();
		}

		/// <summary>
		/// Asks the page whether it may close and, unless it refuses, closes it. Returns whether it
		/// closed.
		/// </summary>
		public bool RequestClose ()
		{
			var args = new WorkBookPageCloseArgs ();
			OnPageCloseRequested (this, args);
			if (args.Canceled)
				return false;
			OnPageClose ();
			PageClose?.Invoke (this, EventArgs.Empty);
			WorkBook?.RemovePage (this);
			return true;
		}
	}
}
