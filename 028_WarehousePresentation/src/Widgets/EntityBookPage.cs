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

		/// <summary>Whether the page lets the book close it; a page with unsaved work may refuse.</summary>
		public virtual bool RequestPageClose ()
		{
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
