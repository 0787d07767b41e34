/*
 * Handles customer choice and the detail editing panel of the touch screen restaurant order page.
 * A customer is picked by activating a list row (OnRowActivated) or by typed filter text
 * (TryOpenFilteredCustomer). Either path hands the row to the onEntryChosen callback when one is
 * set, and otherwise to TrySelectCustomer. ApplyOrderChanges moves the current order to the chosen
 * partner and location: a new order is edited in place, and a saved one goes through a transfer
 * dialog. UpdateSelectionButton highlights the customers button when the order's customer list
 * holds other customers. BuildDetailView creates and wires the detail widgets, and
 * OnElectronicScaleChanged keeps the scale button in step with the device.
 */
using Warehouse.Business.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw;
using Entity = Warehouse.TouchScreen.Entity;
using HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	/// <summary>
	/// Resolves a head count and stores it on the order as an integer property. The starting value
	/// is the argument when given; otherwise it is the configured default, replaced by the current
	/// location's max capacity when that property has a value. Example: default 2, capacity 6, no
	/// argument, user enters 0, so 6 is stored.
	/// </summary>
	private void AskNumberOfPeople (RestaurantOrder order, int? numberOfPeople)
	{
		int people;
		if (numberOfPeople.HasValue) {
			people = numberOfPeople.Value;
		} else {
			people = TouchScreenConfig.Addin.DefaultNumberOfPeople;
			if (currentLocation != null) {
				LocationMaxCapacityProperty maxCapacity = LocationsProperty.Cache.Get (currentLocation.Id)
					.OfType<LocationMaxCapacityProperty> ()
					.FirstOrDefault ();
				// A capacity property with a null IntValue leaves the configured default in place.
				if (maxCapacity != null && maxCapacity.IntValue.HasValue)
					people = (int) maxCapacity.IntValue.Value;
			}
		}

		using (ChooseNumber dlg = new ChooseNumber (null, false, true, null, people.ToString (CultureInfo.InvariantCulture))) {
			dlg.DialogControl.Title = Translator.GetString (StringDecoder.Decode (-56741960));
			if (dlg.Run () == ResponseType.Ok) {
				// The cast drops any fraction, so an entry of 3.7 gives 3; zero or negative
				// entries keep the starting value.
				int entered = (int) dlg.GetNumber ();
				if (entered > 0)
					people = entered;
			}

			// The property is added whatever the dialog response, so cancelling still stores the
			// starting value.
			order.Properties.Add (new OperationProperty
			{
				Key = StringDecoder.Decode (-56720189),
				IntValue = people
			});
		}
	}

	/// <summary>
	/// Reassigns the current order to the row's partner and the current location. A new order is
	/// changed directly only when canChangeCustomer is true, and otherwise a warning is shown. A
	/// saved order is changed through a transfer dialog that works on a clone.
	/// </summary>
	private void ApplyOrderChanges (OrderRow row, bool canChangeCustomer)
	{
		if (currentOrder.State == OperationState.New) {
			if (canChangeCustomer) {
				// The price rules are applied again after the partner and location change, so
				// they are evaluated for the new customer rather than the old one.
				currentOrder.LocationId = currentLocation.Id;
				currentOrder.Location = currentLocation.Name;
				currentOrder.Location2 = currentLocation.Name2;
				currentOrder.PartnerId = row.GetPartner ().Id;
				currentOrder.PartnerName = row.GetPartner ().Name;
				currentOrder.PartnerName2 = row.GetPartner ().Name2;
				// The user comes from the row's existing order and falls back to the logged-in
				// user when the row has no order.
				currentOrder.UserId = row.GetOrder ()?.UserId ?? BusinessDomain.LoggedInUser.Id;
				PriceRule.ApplyBeforeOperationSaved (currentOrder, null, false, null);
				// The refresh is forced and the cached tabs and selected customer are cleared so
				// the list rebuilds. The row is then linked to this order before it is selected
				// again.
				forceRefresh = true;
				RefreshOrderList ();
				customerTabs = null;
				selectedCustomer = null;
				row.SetOrder (currentOrder);
				ApplyState (PageMode.Order);
				TrySelectCustomer (row, true, true, true);
				return;
			}

			MessageError.ShowDialog (Translator.GetString (StringDecoder.Decode (-56742075), StringDecoder.Decode (-56738553)),
				ErrorSeverity.Warning, null, MessageButtons.OK);
			ApplyState (PageMode.Order);
			SwitchView (OrderStage.OrderDetails);
			return;
		}

		RestaurantOrder targetOrder;
		// The dialog gets a clone, so currentOrder keeps its old partner, location and user for
		// the log entries below.
		using (TransferCustomerDialog dialog = new TransferCustomerDialog ((RestaurantOrder) currentOrder.Clone (), currentLocation,
			row.GetPartner (), row.GetOrder ()?.UserId ?? currentOrder.UserId, canChangeCustomer)) {
			OrderPair pair = new OrderPair ();
			ResponseType response = dialog.Run ();
			// OrderB holds the source order and OrderA the target order returned by the dialog.
			pair.OrderB = dialog.GetSourceOrder ();
			pair.OrderA = dialog.GetTargetOrder ();
			if (response == ResponseType.Ok) {
				if (!CanTransferOrder (pair.OrderB, pair.OrderA))
					return;

				// IsSaving is set before the check. If it is still true afterwards, the save is
				// treated as not done: a warning is shown and the method returns before any
				// receipt, log or refresh step.
				pair.IsSaving = true;
				pair.OrderB.CheckForSavedModification (pair.CheckAndSave, false);
				if (pair.IsSaving) {
					MessageError.ShowDialog (Translator.GetString (StringDecoder.Decode (-56710564)),
						ErrorSeverity.Warning, null, MessageButtons.OK);
					return;
				}

				// A receipt event is raised separately for each order that carries a receipt.
				if (pair.OrderB.Receipt != null)
					ECRReceipt.OnCashReceiptCreated (pair.OrderB, null, (ECRReceiptType) 2, null, null);

				if (pair.OrderA.Receipt != null)
					ECRReceipt.OnCashReceiptCreated (pair.OrderA, null, (ECRReceiptType) 2, null, null);

				// Each log entry is written only when that value actually changed, comparing the
				// old values in currentOrder with the new ones.
				if (currentOrder.PartnerId != row.GetPartner ().Id)
					ApplicationLogEntry.AddNew (string.Format (Translator.GetString (StringDecoder.Decode (-56743413)),
						currentOrder.Id, currentOrder.PartnerName, row.GetPartner ().Name));

				if (currentOrder.LocationId != currentLocation.Id)
					ApplicationLogEntry.AddNew (string.Format (Translator.GetString (StringDecoder.Decode (-56742432)),
						currentOrder.Id, currentOrder.Location, currentLocation.Name));

				if (currentOrder.UserId != pair.OrderA.UserId)
					ApplicationLogEntry.AddNew (string.Format (Translator.GetString (StringDecoder.Decode (-56742434)),
						currentOrder.Id, currentOrder.UserName, User.Cache.GetById (pair.OrderA.UserId)?.Name));

				forceRefresh = true;
				RefreshOrderList ();
				customerTabs = null;
				selectedCustomer = null;
			} else {
				// On cancel, the details of both orders are loaded again.
				pair.OrderB.LoadDetails (false, null);
				pair.OrderA.LoadDetails (false, null);
			}

			// The target order is kept after the dialog is disposed for the price rule check
			// below.
			targetOrder = pair.OrderA;
		}

		ApplyState (PageMode.Order);
		SwitchView (OrderStage.SelectCustomer);
		// The warning is shown only when at least one target detail carries the price rule flag.
		if (targetOrder.Details.Any (DelegateCache.Instance.HasPriceRuleFlag))
			ShowOrderPropertyWarning (targetOrder);
	}

	/// <summary>
	/// Registers each partner that IsPartnerUnused accepts as a touch screen entity, appended after
	/// the existing customers. With 5 customers and 2 new partners, their order values are 5 and 6.
	/// </summary>
	private void AddPartnersToTouchScreen (IEnumerable<Partner> partners)
	{
		int added = 0;
		foreach (Partner partner in partners.Where (IsPartnerUnused)) {
			new Entity
			{
				Type = StringDecoder.Decode (-56720076),
				EntityId = partner.Id,
				Order = customerModel.Count + added++
			}.CommitChanges ();
		}

		// Customers are reloaded only when something was added, but the list is shown in every
		// case.
		if (added > 0)
			LoadCustomers ();

		ShowCustomerList ();
	}

	private void OnRowActivated (object sender, Warehouse.Data.RowActivatedArgs args)
	{
		// Pending keypad input takes priority, and committing it consumes the activation.
		if (TryCommitKeypadInput ())
			return;

		object rowObject = customersList.Model [args.Row];
		// A model item can be an OrderRow or a bare Partner, which is wrapped in a new row.
		OrderRow row = rowObject as OrderRow ?? new OrderRow (rowObject as Partner);
		if (onEntryChosen != null) {
			onEntryChosen (row);
			return;
		}

		TrySelectCustomer (row, true, true, true);
	}

	/// <summary>
	/// Every early return runs the finally block, which clears the highlight and restores the plain
	/// label unless the end of the try block set highlighted.
	/// </summary>
	private void UpdateSelectionButton ()
	{
		bool highlighted = false;
		try {
			EntrySelectionFilter filter = new EntrySelectionFilter ();
			if (operationType == (OperationType) 35)
				return;

			// On the select-customer stage with no page state, the order customer list is rebuilt
			// instead of updating the button.
			if (editMode == OrderStage.SelectCustomer && currentState == PageMode.None) {
				customerTabs = null;
				ShowOrderCustomerList ();
				return;
			}

			if (editMode != OrderStage.Order && editMode != OrderStage.Finalize && editMode != OrderStage.Payment)
				return;

			filter.Reference = selectedCustomer;
			if (filter.Reference == null)
				return;

			LoadOrderCustomers ();
			// When every listed customer matches the selected one, there is nothing to flag and
			// the button is reset.
			if (GetCustomersModel ().All (filter.SameCustomerAs))
				return;

			// isHighlighted records whether the colours were changed, so they are set once and
			// cleared only when they were applied.
			if (!isHighlighted) {
				customersButton.InactiveBgColor = Colors.DarkOrange;
				customersButton.ActiveBgColor = Colors.Orange;
				isHighlighted = true;
			}

			customersButton.SetChildLabelText (string.Format (Translator.GetString (StringDecoder.Decode (-56733168)), GetCustomersModel ().Count));
			highlighted = true;
		} finally {
			if (!highlighted) {
				if (isHighlighted) {
					customersButton.InactiveBgColor = null;
					customersButton.ActiveBgColor = null;
					isHighlighted = false;
				}

				customersButton.SetChildLabelText (Translator.GetString (StringDecoder.Decode (-56720076)));
			}
		}
	}

	/// <summary>
	/// Returns true when the input was handled: a focused row was activated, or activation was left
	/// to the debounce. It also returns true for an empty filter and when a different partner was
	/// chosen. It returns false when no new customer was found.
	/// </summary>
	private bool TryOpenFilteredCustomer ()
	{
		if (editMode == OrderStage.SelectCustomer && currentState == PageMode.Customers && customersList != null &&
			customersList.FocusedRow >= 0 && customersList.Model.Count > customersList.FocusedRow) {
			if (!customersList.AutoFilterDebouncing)
				customersList.ActivateRow ();

			return true;
		}

		string filter = txtCustomersFilter.Text.Trim ();
		if (filter.Length == 0)
			return true;

		// The first match wins: registration number, then tax number, then loyalty card, then
		// name.
		Partner partner = Partner.GetByBulstat (filter) ??
			Partner.GetByTaxNumber (filter) ??
			LoyaltyProvider.GetActive ().FindPartnerByCard (filter) ??
			Partner.Cache.GetByName (filter);

		// When no partner is found, or it is the one already selected, the loyalty provider
		// applies it (possibly null) to currentOrder2 and no customer switch happens.
		if (partner == null || partner.Id == selectedCustomer?.GetPartner ().Id) {
			LoyaltyProvider.GetActive ().ApplyPartner (currentOrder2, partner);
			return false;
		}

		OrderRow row = new OrderRow (partner);
		if (onEntryChosen != null)
			onEntryChosen (row);
		else
			TrySelectCustomer (row, true, true, true);

		return true;
	}

	private void BuildDetailView ()
	{
		// Detail editors are loaded from the add-in extension path each time the view is built.
		detailEditors = AddinManager.GetExtensionObjects<IOperationDetailEditor>("/Warehouse/TouchScreen/OperationDetailEditors").ToList();

		EmptyLayout layView = new EmptyLayout(null, false)
		{
			Name = "LayView",
			Options = { IsVertical = true, Spacing = 4 }
		};
		layView.Show();
		algDetailView.Add(layView);

		CustomDrawableContainer layHeader = new CustomDrawableContainer(layView)
		{
			Options = { Spacing = 4, IsHorizontal = true }
		};
		simpleItemLabel = new CustomDrawLabel(layHeader)
		{
			FitTextSize = false,
			Packing = { ExpandWidth = true },
			HorizontalAlignment = HorizontalAlignment.Left
		};
		cashToggle = new CustomDrawToggleButton(layHeader)
		{
			Packing = { ExpandWidth = true },
			TextAlignment = Pango.Alignment.Left,
			Theme = detailButtonTheme
		}.OnToggled(ToggleComboPanel);

		addItemButton = new CustomDrawButton(layHeader, null, FormHelper.LoadImage("btnClose.png").Pixbuf, -1, true)
		{
			MinimalWidth = 80,
			ContentMargins = new MarginsD(10, 10, 10, 10),
			Theme = detailButtonTheme
		}.OnPressed(RemoveSelectedDetail);

		// When this toggle is off, the selection table is shown. When it is on, modifier buttons
		// are rebuilt only if the selected item changed, toggles are synced from the note, and the
		// overflow panel replaces the table.
		checkToggle = new CustomDrawToggleButton(layView)
		{
			TextAlignment = Pango.Alignment.Left,
			Theme = detailButtonTheme
		}.OnToggled((CustomDrawToggleButton btn) =>
		{
			UpdateTabVisibility();

			if (!btn.Active)
			{
				comboPanel.Visible = false;
				comboOverflowPanel.Visible = false;
				comboSelectionTable.Visible = true;
				return;
			}

			if (lastItemId != selectedDetail.ItemId)
			{
				RebuildModifierButtons();
			}
			SyncToggleButtonsFromNote();
			comboPanel.Visible = false;
			comboOverflowPanel.Visible = true;
			comboSelectionTable.Visible = false;
		});

		// The grid uses columns 0 and 1 for labels and wide buttons (Width 2), and columns 2 and 3
		// for the up and down buttons. The scale button sits in column 4, and rows run from 0 to
		// 6.
		comboSelectionTable = new CustomDrawTable(layView)
		{
			Packing = { ExpandHeight = true },
			Options = { Spacing = 10 }
		};

		firstHeaderCell = new MarkupLabelButton(comboSelectionTable, Translator.GetString(StringDecoder.Decode(-56733030)))
		{
			Packing = { Width = 2 },
			Theme = detailButtonTheme
		}.AddPressHandler(SetQuantityFromDialog);

		clearButton = new CustomDrawButton(comboSelectionTable, null, FormHelper.LoadImage("btnUp.png").Pixbuf, -1, true)
		{
			Packing = { X = 2 },
			Theme = detailButtonTheme
		}.OnPressed(IncreaseQuantity);

		decreaseButton = new CustomDrawButton(comboSelectionTable, null, FormHelper.LoadImage("btnDown.png").Pixbuf, -1, true)
		{
			Packing = { X = 3 },
			Theme = detailButtonTheme
		}.OnPressed(DecreaseQuantity);

		scaleButton = new CustomDrawButton(comboSelectionTable, null, FormHelper.LoadImage(StringDecoder.Decode(-56732969)).Pixbuf, -1, true)
		{
			Packing = { X = 4 },
			Theme = detailButtonTheme
		}.OnPressed(ReadWeightFromScale);

		nameLabel = new CustomDrawLabel(comboSelectionTable)
		{
			Packing = { X = 0, Y = 1 },
			Markup = new PangoStyle(){Text = Translator.GetString(StringDecoder.Decode(-56732882)), Size = PangoStyle.TextSize.Large},
			FitTextSize = false,
			HorizontalAlignment = HorizontalAlignment.Left
		};

		nameValueLabel = new CustomDrawLabel(comboSelectionTable)
		{
			Packing = { X = 1, Y = 1 },
			Markup = new PangoStyle() {Size = PangoStyle.TextSize.Large, Bold = true},
			FitTextSize = false,
			HorizontalAlignment = HorizontalAlignment.Right
		};

		addonUnitNameLabel = new MarkupLabelButton(comboSelectionTable, Translator.GetString(StringDecoder.Decode(-56732882)))
		{
			Packing = { Y = 2, Width = 2 },
			Theme = detailButtonTheme
		}.AddPressHandler(EditDetailProperties);

		phoneLabel = new CustomDrawLabel(comboSelectionTable)
		{
			Packing = { X = 0, Y = 3 },
			Markup = new PangoStyle(){Text = Translator.GetString(StringDecoder.Decode(-56732872)), Size = PangoStyle.TextSize.Large},
			FitTextSize = false,
			HorizontalAlignment = HorizontalAlignment.Left
		};
		
		phoneValueLabel = new CustomDrawLabel(comboSelectionTable)
		{
			Packing = { X = 1, Y = 3 },
			Markup = new PangoStyle(){Size = PangoStyle.TextSize.Large, Bold = true},
			FitTextSize = false,
			HorizontalAlignment = HorizontalAlignment.Right
		};
		
		incrementLabel = new MarkupLabelButton(comboSelectionTable, Translator.GetString(StringDecoder.Decode(-56732872)))
		{
			Packing = { Y = 4, Width = 2 },
			Theme = detailButtonTheme
		}.AddPressHandler(delegate(CustomDrawButton btn)
		{
			if (selectedDetail == null)
			{
				return;
			}

			double newPrice;
			using (ChooseNumber dlg = new ChooseNumber(null, false, true, null, null))
			{
				if (dlg.Run() != ResponseType.Ok)
				{
					return;
				}
				newPrice = dlg.GetNumber();
			}
			// A price below the original price with VAT needs correction authorization. With an
			// original of 10.00, an entry of 8.50 asks for it, while 12.00 is applied directly.
			if (newPrice < selectedDetail.OriginalPriceOutPlusVAT && !RequestCorrectionAuthorization(null))
			{
				return;
			}

			SetOriginalPriceWithVat(newPrice);
		});
		
		discountHeaderCell = new MarkupLabelButton(comboSelectionTable, Translator.GetString(StringDecoder.Decode(-56732924)))
		{
			Packing = { Y = 5, Width = 2 },
			Theme = detailButtonTheme
		}.AddPressHandler(SetDiscountFromDialog);
		
		percentDiscountEditButton = new CustomDrawButton(comboSelectionTable, null, FormHelper.LoadImage("btnUp.png").Pixbuf, -1, true)
		{
			Packing = { X = 2, Y = 5 },
			Theme = detailButtonTheme
		}.OnPressed(IncreaseDiscount);

		percentDiscountButton = new CustomDrawButton(comboSelectionTable, null, FormHelper.LoadImage("btnDown.png").Pixbuf, -1, true)
		{
			Packing = { X = 3, Y = 5 },
			Theme = detailButtonTheme
		}.OnPressed(DecreaseDiscount);
		
		discountValueLabel = new MarkupLabelButton(comboSelectionTable, Translator.GetString(StringDecoder.Decode(-56732903)))
		{
			Packing = { Y = 6, Width = 2 },
			Theme = detailButtonTheme
		}.AddPressHandler(SetDiscountValueFromDialog);
		totalIncreaseButton = new CustomDrawButton(comboSelectionTable, null, FormHelper.LoadImage("btnUp.png").Pixbuf, -1, true)
		{
			Packing = { X = 2, Y = 6 },
			Theme = detailButtonTheme
		}.OnPressed(IncreaseDiscountValue);

		totalDecreaseButton = new CustomDrawButton(comboSelectionTable, null, FormHelper.LoadImage("btnDown.png").Pixbuf, -1, true)
		{
			Packing = { X = 3, Y = 6 },
			Theme = detailButtonTheme
		}.OnPressed(DecreaseDiscountValue);
		
		// Sensitivity starts from the current scale state, and the subscription keeps it updated
		// afterwards.
		scaleButton.Sensitive = BusinessDomain.DeviceManager.ElectronicScaleConnected;
		BusinessDomain.DeviceManager.ElectronicScaleChanged += OnElectronicScaleChanged;

		// Starts hidden and becomes visible only through the toggle handler above.
		comboOverflowPanel = new CustomDrawableContainer(layView)
		{
			Packing = { ExpandHeight = true },
			Options = { IsVertical = true, Spacing = 15 },
			Visible = false
		};

		CustomDrawScrollView scrollView = new CustomDrawScrollView(comboOverflowPanel)
		{
			Packing = { ExpandHeight = true }
		};

		detailScrollContainer = new CustomDrawableContainer(scrollView)
		{
			Options = { IsVertical = true }
		};

		detailDivider = new CustomDrawDivider(comboOverflowPanel)
		{
			IsHorizontal = true,
			Theme = buttonTheme
		};
		
		CustomDrawableContainer layDetailButtons = new CustomDrawableContainer(comboOverflowPanel)
		{
			Options = { IsHorizontal = true, Spacing = 15 }
		};
		// The expanding blank pushes the following buttons to the right edge.
		new Blank(layDetailButtons, true)
		{
			Packing = { ExpandWidth = true }
		};

		addButton = new BoldButton(layDetailButtons, Translator.GetString(StringDecoder.Decode(-56697675)),
			FormHelper.LoadImage(StringDecoder.Decode(-56697693)).Pixbuf, -1)
		{
			Theme = detailButtonTheme
		}.OnPressed(RenameItem);

		checkToggle = new MarkupToggleButton(layDetailButtons, Translator.GetString(StringDecoder.Decode(-56746951)),
			FormHelper.LoadImage(StringDecoder.Decode(-56742047)).Pixbuf)
		{
			Theme = detailButtonTheme
		}.OnToggled(OnToggleButtonPressed);

		// Starts hidden, and every path of the toggle handler shown keeps it hidden.
		comboPanel = new CustomDrawableContainer(layView)
		{
			Packing = { ExpandHeight = true },
			Options = { IsVertical = true, Spacing = 15 },
			Visible = false
		};

		scrollView = new CustomDrawScrollView(comboPanel)
		{
			Packing = { ExpandHeight = true }
		};

		comboContainer = new CustomDrawableContainer(scrollView)
		{
			Options = { IsVertical = true }
		};
	}

	private void OnElectronicScaleChanged (object sender, EventArgs e)
	{
		// Reads the connection state again on each change instead of relying on the event
		// arguments.
		scaleButton.Sensitive = BusinessDomain.DeviceManager.ElectronicScaleConnected;
	}
}
