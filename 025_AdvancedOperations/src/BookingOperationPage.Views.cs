using System;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Item = Warehouse.Business.Entities.Item;

/// <summary>
/// The booking operation page's grids: its stays in the page's grid, the stays by room type in the
/// second view the toggle buttons switch to, and how the page shows them again after a change.
/// </summary>
internal sealed partial class BookingOperationPage
{
	/// <summary>The stays' columns, each with the handlers of its cells.</summary>
	protected override void InitializeGrid()
	{
		ArrivalColumn = NewColumn(Translator.GetString("Arrival"), new CellTextDate("ArrivalDate") { IsEditable = true }, "ArrivalDate", OnCodeCellEdited, OnArrivalDateButton, OnArrivalDateKeyPress);
		dateColumn = NewColumn(Translator.GetString("Arrival time"), new CellTextDateTime("ArrivalTime") { IsEditable = true }, "ArrivalTime", OnArrivalCellEdited, OnArrivalTimeButton, OnArrivalTimeKeyPress);
		dateColumn.Visible = bookingProfile.EnableArrivalAndDepartureTimes;
		DepartureColumn = NewColumn(Translator.GetString("Departure"), new CellTextDate("DepartureDate") { IsEditable = true }, "DepartureDate", OnRateCellEdited, OnDepartureDateButton, OnDepartureDateKeyPress);
		quantityColumn = NewColumn(Translator.GetString("Departure time"), new CellTextDateTime("DepartureTime") { IsEditable = true }, "DepartureTime", OnDateCellEdited, OnDepartureTimeButton, OnDepartureTimeKeyPress);
		quantityColumn.Visible = bookingProfile.EnableArrivalAndDepartureTimes;
		LocationColumn = NewColumn(bookingProfile.LocationTypeSingleName.ToFirstUpper(), new CellText("LocationTypeName") { IsEditable = true }, "LocationTypeName", OnQuantityCellEdited, OnGridCellButtonPress, OnLocationKeyPress);
		LocationColumn2 = NewColumn(bookingProfile.LocationSingleName.ToFirstUpper(), new CellText("LocationName") { IsEditable = true }, "LocationName", OnNumberCellEdited, OnLocationCellButton, OnLocationKeyPress2);
		colAdditionalQuantity = NewColumn(Translator.GetString("Adults"), new CellTextNumber("Adults") { IsEditable = true }, "Adults", OnNoteCellEdited, OnAdultsCellButton, OnAdultsKeyPress);
		colAdditionalQuantity.Visible = bookingProfile.EnableNumberOfAdults;
		colAdditionalTotal = NewColumn(Translator.GetString("Children"), new CellTextNumber("Children") { IsEditable = true }, "Children", OnPriceCellEdited, OnChildrenCellButton, OnChildrenKeyPress);
		colAdditionalTotal.Visible = bookingProfile.EnableNumberOfChildren;
		guestsColumn = NewColumn(Translator.GetString("Guests"), new CellText("Guests"), "Guests", null, OnGuestsCellButton, null);
		RateTypeColumn = NewColumn(Translator.GetString("Rate"), new CellText("RateTypeName") { IsEditable = true }, "RateTypeName", OnCategoryCellEdited, OnGridCellButtonPress, OnGridCellKeyPress);
		var statusColumn = NewColumn(Translator.GetString("Status"), new CellText("BookingStatus"), "BookingStatus", null, OnStatusCellButtonPress, null);
		colSalePrice = NewColumn(Translator.GetString("Price"), new CellTextCurrency("PriceOut", PriceType.Sale) { IsEditable = true }, "PriceOut", OnSalePriceCellEdited, SalePriceColumn_ButtonPressEvent, null);
		colTotal = new Column(Translator.GetString("Amount"), new CellTextCurrency("Total", PriceType.SaleTotal), 0.1, "Total");
		grid.ColumnController = new ColumnController {
			ArrivalColumn, dateColumn, DepartureColumn, quantityColumn, LocationColumn, LocationColumn2,
			colAdditionalQuantity, colAdditionalTotal, guestsColumn, RateTypeColumn, statusColumn, colSalePrice, colTotal
		};
	}

