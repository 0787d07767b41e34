namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// A setup page that enters the locations of a kind of business (a setup card shows it): its
	/// place among the pages, its label, its widget, the check of what was entered and its saving.
	/// </summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Presentation/SetupAssistant/LocationsSetup")]
	public abstract class LocationsSetup
	{
		public abstract int Ordinal { get; }

		public abstract string Label { get; }

		public abstract Gtk.Widget GetPageWidget ();

		public abstract bool Validate ();

		public virtual void CommitChanges ()
		{
		}

		/// <summary>Saves what was entered as a step of the setup assistant, whose background jobs may do the work; false keeps the assistant on the step.</summary>
		public virtual bool CommitChanges (StepLocations step, Assistant assistant)
		{
			CommitChanges ();
			return true;
		}
	}
}
