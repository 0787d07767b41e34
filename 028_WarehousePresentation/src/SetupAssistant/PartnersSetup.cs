namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// A setup page that enters the partners of a kind of business (a setup card shows it): its
	/// place among the pages, its label, its widget, the check of what was entered and its saving.
	/// </summary>
	public abstract class PartnersSetup
	{
		public abstract int Ordinal { get; }

		public abstract string Label { get; }

		public abstract Gtk.Widget GetPageWidget ();

		public abstract bool Validate ();

		public abstract void CommitChanges ();
	}
}
