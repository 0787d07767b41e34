using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A page of an entity book (Warehouse.Widgets' EntityBook and CustomEntityBook): its title,
	/// the button that stands for it among the tabs, and what it does when the book adds it,
	/// shows it, changes its view mode or wants to close it.
	/// </summary>
	public class EntityBookPage : EventBox
	{
		public string PageTitle { get; set; }

		public Button TabButton { get; set; }

		/// <summary>Raised when the page agrees to close, for its owner to take it out of the book.</summary>
		public event System.EventHandler PageClose;

		/// <summary>Whether the page lets the book close it; a page with unsaved work may refuse.</summary>
		public virtual bool RequestPageClose ()
		{
			PageClose?.Invoke (this, System.EventArgs.Empty);
			return true;
		}

		public virtual void OnPageAdded ()
		{
		}

		public virtual void OnPageShown ()
		{
		}

		public virtual void OnViewModeChanged ()
		{
		}
	}
}
