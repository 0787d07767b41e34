using Mono.Addins;

namespace Warehouse.Presentation.SetupAssistant
{
	/// <summary>
	/// A purpose the setup assistant offers (an add-in at /Warehouse/Presentation/SetupAssistant/Purpose):
	/// its place among the others, its label and picture, and what choosing it sets up.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/SetupAssistant/Purpose")]
	public abstract class PurposeBase
	{
		public abstract int Ordinal { get; }

		protected abstract string Label { get; }

		/// <summary>The label the assistant shows for this purpose.</summary>
		internal string Text
		{
			get { return Label; }
		}

		public abstract Gtk.Image Image { get; }

		public abstract void Select ();
	}
}
