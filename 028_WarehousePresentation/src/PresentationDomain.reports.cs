using System;
using Warehouse.Business;
using Warehouse.Business.Reporting;

namespace Warehouse.Presentation
{
	public static partial class PresentationDomain
	{
		/// <summary>
		/// The program's reports, under the Reports menu's name: each is registered with a
		/// restriction node of its name, whose text (the report's name) a report chooser shows.
		/// </summary>
		public static ReportEntryNode ReportsTree { get; } = CreateReportsTree ();

		static ReportEntryNode CreateReportsTree ()
		{
			var restrictions = new RestrictionNode ("mnuReports", () => Translator.GetString ("Reports"));
			BusinessDomain.RestrictionTree.Nodes.Add (restrictions);
			var reports = new ReportEntryNode ("mnuReports", null);
			foreach (Type report in new [] { typeof (ReportQuerySales), typeof (ReportQuerySalesByGoods), typeof (ReportQuerySalesByPointsOfSale) }) {
				string name = "mnuRep" + report.Name.Substring ("ReportQuery".Length);
				restrictions.Children.Add (new RestrictionNode (name, () => ((ReportQueryBase) Activator.CreateInstance (report)).Name));
				reports.Children.Add (new ReportEntryNode (name, report));
			}
			return new ReportEntryNode (null, null, reports);
		}
	}
}
