/*
 * Shows ECRReceipt records in a pick-only list, filtered by a date-time range and sorted newest
 * first. The date filter is restored from DocumentQueryState for the ECRReceipt class, or defaults
 * to today, and every change to it reloads the grid. GetAllEntities loads the receipts between the
 * filter's two bounds and stores the filter back, so the next dialog opens with the same range.
 * Groups, New, Edit and Delete are hidden, and their overrides do nothing or return false.
 */
using System;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Component.ListView;
using Warehouse.Component;
using Warehouse.Data.Model;
using Warehouse.Presentation.Reporting;
using Warehouse.Business.Reporting;

namespace Warehouse.Presentation.Dialogs
{
	public class ChooseECRReceipt : ChooseEdit<ECRReceipt, EmptyGroup>
	{
		/// <summary>
		/// Created in CreateDateFilter; GetAllEntities reads its current filter, so it must exist
		/// before any reload.
		/// </summary>
		ReportFilterDateRange reportFilterDateRange;

		public ChooseECRReceipt() : base ()
		{
			Initialize();
			algGridGroups.Visible = false;
			btnGroups.Visible = false;
			btnNew.Visible = false;
			btnDelete.Visible = false;
			btnEdit.Visible = false;
			// Set after Initialize, together with hiding the editing buttons, so the dialog can
			// only pick.
			pickMode = true;
		}

        protected override void InitializeForm()
		{
            base.InitializeForm();

			InitializeGrid();
			
			// Must run before anything calls GetAllEntities, which dereferences
			// reportFilterDateRange.
			CreateDateFilter();
			
			ReinitializeGrid(true, null);
			        
			grid.Sort("UserRealTime", SortDirection.Descending);
			
			InitializeFormStrings();
		}
		
		void CreateDateFilter()
		{
			reportFilterDateRange = new ReportFilterDateTimeRange(true, true, DataFilterLabel.Date, new DbField[] {ECRReceipt.RealTime});
			DataFilter filter = null;
			DataQuery query;
			// Reuses the first filter saved for this class, if any, so the last chosen range comes
			// back.
			if (DocumentQueryState.TryGetByClass(typeof(ECRReceipt).FullName, out query))
			    filter = query.Filters.Count > 0 ? query.Filters[0] : null;
			if (filter == null)
				filter = new DataFilter {Values = new object[] {null, null, FilterDateRange.DateRanges.Today}};			
			reportFilterDateRange.SetDataFilter(filter);
			reportFilterDateRange.FilterChanged += delegate { ReinitializeGrid(true, null);};
			// Label goes in column 0 and the date entry spans columns 1 to 3, both in row 1 of the
			// filter table.
			tblFilter.AttachLegacy(reportFilterDateRange.Label, 0,1,1,2, AttachOptions.Fill, AttachOptions.Shrink, 0,0);
			tblFilter.AttachLegacy(reportFilterDateRange.EntryWidget, 1,3,1,2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0,0);
			tblFilter.ShowAll();
		}
		
		protected override void InitializeGrid()
		{
            base.InitializeGrid();

			grid.WidthRequest = 800;
			grid.HeightRequest = 300;
			
			ColumnController controller = new ColumnController();

            Column col;
			var cell = new CellTextDateTime("UserRealTime");
			col = new Column(Translator.GetString("Date"), cell, 2, "UserRealTime");
			col.MinWidth = 100;
			controller.Add(col);
			col = new Column(Translator.GetString("User"), "UserName", 2, "UserName");
			col.MinWidth = 70;
			controller.Add(col);
			col = new Column(Translator.GetString("Location"), "ECRID", 2, "ECRID");
			col.MinWidth = 70;
			controller.Add(col);
            col = new Column(Translator.GetString("Opertype"), "OperTypeName", 2, "OperTypeName");
            col.MinWidth = 70;
            controller.Add(col);
			var cellCurrency = new CellTextCurrency("Total");
			col = new Column(Translator.GetString("Total"), cellCurrency, 1, cellCurrency.PropertyName);
			col.MinWidth = 70;
			controller.Add(col);
			col = new Column(Translator.GetString("InvoiceNo"), "InvoiceNo", 2, "InvoiceNo");
			col.MinWidth = 70;
			controller.Add(col);
			col = new Column(Translator.GetString("AcctNo"), "AcctNo", 2, "AcctNo");
			col.MinWidth = 70;
			controller.Add(col);
			col = new Column(Translator.GetString("CardType"), "CardType", 2, "CardType");
			col.MinWidth = 70;
			controller.Add(col);
			grid.ColumnController = controller;
		}

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();
            dlgChooseEdit.Title = Translator.GetString("Choose ECRReceipt");
        }
		
		public override string[] SelectedEntitiesText
		{
			// Receipts have no text summary for the selection, so an empty array is returned.
			get { return new string[0]; }
		}
		
		protected override void btnNew_Clicked(object o, EventArgs args)
		{
		}
		
		protected override void btnEdit_Clicked(object o, EventArgs args)
		{
		}
		
		protected override void GetAllEntities()
		{
			DataFilter filter = reportFilterDateRange.GetDataFilter();
			DateTime from = DateTime.Now;
			DateTime to = DateTime.Now;
			// An invalid filter returns early and leaves entities as they were.
			if (filter.IsValid)
			{
				from = (DateTime)((object[])filter.Values)[0];
				to = (DateTime)((object[])filter.Values)[1];
			} else
				return;
			entities = BusinessDomain.DataAccessProvider.GetAllECRReceipts<ECRReceipt>(from, to);
			// Registers the receipt properties that the list's filtering works on.
			entities.FilterProperties.Add("Total");
			entities.FilterProperties.Add("ECRID");
			entities.FilterProperties.Add("InvoiceNo");
			entities.FilterProperties.Add("UserName");
			entities.FilterProperties.Add("AcctNo");
			entities.FilterProperties.Add("CardType");
			entities.FilterProperties.Add("EntryMethod");
			entities.FilterProperties.Add("RecordNo");
			// Saves the filter under the class name; CreateDateFilter restores it the next time
			// the dialog opens.
			DocumentQueryState.SetByClass(typeof(ECRReceipt).FullName, new DataQuery(new DataFilter[] {filter}));
		}
		
		protected override bool DeleteEntity(ECRReceipt entity)
		{
			// Deleting receipts is not offered here, so every delete path returns false.
			return false;
		}
		
		protected override bool AskDeleteSingleEntity(ECRReceipt entity)
		{
			return false;
		}
		
		protected override bool AskDeleteMultipleEntities(int count)
		{
			return false;
		}
    }
}
