using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Reporting;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Shows the filters of a report, one row each, and gives the query they make. OK answers Ok
	/// only when the text typed in every filter can be read.
	/// </summary>
	public class ReportFilter : DialogBase
	{
		[Widget] protected Dialog dlgReportFilter;
		[Widget] protected Table tblFilters;
		[Widget] protected Button btnOK;
		[Widget] protected Button btnCancel;
		readonly ReportQueryBase report;
		readonly List<KeyValuePair<FilterBase, ReportFilterBase>> filters = new List<KeyValuePair<FilterBase, ReportFilterBase>> ();

		public override Dialog DialogControl
		{
			get { return dlgReportFilter; }
		}

		/// <summary>The report's name.</summary>
		public string Title
		{
			get { return report.Name; }
		}

		public ReportFilter (ReportQueryBase report)
		{
			this.report = report;
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			FormHelper.LoadGladeXML ("Dialogs.ReportFilter.glade", "dlgReportFilter").Autoconnect (this);
			btnOK.SetChildImage (FormHelper.LoadImage ("Icons.Ok24.png"));
			btnCancel.SetChildImage (FormHelper.LoadImage ("Icons.Cancel24.png"));
			foreach (FilterBase filter in report.Filters) {
				ReportFilterBase widget = ReportFilterBase.CreateFromFilterBase (filter);
				if (widget == null)
					continue;
				uint row = (uint) filters.Count;
				tblFilters.Attach (widget.Label, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				tblFilters.Attach (widget.EntryWidget, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				filters.Add (new KeyValuePair<FilterBase, ReportFilterBase> (filter, widget));
			}
			base.InitializeForm ();
			InitializeFormStrings ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgReportFilter.Title = report.Name;
			btnOK.SetChildLabelText (Translator.GetString ("OK"));
			btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
		}

		/// <summary>Shows the filters as a saved query sets them, or without one as they are.</summary>
		public void SetDataQuery (DataQuery query = null)
		{
			if (query != null)
				report.SetDataQuery (query);
			foreach (KeyValuePair<FilterBase, ReportFilterBase> filter in filters)
				filter.Value.SetDataFilter (filter.Key.GetDataFilter ());
		}

		/// <summary>The query of the filters as typed; with <paramref name="validate"/> null, and the text selected, where a filter's text cannot be read.</summary>
		public DataQuery GetDataQuery (bool validate)
		{
			if (validate && filters.Any (filter => !filter.Value.ValidateFilter (true, false)))
				return null;
			foreach (KeyValuePair<FilterBase, ReportFilterBase> filter in filters)
				filter.Value.GetDataFilter ();
			return report.GetDataQuery ();
		}

		/// <summary>Runs the report on the query of the filters; with <paramref name="validate"/> null where a filter's text cannot be read.</summary>
		public DataQueryResult ExecuteReport (bool validate)
		{
			DataQuery query = GetDataQuery (validate);
			return query == null ? null : report.ExecuteReport (query);
		}

		void btnOK_Clicked (object o, EventArgs args)
		{
			if (GetDataQuery (true) != null)
				dlgReportFilter.Respond (ResponseType.Ok);
		}

		void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgReportFilter.Respond (ResponseType.Cancel);
		}
	}
}
