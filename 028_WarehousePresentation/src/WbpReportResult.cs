using System;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The page that shows a report's result. Only its events are here: the Hub's privacy log
	/// listens to them; no built page shows or exports a report result yet, so none raises them.
	/// </summary>
	public class WbpReportResult
	{
		/// <summary>Raised when a report's result is shown.</summary>
		public static event EventHandler<EntityActionEventArgs<DataQueryResult>> ReportResultDisplayed;

		/// <summary>Raised when a report's result is about to be exported.</summary>
		public static event EventHandler<EntityActionEventArgs<DataQueryResult>> ReportResultExported;
	}
}
