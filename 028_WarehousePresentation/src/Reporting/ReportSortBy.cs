using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>The row of a report's filters that picks which of the order's fields the result is sorted by.</summary>
	public class ReportSortBy
	{
		readonly Order order;
		readonly ComboBox cboFields = ComboBox.NewText ();

		public Widget Label { get; } = new Label (Translator.GetString ("Sort by:")) { Xalign = 0 };

		public Widget EntryWidget => cboFields;

		/// <summary>The field picked; the order's first field until another is picked.</summary>
		public DbField OrderBy => order.Fields.Length == 0 ? null : order.Fields [System.Math.Max (cboFields.Active, 0)];

		public ReportSortBy (Order order)
		{
			this.order = order;
			foreach (DbField field in order.Fields)
				cboFields.AppendText (Translator.GetReportFieldColumnName (field));
			cboFields.Active = order.Fields.Any () ? 0 : -1;
		}
	}
}
