/*
 * A dialog that lists unpaid restaurant orders and lets the user move selected orders to another
 * operator, open one, or delete orders with a kitchen deletion ticket printed. Orders are fetched
 * per allowed location and optional operator, then narrowed by the date filter's bounds. A move
 * that commits at least one order, or a delete whose printing succeeds, sets a flag. That flag
 * makes Run return a fixed response code instead of the base result. An order's details are loaded
 * when a cell of its row gains focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

internal sealed class RestaurantOrderChooser : OperationChooseDialog<RestaurantOrder>
{
	/// <summary>
	/// Set after a move that commits at least one order or after a successful kitchen print on
	/// delete. It is never reset, so it holds for the rest of this dialog instance.
	/// </summary>
	private bool _orderCompleted = false;

	public RestaurantOrderChooser()
	{
		Initialize();
	}

	protected override string GetQueryStateKey() => "Unpaid order list";

	public override string HelpFile => "html/t_unpaid_order_list.htm";

	protected override void InitializeForm()
	{
		base.InitializeForm();

		var image = FormHelper.LoadImage("ts_icon_unpaid_orders_48.png");
		dlgChooseEdit.Icon = image.Pixbuf;
		image.Show();

		image = FormHelper.LoadImage("ts_icon_unpaid_orders_48.png");
		algDialogIcon.Add(image);
		image.Show();

		// The New button is reused for moving orders to another operator and depends on
		// AllowTransferCustomer. Delete depends on AllowCorrections.
		newAllowed = TouchScreenConfiguration.AllowTransferCustomer;
		deleteAllowed = TouchScreenConfiguration.AllowCorrections;

		InitializeGrid();

		SetText(Translator.GetString("Table", null));
		ClearFilterRows();
		AddDefaultFilter();
		// The operator filter exists only when managing operators is allowed. GetAllEntities copes
		// with its absence.
		if (TouchScreenConfiguration.AllowOperatorsManage)
			AddUserFilter();
		EnableStatusFilter();

		ReinitializeGrid();
		grid.Sort("Order", SortDirection.Descending);

		InitializeFormStrings();
		SetButtonLabels();
	}

	protected override void SetButtonLabels()
	{
		base.SetButtonLabels();

		btnNew.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56711962), StringDecoder.Decode(-56720076)), false);
		btnNew.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56711945)), null);
	}

	protected override string KeyForKeyboardBindings => "Unpaid order list";

	protected override void InitializeGrid()
	{
		base.InitializeGrid();

		grid.ColumnController = new ColumnController
		{
			new Column(Translator.GetString(StringDecoder.Decode(-56719534), null), StringDecoder.Decode(-56719534), 1d, StringDecoder.Decode(-56719534)) { MinWidth = 100 },
			new Column(Translator.GetString(StringDecoder.Decode(-56720076), null), StringDecoder.Decode(-56711903), 1d, StringDecoder.Decode(-56711903)) { MinWidth = 100 },
			new Column(Translator.GetString(StringDecoder.Decode(-56711881), null), StringDecoder.Decode(-56711936), 1d, StringDecoder.Decode(-56711936)) { MinWidth = 100 },
			new Column(Translator.GetString(StringDecoder.Decode(-56711919), null), new CellTextCurrency(StringDecoder.Decode(-56712047), PriceType.Sale), 1d, StringDecoder.Decode(-56711907)) { MinWidth = 120 }
		};
		// Focusing a cell loads that row's order details on demand.
		grid.CellFocusIn += ordersGrid_RowItemLoaded;
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgChooseEdit.Title = Translator.GetString("Unpaid order list");
	}

	protected override void RefreshTotalRows()
	{
		base.RefreshTotalRows();

		// Moving needs at least one listed order, so the button is disabled on an empty list.
		btnNew.Sensitive = newAllowed && (grid.Model.Count > 0);
	}

	protected string GetReportTitle()
	{
		return Translator.GetString(StringDecoder.Decode(-56711810), null);
	}

	protected override IList<DataField> GetExportFields()
	{
		return new DataField[] { DataField.OperationNumber, DataField.OperationsUserName, DataField.PartnerName, DataField.OperationNote };
	}

	public override Gtk.ResponseType Run()
	{

		Gtk.ResponseType response = base.Run();
		
		// After any successful move or delete, the fixed code replaces whichever response closed
		// the dialog.
		if (_orderCompleted)
			return (Gtk.ResponseType)(-10);
		else
			return response;
	}

	protected override void btnNew_Clicked(object sender, EventArgs args)
	{
		var selectedOrders = SelectedItems;

		if (selectedOrders.Length < 1)
		{
			MessageError.ShowDialog(Translator.GetString("No Selected Item"), ErrorSeverity.Error, null);
			return;
		}

		User user;
		// A non-Ok answer or an empty selection in the operator chooser aborts before any order is
		// touched. Only the first selected user is used.
		using (var dialog = new ChooseEditUser(true, string.Empty))
			if (dialog.Run() != Gtk.ResponseType.Ok) return;
			else
			{
				var selectedItems = dialog.SelectedItems;
				if (selectedItems.Length < 1)
					return;
				user = selectedItems[0];
			}

		bool move = false;

		foreach (var order in selectedOrders)
		{

			// If the chosen operator already has an order with the same location and partner, a
			// confirmation is asked. Any answer but Yes skips just this order.
			var orders = RestaurantOrder.Get(order.LocationId, order.PartnerId, user.Id);

			if (orders.Count > 0)
			{
				using (Message msg = new Message(Translator.GetString("Confirm Transfer"),
					null,
					string.Format(Translator.GetString("You already have order for {0} on {1} {2}", null), user.Name, order.Location, order.PartnerName),
					StringDecoder.Decode(-56711419)))
				{
					msg.DialogControl.Icon = FormHelper.LoadLocalImage("ts_icon_check_warning_48.png").Pixbuf;
					msg.Buttons = MessageButtons.Yes | MessageButtons.No;

					if (msg.Run() != Gtk.ResponseType.Yes)
						continue;
				}
			}

			// An order saved elsewhere since it was loaded is skipped with a warning rather than
			// overwritten.
			if (order.CheckForSavedModification())
			{
				MessageError.ShowDialog(Translator.GetString("Table has been changed in another application"), ErrorSeverity.Warning, null);
				continue;
			}

			// Details and properties are loaded before the user id is changed and the order
			// committed.
			order.LoadDetails();
			order.LoadAllProperties();
			order.UserId = user.Id;
			order.CommitChanges();
			move = true;

		}

		// If every order was skipped, nothing is flagged and the grid is not reloaded.
		if (!move)
			return;

		_orderCompleted = true;
		ReinitializeGrid();
	}

	protected override void btnEdit_Clicked(object sender, EventArgs args)
	{
		if (grid.FocusedRow < 0)
			return;

		// Closes the dialog with a fixed response, but only when a row has focus.
		dlgChooseEdit.Respond((ResponseType)(-5));
	}

	protected override bool DeleteEntity(RestaurantOrder order, Dictionary<DeletePermission, bool> permissions)
	{
		// The lines are captured as a delta sale before they are cleared and committed, so the
		// kitchen ticket can list what was removed.
		selectedId = order.Id;
		order.LoadDetails();
		Sale deleted = order.CreateDeltaSale(true);
		order.ClearDetails(true);
		order.CommitChanges();

		HardwareErrorResponse response;
		// Printing is retried while the hardware error handler asks for a retry. If it does not,
		// the cleared order stays committed and true is returned without setting _orderCompleted.
		do
		{
			response = new HardwareErrorResponse();
			try
			{
				BusinessDomain.DeviceManager.FinalizeOperation(new FinalizeOperationOptions
				{
					Sale = order.CreateSale(true),
					Action = FinalizeAction.PrintKitchen,
					RestaurantOrder = order.GetRestaurantOrder(),
					KitchenSale = deleted,
					KitchenOrderTitle = ReceiptTitleType.KitchenOrderDeletion
				});
			}
			catch (HardwareErrorException ex)
			{
				response = BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.All);
				if (!response.Retry)
					return true;
			}
		}
		while (response.Retry);

		_orderCompleted = true;

		return true;
	}

	protected override bool AskDeleteSingleEntity(RestaurantOrder order)
	{
		using (MessageOkCancel msg = new MessageOkCancel(Translator.GetString("Order will be deleted"), string.Empty, Translator.GetString("Are you sure that you want to delete the current order?"), "ts_icon_delete_orders_48.png"))
			return msg.Run() == Gtk.ResponseType.Ok;
	}

	protected override bool AskDeleteMultipleEntities(int itemsCount)
	{
		using (MessageOkCancel msg = new MessageOkCancel(Translator.GetString("Order will be deleted"), string.Empty,
			string.Format(Translator.GetString("Are you sure that you want to delete {0} selected orders?"), itemsCount), "ts_icon_delete_orders_48.png"))
			return msg.Run() == Gtk.ResponseType.Ok;
	}

	protected override void GetAllEntities(string searchText)
	{
		DataQuery query = BuildQuery();
		// First throws if no filter covers FinishedAt. The operator filter is optional and applies
		// only when valid, using its first value as the user id.
		DataFilter dateFilter = query.Filters.First(f => f.FilteredFields.Contains((DbField)DataField.FinishedAt));
		DataFilter operatorFilter = query.Filters.FirstOrDefault(f => f.FilteredFields.Contains((DbField)DataField.UserId));
		long? operatorId = operatorFilter?.IsValid == true ? (long?)operatorFilter.Values[0] : null;

		long[] locationIds;
		if (TouchScreenConfiguration.AllowOrderReportsManageAllLocations)
		{
			locationIds = new long[0];
		}
		else
		{
			// Otherwise, ids are taken only from entities whose Type matches one fixed value.
			locationIds = Warehouse.TouchScreen.Entity.Get(true).Where(x => x.Type == StringDecoder.Decode(-56719534)).Select(x => x.EntityId).ToArray();
		}

		// An empty id list becomes a single null location passed to RestaurantOrder.Get, and each
		// location is queried in turn. A null date bound is open and both bounds are inclusive.
		// For example, with Values[1] null, only the lower bound is checked.
		entities = new BindingListModel<RestaurantOrder>((locationIds.Length == 0 ? new long?[] { null } : locationIds.Select(id => (long?)id))
			.SelectMany(id => RestaurantOrder.Get(id, null, operatorId))
			.Where(o => (dateFilter.Values[0] == null || o.Date >= (DateTime)dateFilter.Values[0]) && (dateFilter.Values[1] == null || o.Date <= (DateTime)dateFilter.Values[1])));
	}

	protected override bool IsPreviewShownByDefault()
	{
		return TouchScreenConfig.Addin.ShowOrderPreview;
	}

	protected override void OnPreviewToggled(bool showPreview)
	{
		TouchScreenConfig.Addin.ShowOrderPreview = showPreview;
	}

	protected override PreviewOperation CreatePreview()
	{
		return new RestaurantOrderPreview();
	}

	private void ordersGrid_RowItemLoaded(object sender, CellEventArgs e)
	{
		// e.Cell.Row is used directly as the index into entities.
		entities[e.Cell.Row].LoadDetails();
	}
}