	/// <summary>The stays by room type, in a second list the toggle buttons switch to from the stays.</summary>
	private void InitializeLocationView()
	{
		if (listView != null)
			return;
		listView = new ListView { Name = "listView" };
		arrivalColumn = NewColumn(Translator.GetString("Arrival"), new CellTextDate("ArrivalDate") { IsEditable = true }, "ArrivalDate", OnDurationCellEdited, OnArrivalCellButtonPress, OnArrivalCellKeyPress);
		fromColumn = NewColumn(Translator.GetString("Arrival time"), new CellTextDateTime("ArrivalTime") { IsEditable = true }, "ArrivalTime", OnDepartureCellEdited, OnArrivalTimeCellButtonPress, OnArrivalTimeCellKeyPress);
		fromColumn.Visible = bookingProfile.EnableArrivalAndDepartureTimes;
		departureColumn = NewColumn(Translator.GetString("Departure"), new CellTextDate("DepartureDate") { IsEditable = true }, "DepartureDate", OnTaxCellEdited, OnDepartureCellButtonPress, OnDepartureCellKeyPress);
		countColumn = NewColumn(Translator.GetString("Departure time"), new CellTextDateTime("DepartureTime") { IsEditable = true }, "DepartureTime", OnCheckinCellEdited, OnDepartureTimeCellClicked, OnDepartureTimeCellKeyPress);
		countColumn.Visible = bookingProfile.EnableArrivalAndDepartureTimes;
		locationColumn = NewColumn(bookingProfile.LocationTypeSingleName.ToFirstUpper(), new CellText("LocationTypeName") { IsEditable = true }, "LocationTypeName", OnDiscountCellEdited, OnLocationCellClicked, OnLocationCellKeyPress);
		colTypeQuantity = NewColumn(Translator.GetString("Qtty"), new CellTextNumber("Quantity") { IsEditable = true }, "Quantity", OnUnitCellEdited, OnQuantityCellClicked, OnQuantityCellKeyPress);
		listView.ColumnController = new ColumnController { arrivalColumn, fromColumn, departureColumn, countColumn, locationColumn, colTypeQuantity };

		// The stays' grid and the list by type each get a scroller in the grid's place; the
		// toggle buttons show one of them.
		var root = (Box)grid.Parent;
		int position = Array.IndexOf(root.Children, grid);
		root.Remove(grid);
		primaryScroller = new ScrolledWindow { ShadowType = ShadowType.In };
		primaryScroller.Add(grid);
		secondaryScroller = new ScrolledWindow { ShadowType = ShadowType.In, NoShowAll = true };
		secondaryScroller.Add(listView);
		root.PackStart(primaryScroller, true, true, 0);
		root.ReorderChild(primaryScroller, position);
		root.PackStart(secondaryScroller, true, true, 0);
		root.ReorderChild(secondaryScroller, position + 1);
		primaryScroller.ShowAll();
		listView.Show();
	}

	/// <summary>The rate of each room type, in the list by type.</summary>
	private void InitializePriceRateView()
	{
		if (rateTypeColumn2 != null)
			return;
		rateTypeColumn2 = NewColumn(Translator.GetString("Rate"), new CellText("RateTypeName") { IsEditable = true }, "RateTypeName", OnTaxRateCellEdited, OnRateTypeCellClicked, OnRateTypeCellKeyPress);
		rateTypeColumn = rateTypeColumn2;
		listView.ColumnController.Add(rateTypeColumn2);
	}

	static Column NewColumn(string header, Cell cell, string name, EventHandler<CellEditEndEventArgs> edited, CellButtonPressEventHandler pressed, CellKeyPressEventHandler keyPressed)
	{
		var column = new Column(header, cell, 0.1, name);
		if (edited != null)
			column.CellEditEnd += edited;
		if (pressed != null)
			column.ButtonPressEvent += pressed;
		if (keyPressed != null)
			column.KeyPressEvent += keyPressed;
		return column;
	}

	/// <summary>The grids, totals, statistics and menus shown again after the booking's stays or sales changed.</summary>
	private void UpdateGridView()
	{
		grid.QueueDraw();
		listView?.QueueDraw();
		secondGrid.QueueDraw();
		SetOperationTotal();
		UpdateStatistics();
		UpdateMenus();
	}

	/// <summary>A payment for the booking: a sale made on its own page; once saved, its deposit joins the booking (PageHolder).</summary>
	private void OnPaymentActivated(object sender, EventArgs e)
	{
		var holder = new PageHolder {
			Owner = this,
			Page = new WbpSale(),
			Item = Item.Cache.GetById(bookingProfile.DefaultDepositItemId),
			SourceDetail = grid.EditedCell.IsValid && grid.EditedCell.Row < operation.AdditionalDetails.Count ? operation.AdditionalDetails[grid.EditedCell.Row] : null
		};
		holder.SavedHandler = holder.OnOperationSaved;
		holder.Page.OperationSaved += holder.SavedHandler;
		holder.Page.SetPartner(Partner.Cache.GetById(operation.PartnerId));
		PresentationDomain.MainForm.AddNewPage(holder.Page);
	}

	/// <summary>The amount due collected: a sale made on its own page joins the booking once saved (SaleAddedHandler).</summary>
	private void OnCollectDueActivated(object sender, EventArgs e)
	{
		var handler = new SaleAddedHandler { Owner = this, Page = new WbpSale() };
		handler.SavedHandler = handler.OnSaleSaved;
		handler.Page.OperationSaved += handler.SavedHandler;
		handler.Page.SetPartner(Partner.Cache.GetById(operation.PartnerId));
		PresentationDomain.MainForm.AddNewPage(handler.Page);
	}
}
