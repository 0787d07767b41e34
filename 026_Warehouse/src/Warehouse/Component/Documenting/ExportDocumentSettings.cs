using Warehouse.Business.Exchange;
using Warehouse.Business.Geometry;

namespace Warehouse.Component.Documenting
{
	/// <summary>Where and how printed forms are exported: the export settings and the page they are laid out on.</summary>
	public class ExportDocumentSettings : ExportSettings
	{
		public MarginsI Margins { get; set; }
		public Gtk.PageOrientation PaperOrientation { get; set; }
		public Gtk.PrintSettings PrintSettings { get; set; }
		/// <summary>Lay a copy of each form out again before it is exported, instead of the form as it is.</summary>
		public bool RecalculateForm { get; set; }
		public bool SendViaSeldaNex { get; set; }
	}
}
