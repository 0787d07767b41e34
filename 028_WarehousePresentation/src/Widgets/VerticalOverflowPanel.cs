using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>A panel of items one under another.</summary>
	public class VerticalOverflowPanel : VBox
	{
		public VerticalOverflowPanel () : base (false, 2)
		{
		}

		public void AddItem (Widget item)
		{
			PackStart (item, false, false, 0);
		}

		/// <summary>Takes every item out of the panel.</summary>
		public void Clear ()
		{
			foreach (Widget child in Children)
				Remove (child);
		}
	}
}
