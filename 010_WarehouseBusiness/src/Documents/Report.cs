using System.Data;
using Warehouse.Business.Documenting;

namespace Warehouse.Business.Documents
{
	/// <summary>
	/// A report as it is printed: its title, the date it was made and the rows it shows, on the
	/// form named "Report" unless a kind of report names another.
	/// </summary>
	public class Report : DocumentBase
	{
		private string name;

		[FormMemberMapping ("ReportName")]
		public string ReportName { get; set; }

		[FormMemberMapping ("ReportDate")]
		public string ReportDate { get; set; }

		public DataTable ReportDetails { get; set; }

		public bool ReportHasFooter { get; set; }

		/// <summary>What the report's rows were chosen by (its filters in words), printed under the title.</summary>
		[FormMemberMapping ("FilterSummary")]
		public string FilterSummary { get; set; }

		/// <summary>Takes the rows the report shows; the report itself.</summary>
		public virtual Report SetReportDetails (DataTable details)
		{
			ReportDetails = details;
			return this;
		}

		/// <summary>The name the document is known by, such as in a file name; the title unless one is set.</summary>
		public override string Name => name ?? ReportName;

		public void SetName (string value)
		{
			name = value;
		}

		public override string FileName => FormName + ".xml";

		public override string FormName => "Report";

		public override object Clone ()
		{
			return MemberwiseClone ();
		}
	}
}
