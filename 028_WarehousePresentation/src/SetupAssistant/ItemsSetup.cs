namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// A page of the setup assistant's items step (an add-in at
	/// /Warehouse/Presentation/SetupAssistant/ItemsSetup): its place among the pages, its label,
	/// its widget, the check of what was entered and its saving, which may leave work to the
	/// assistant's background jobs.
	/// </summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Presentation/SetupAssistant/ItemsSetup")]
	public abstract class ItemsSetup
	{
		public abstract int Ordinal { get; }

		public abstract string Label { get; }

		public abstract Gtk.Widget GetPageWidget ();

		public abstract bool Validate ();

		/// <summary>False keeps the assistant on the step.</summary>
		public abstract bool CommitChanges (StepItems step, Assistant assistant);
	}
}
