using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A page of a record's editor (the location's, the user's): its tab label, the check box that
	/// shows or hides it (or null), its place among the pages, and how it loads, checks and stores
	/// the record. The editor stores a page after the record, so a new record has its id by then.
	/// </summary>
	public interface IEditNewPage<T>
	{
		Widget PageLabel { get; }
		Widget VisibilityWidget { get; }
		int Priority { get; }
		/// <summary>The page's tab number in the editor; set by the editor.</summary>
		int Index { get; set; }
		void Load (T entity);
		bool Validate ();
		void CommitChanges (T entity);
	}
}
