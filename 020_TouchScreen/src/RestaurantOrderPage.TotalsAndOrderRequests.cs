/*
 * Drives the touch-screen order page's action buttons, totals labels, report buttons and
 * order-request view. UpdateButtons recomputes totals and button state from the current order and
 * the operation type, and consumes the detail index that OnDetailsListChanged records when a
 * detail is added or changed. Report buttons open chooser dialogs that load an order, sale or
 * reservation into the page. RefreshOrderRequests polls locations with pending order requests and
 * may turn them into finalized orders through TryAutomaticOrders, repeating until no more are
 * created. It then lists the remaining requests with RebuildRequestButtons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw;

sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	#region Methods

	void UpdateButtons()
	{
		UpdateTotals();
		// An empty RestaurantOrder stands in when no order is loaded, so every check below sees
		// zero details, Id 0 and a clean state.
		var operation = currentOrder2 ?? new RestaurantOrder();
		var hasNewDetails = operation.FilterDetails( false, false ).Count > 0;
		var hasNotAnnulledDetails = operation.FilterDetails( true, false ).Count > 0;
		var isSaved = operation.Id > 0;
		var isDirty = operation.IsDirty;
		bool isEdit = operationType == OperationType.RestaurantOrderEdit;
		bool isNew = operationType == OperationType.RestaurantOrderNew;
		bool isAtsake = operationType == OperationType.AtsakeOrder;
		bool isFinalizeRequest = operationType.IsIn( OperationType.FinalizeRestaurantOrderRequest, OperationType.KitchenProductionRestaurantOrderRequest );
		var l = BusinessDomain.AppConfiguration;
		bool allowPrintCustomerOrderReceipt = l.CustomerOrdersPrinterEnabled && TouchScreenConfiguration.AllowNonFinalReceipts;
		bool allowEdit = TouchScreenConfiguration.AllowReservationEdit;
		bool allowCreateOrders = TouchScreenConfiguration.AllowOrders;
		bool allowFinishSale = TouchScreenConfig.AllowFinishSale;
		// Without full correction rights, new-order corrections count only while every detail has
		// an Id below zero, which the checks here treat as details not yet saved.
		bool allowProductions = TouchScreenConfiguration.AllowCorrections || (TouchScreenConfiguration.AllowNewOrderCorrections && operation.Details.All( DelegateCache.Instance.IsDetailIdBelowZero ));

		finalizeButton.Visible = (isNew || isEdit) && allowCreateOrders && !isFinalizeRequest;
		discountButton.Visible = ((isNew || isEdit) && (allowCreateOrders || allowFinishSale) && (l.EnablePercentDiscounts || l.EnableValueDiscounts)) && allowProductions && !isFinalizeRequest;
		finalizeButton2.Visible = (isNew || isEdit) && allowCreateOrders && BusinessDomain.WorkflowManager.AllowNonFiscalCashReceipts && !isFinalizeRequest;
		cancelButton2.Visible = isEdit || isAtsake || isFinalizeRequest || allowFinishSale;
		customerButton.Visible = isAtsake || isFinalizeRequest || allowProductions;

		// && binds tighter than ||: a new order needs non-annulled details, or unsaved changes
		// plus new details; an edited order needs only to be saved (Id > 0).
		finalizeButton.Sensitive = isNew && (hasNotAnnulledDetails || isDirty && hasNewDetails) || isEdit && isSaved;
		discountButton.Sensitive = !isEdit && !isAtsake && hasNewDetails;
		finalizeButton2.Sensitive = isNew && hasNewDetails && allowPrintCustomerOrderReceipt;
		cancelButton2.Sensitive = !isEdit && hasNewDetails || isEdit && allowEdit;
		customerButton.Sensitive = !isEdit && hasNewDetails || isEdit && allowEdit;

		itemsBook.SetPagesFlag( GetItemPagesFlag() );
		// The recorded index is checked against the current count because details may have been
		// removed since the list event that stored it.
		if( selectedDetailIndex != null &&
			operation.Details.Count > selectedDetailIndex.Value )
		{
			DisplaySaleDetail( operation.Details[selectedDetailIndex.Value] );
		}
		else
		{
			DisplaySaleDetail( null );
			if( operation.Details.Count == 0 )
			{
				// Only an order with no details at all sends the register-busy message to the
				// device manager.
				BusinessDomain.DeviceManager.TryDeviceCommand( DelegateCache.Instance.ShowRegisterBusyMessage, true, true );
			}
		}
		// Cleared so the remembered selection is shown by one refresh only and later refreshes
		// fall back to no selection.
		selectedDetailIndex = null;
	}

	void OnDetailsListChanged( object sender, ListChangedEventArgs e )
	{
		// Every list change goes through the debouncer, so bursts of changes give one deferred
		// refresh.
		refreshDebounce?.Signal();
		if( e.ListChangedType.IsIn( ListChangedType.ItemAdded, ListChangedType.ItemChanged ) &&
			e.NewIndex >= 0 )
		{
			// Removals and resets leave the previous index untouched; only an added or changed
			// item becomes the detail shown on the next UpdateButtons.
			selectedDetailIndex = e.NewIndex;
		}
	}

	void UpdateTotals()
	{
		double l_dAmount, l_dTaxAmount;
		Warehouse.Business.Entities.PriceType l_eType;
		if( currentOrder2 != null )
		{
			l_dTaxAmount = currentOrder2.VAT;
			l_dAmount = currentOrder2.TotalPlusVAT;
			l_eType = currentOrder2.TotalsPriceType;
		}
		else
		{
			l_dTaxAmount = 0;
			l_dAmount = 0;
			l_eType = PriceType.Final;
		}

		// Net value is the VAT-inclusive total minus VAT, e.g. 12.00 total with 2.00 VAT gives
		// 10.00.
		double l_dValeAmount = l_dAmount - l_dTaxAmount;
		// Tax is shown when there is any tax, or when the checkbox is not active even if the tax
		// is zero.
		bool l_bShowTax = !Number.IsZero( l_dTaxAmount ) || !taxCheckBox.Active;
		bool l_bValeAmountIsZero = Number.IsZero( l_dValeAmount );
		bool l_bHasAccessRights = BusinessDomain.RestrictionTree.HasAccess( StringDecoder.Decode( -56751303 ) );
		if( !l_bValeAmountIsZero && l_bShowTax && l_bHasAccessRights )
		{
			lblAmountValue.SetText( Currency.ToString( l_dValeAmount, l_eType ) );
			lblAmountValue.Show();
			lblAmount.Show();
		}
		else
		{
			lblAmountValue.Hide();
			lblAmount.Hide();
		}
		if( l_bShowTax && l_bHasAccessRights )
		{
			lblTaxValue.SetText( Currency.ToString( l_dTaxAmount, l_eType ) );
			lblTaxValue.Show();
			lblTax.Show();
			taxCheckBox.Show();
		}
		else
		{
			lblTaxValue.Hide();
			lblTax.Hide();
			taxCheckBox.Hide();
		}
		lblBigTotalValue.SetText( Currency.ToString( l_dAmount, l_eType ) );
		// Secondary totals need a non-zero net value, the configuration switch, and a secondary
		// currency whose Id is not 1.
		bool l_bShowSecondaryCurrencyTotals = !l_bValeAmountIsZero &&
			BusinessDomain.AppConfiguration.ShowOperationTotalsInSecondaryCurrencyToo &&
			Warehouse.Business.Entities.Currency.Secondary.Id != 1;
		if( l_bShowSecondaryCurrencyTotals )
		{
			// The total is divided by the secondary exchange rate, e.g. 120 at a rate of 1.2 shows
			// 100.
			var l_dValue = l_dAmount / Warehouse.Business.Entities.Currency.Secondary.ExchangeRate;
			lblSecondaryTotalValue.SetText( Currency.ToString(
				l_dValue, l_eType ) );

		}
		lblSecondaryTotalValue.Visible = l_bShowSecondaryCurrencyTotals;
	}

	void BuildReportButtons()
	{
		bool l_bAllowOrderReports = TouchScreenConfiguration.AllowOrderReports;
		bool l_bAllowSaleReports = TouchScreenConfiguration.AllowSaleReports;
		bool l_bAllowReservationReports = TouchScreenConfiguration.AllowReservationReports && TouchScreenConfiguration.AllowReservations;
		bool l_bAllowReceiptReports = BusinessDomain.RestrictionTree.HasAccess( StringDecoder.Decode( -56736135 ) );
		var l_oPage =
			pageBook.AddPage( new CustomDrawBookPage(
				pageBook,
				Translator.GetString( StringDecoder.Decode( -56753908 ) ),
				null ) { Options = { IsHorizontal = true, Spacing = 15 } },
				false,
				null
			);
		// The reports page is hidden unless reports are allowed and at least one of the four
		// report kinds is allowed.
		l_oPage.Visible = TouchScreenConfiguration.AllowReports && (
			l_bAllowOrderReports ||
			l_bAllowSaleReports ||
			l_bAllowReservationReports ||
			l_bAllowReceiptReports );

		// Each button's Visible mirrors its own permission flag, so the page shows only the
		// allowed report kinds.
		any = new BoldButton( l_oPage,
			Translator.GetString( StringDecoder.Decode( -56753890 ) ),
			StringDecoder.Decode( -56712028 ) ) {
			Theme = all,
			Visible = l_bAllowOrderReports
		}.OnPressed( OpenOrderSelection );
		salesReportButton = new BoldButton( l_oPage,
			Translator.GetString( StringDecoder.Decode( -56704651 ) ),
			StringDecoder.Decode( -56709210 ) ) {
			Theme = all,
			Visible = l_bAllowSaleReports
		}.OnPressed( OpenSaleSelection );
		reservationReportsButton = new BoldButton(
			l_oPage,
			Translator.GetString( StringDecoder.Decode( -56753922 ) ),
			FormHelper.LoadLocalImage( StringDecoder.Decode( -56710788 ) ).Pixbuf,
			-1
			) {
			Theme = all,
			Visible = l_bAllowReservationReports
		}.OnPressed( OpenReservationSelection );
		reportsMessage = new TextMessage( l_oPage, null ) { Visible = false, Packing = { ExpandWidth = true } };
		receiptReportsButton = new BoldButton( l_oPage,
			Translator.GetString( StringDecoder.Decode( -56753908 ) ),
			StringDecoder.Decode( -56699622 ) ) {
			Theme = all,
			Visible = l_bAllowReceiptReports
		}.OnPressed( OpenReceiptReports );
	}

	void OpenOrderSelection( CustomDrawButton p_oSender )
	{
		using( var l_oDlgViewer = new RestaurantOrderChooser() )
		{
			Gtk.ResponseType l_enmResponse = l_oDlgViewer.Run();
			// Apply and Ok differ: Apply resets the page (unless closing), Ok loads the first
			// selected order; any other response does nothing.
			if( l_enmResponse != Gtk.ResponseType.Apply )
			{
				if( l_enmResponse != Gtk.ResponseType.Ok )
				{
					return;
				}

				if( l_oDlgViewer.SelectedItems.Length == 0 )
				{
					return;
				}

				// Only the first selection is used; its details are loaded before the order is
				// placed on its location.
				var l_oSelectedOperation = l_oDlgViewer.SelectedItems[0];
				l_oSelectedOperation.LoadDetails();
				LoadOrderForLocation( l_oSelectedOperation, false );
				return;
			}

			if( editMode != OrderStage.Closing )
			{
				ResetOperation( false );
			}
		}
	}

	void OpenSaleSelection( CustomDrawButton p_oSender )
	{
		using( var l_oDlgViewer = new SaleChooseEditDialog() )
		{
			if( l_oDlgViewer.Run() != Gtk.ResponseType.Ok )
			{
				return;
			}

			if( l_oDlgViewer.SelectedItems.Length == 0 )
			{
				return;
			}

			var l_oSelectedOperation = l_oDlgViewer.SelectedItems[0];
			l_oSelectedOperation.LoadDetails();
			LoadSaleAsOrder( l_oSelectedOperation );
			// Clearing IsDirty after loading keeps the freshly loaded sale from counting as an
			// unsaved change in the button state.
			currentOrder2.IsDirty = false;
		}
	}

	void OpenReservationSelection( CustomDrawButton p_oSender )
	{
		using( var l_oDlgViewer = new ChooseReservationDialog( null, null, null, true ) )
		{
			Gtk.ResponseType l_enmResponse = l_oDlgViewer.Run();
			if( l_enmResponse != Gtk.ResponseType.Ok &&
				l_enmResponse != Gtk.ResponseType.Apply )
			{
				return;
			}

			if( l_oDlgViewer.SelectedItems.Length == 0 )
			{
				return;
			}

			var l_oReservation = l_oDlgViewer.SelectedItems[0];
			l_oReservation.LoadDetails();
			LoadReservation( l_oReservation );
			// Apply loads the reservation like Ok, then also switches the view to the chosen
			// reservation.
			if( l_enmResponse == Gtk.ResponseType.Apply )
			{
				SwitchView( l_oDlgViewer.GetChosenReservation() );
			}
		}
	}

	void OpenReceiptReports( CustomDrawButton p_oSender )
	{
		using( var l_oDlg = new ReceiptReports( new ReceiptReport[] {
			new RestaurantSalesReport(),
			new OrdersAndSalesReport()
		} ) )
		{
			l_oDlg.Run();
		}
	}

	void InitializeRequestsView()
	{
		requestsButton.Toggled += OnRequestsToggled;
		requestsButton.InactiveBgColor = Colors.DarkOrange;
		requestsButton.ActiveBgColor = Colors.Orange;

		// The table starts at one cell and grows as RebuildRequestButtons adds rows; the viewport
		// and scroll window give it vertical scrolling only.
		actionTable = new Gtk.Table( 1, 1, false );
		var l_oViewPort = new Gtk.Viewport() {
			ShadowType = Gtk.ShadowType.None
		};
		l_oViewPort.Add( actionTable );
		var l_oScrolledWindow = new Gtk.ScrolledWindow() {
			HscrollbarPolicy = Gtk.PolicyType.Never,
			VscrollbarPolicy = Gtk.PolicyType.Automatic,
		};
		l_oScrolledWindow.Add( l_oViewPort );
		l_oScrolledWindow.ShowAll();
		algRequestsView.Add( l_oScrolledWindow );
	}

	void OnRequestsToggled( object sender, EventArgs e )
	{
		// Only activation switches to the table view; deactivating the button does nothing here.
		if( requestsButton.Active )
		{
			SwitchView( OrderStage.Table );
		}
	}

	void RefreshOrderRequests( bool p_bManualRefresh, bool p_bForceReload )
	{
		// Automatic calls are throttled: if the last check was at 10:00:00, a call at 10:00:01
		// returns early, one at 10:00:03 proceeds.
		if( !p_bManualRefresh && !p_bForceReload && lastRequestCheck != null )
		{
			if( lastRequestCheck.Value.AddSeconds( 2 ) > DateTime.Now )
			{
				return;
			}
		}
		List<ObjectsContainer<long, int>> l_oLocations;
		var restaurantsettings = TouchScreenConfig.Addin;
		// With all three request options off, the requests button is hidden and nothing is
		// queried.
		if( !restaurantsettings.AutoCheckForOrderRequests &&
			!restaurantsettings.AutoOrderRequests &&
			!restaurantsettings.PlaySoundOnOrderRequest )
		{
			requestsButton.Visible = false;
			return;
		}
		bool l_bDoBooking;
		bool l_bHasRequestsToProcess;
		// The loop repeats only after automatic orders were created, with forced reload, so
		// locations are queried again until none are booked.
		do
		{
			l_bDoBooking = false;
			l_oLocations = null;
			l_bHasRequestsToProcess = false;
			try
			{
				var l_oFilter = new IdListFilter();
				l_oLocations = Location.GetAllLocationsWithRestaurantOrderRequests();
				// The check time is stamped right after the query, before any filtering, so the
				// throttle above counts from this query.
				lastRequestCheck = DateTime.Now;
				if( l_oLocations.Count == 0 )
				{
					break;
				}

				// Only locations belonging to dine-in entities are kept; if none remain, the loop
				// ends through the finally block.
				l_oFilter.IdList = Warehouse.TouchScreen.Entity.Get( true )
						.Where( DelegateCache.Instance.IsDineInEntity )
						.Select( _ => _.EntityId )
						.ToList();
				l_oLocations = l_oLocations.Where( l_oFilter.ContainsId ).ToList();
				if( l_oLocations.Count == 0 )
				{
					break;
				}

				if( restaurantsettings.AutoOrderRequests &&
					BusinessDomain.WorkflowManager.AllowAutomaticOrders &&
					TryAutomaticOrders( l_oLocations ) )
				{
					l_bDoBooking = true;
					p_bForceReload = true;
					continue;
				}

				// The sub-text shows the total of the per-location counts held in Value2.
				requestsButton.SetSubText( string.Format(
					Translator.GetString( StringDecoder.Decode( -56736167 ) ),
					l_oLocations.Sum( _ => _.Value2 ) ) );
				l_bHasRequestsToProcess = true;
			}
			finally
			{
				// Runs also on break and continue, so button visibility, sound alert and request
				// list always match the last query.
				requestsButton.Visible = restaurantsettings.AutoCheckForOrderRequests & l_bHasRequestsToProcess;
				ToggleSoundAlert( l_bHasRequestsToProcess );
				// Buttons are rebuilt in the table view, or on a manual refresh with requests left
				// and no automatic booking done in this pass.
				if( editMode == OrderStage.Table ||
					( p_bManualRefresh && l_oLocations != null && l_oLocations.Count > 0 && !l_bDoBooking ) )
				{
					RebuildRequestButtons( l_oLocations );
				}
				if( p_bForceReload )
				{
					// A forced reload that finds no requests resets the page, clearing what
					// automatic booking left in the current order.
					if( l_oLocations == null || l_oLocations.Count == 0 )
					{
						ResetOperation( false );
					}
				}
			}
		} while( l_bDoBooking );
	}

	bool TryAutomaticOrders( List<ObjectsContainer<long, int>> p_oLocations )
	{
		var l_oAppConfiguration = TouchScreenConfig.Addin;
		// Asking for the number of people with no positive default would need user input, so
		// automatic ordering is skipped.
		if( l_oAppConfiguration.AskForNumberOfPeople &&
			l_oAppConfiguration.DefaultNumberOfPeople <= 0 )
		{
			return false;
		}
		if( editMode.IsIn( OrderStage.FreeTable, OrderStage.BusyTable ) )
		{
			// An open table with details is left alone, since each transferred request becomes the
			// current order.
			if( currentOrder2?.Details.Count > 0 )
			{
				return false;
			}
		}

		bool l_bOrdersCreated = false;
		foreach( var l_oLocation in p_oLocations )
		{
			long? l_tLocationId = l_oLocation.Value1;
			long? l_tTableId = null;
			long? l_tEmployeeId = null;
			long? l_tUnitId = null;
			foreach( var l_oRequest in RestaurantOrderRequest.Get(
				l_tLocationId, l_tTableId, l_tEmployeeId, l_tUnitId ) )
			{
				if( l_oRequest.Details.Any( DelegateCache.Instance.IsRequestItemNegative ) )
				{
					// Details with negative item ids are dropped, walking backwards so RemoveAt
					// does not shift unvisited entries.
					for( int i = l_oRequest.Details.Count - 1; i >= 0; i-- )
					{
						if( l_oRequest.Details[i].ItemId < 0 )
						{
							l_oRequest.Details.RemoveAt( i );
						}
					}
				}
				if( l_oRequest.Details.Count > 0 )
				{
					if( l_oAppConfiguration.AskForNumberOfPeople )
					{
						// A missing people-count property is filled with the configured default
						// before transfer.
						if( l_oRequest.GetIntPropertyValue( StringDecoder.Decode( -56720189 ) ) == null )
						{
							l_oRequest.SetPropertyValue( StringDecoder.Decode( -56720189 ), l_oAppConfiguration.DefaultNumberOfPeople );
						}
					}
					if( TransferRequestToOrder( l_oRequest, true ) )
					{
						// After a successful transfer, orders short on stock or with unfulfilled
						// stock are skipped without finalizing, and their requests stay
						// unannulled.
						if( l_oAppConfiguration.CheckAvailabilityOnOrder &&
							currentOrder2.Details.Any( DelegateCache.Instance.IsDetailShortOnStock ) )
						{
							continue;
						}
						if( l_oAppConfiguration.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction &&
							currentOrder2.Details.Any( DelegateCache.Instance.IsDetailStockUnfulfilled ) )
						{
							continue;
						}
						if( PrepareOrderForSave( false, true ) )
						{
							FinalizeOperationOptions l_oFinalizeOptions;
							// With partial receipts allowed, a customer-order delivery note is
							// printed first; if that fails, this request is skipped.
							if( l_oAppConfiguration.PrintPartialCustomerReceipts && TouchScreenConfiguration.AllowNonFinalReceipts &&
								BusinessDomain.WorkflowManager.AllowNonFiscalPartialReceipts )
							{
								l_oFinalizeOptions = new FinalizeOperationOptions() {
									Action = FinalizeAction.PrintCustomerOrder,
									Sale = currentOrder2.CreateSale (true),
									CustomerOrderTitle = ReceiptTitleType.DeliveryNote,
									CustomerOrderDeltaSale = currentOrder2.CreateDeltaSale( true )
								};
								if( !FinalizeOrder( l_oFinalizeOptions, impersonatedUserId, false ) )
								{
									continue;
								}
							}
							else
							{
								l_oFinalizeOptions = new FinalizeOperationOptions() {
									Sale = currentOrder2.CreateSale (true) };
							}
							// NoLock is set on both paths before finalizing with rollback.
							l_oFinalizeOptions.NoLock = true;
							if( FinalizeWithRollback( l_oFinalizeOptions, null, false ) )
							{
								BusinessDomain.FeedbackProvider.TrackEvent( StringDecoder.Decode( -56736082 ), StringDecoder.Decode( -56736128 ), null );
								// The request is annulled only after the order finalized, so a
								// failed finalize leaves it pending for a later pass.
								l_oRequest.Annul();
								l_bOrdersCreated = true;
							}
						}
					}
				}
			}
		}
		return l_bOrdersCreated;
	}

	void RebuildRequestButtons( List<ObjectsContainer<long, int>> p_oLocations )
	{
		RestaurantOrderRequestDetail detail;
		int index;
		var l_oRequestFilter = new LocationRequestFilter();

		// Children are removed from last to first; click handlers are detached before each widget
		// is destroyed.
		for( index = actionTable.Children.Length - 1; index >= 0; index-- )
		{
			var child = actionTable.Children[index];
			var button = child as Gtk.Button;
			if( button != null )
			{
				button.Clicked -= OnOpenOrderClicked;
				button.Clicked -= OnAcceptRequestClicked;
				button.Clicked -= OnAnnulClicked;
			}
			actionTable.Remove( child );
			child.Destroy();
		}
		actionTable.NRows = 1;

		// Null means no operator filter when operators may be managed; otherwise only locations
		// with the logged-in user's orders are used.
		var l_operatorId = TouchScreenConfiguration.AllowOperatorsManage ? (long?) null : BusinessDomain.LoggedInUser.Id;
		RestaurantOrderRequest l_oOrderRequest;
		l_oRequestFilter.locationIds = new HashSet<long>( Location.GetAllLocationsWithRestaurantOrders( l_operatorId ) );
		l_oRequestFilter.requestModel = RestaurantOrderRequest.Get( null, null, null, null );
		var tableRequests = p_oLocations
			.SelectMany( l_oRequestFilter.FilterByLocations )
			.Select( l_oRequestFilter.WrapRequest )
			.ToList();
		var requests = new List<ObjectsContainer<RestaurantOrderRequest, bool>>();
		foreach( var request in tableRequests )
		{
			l_oOrderRequest = request.Value1;
			// Each detail with a negative item id is split into its own one-detail request so it
			// gets its own row; the remaining details stay in the original request.
			if( l_oOrderRequest.Details.Any( _ => _.ItemId < 0 ) )
			{
				for( index = l_oOrderRequest.Details.Count - 1 ; index >= 0 ; index-- )
				{
					detail = l_oOrderRequest.Details[index];
					if( detail.ItemId < 0 )
					{
						var newRequest = l_oOrderRequest.CloneOperationBody<RestaurantOrderRequest>();
						newRequest.Details.Add( detail );
						requests.Add( new ObjectsContainer<RestaurantOrderRequest, bool>( newRequest, request.Value2 ) );
						l_oOrderRequest.Details.RemoveAt( index );
					}
				}
			}
			// A request left with no details after the split is not listed.
			if( l_oOrderRequest.Details.Count > 0 )
			{
				requests.Add( request );
			}
		}
		// Rows are added in ascending order of the request's latest creation time.
		foreach( var request in requests.OrderBy( DelegateCache.Instance.GetLatestRequestCreatedAt ) )
		{
			AddRequestRow( request );
		}
		// Activating the button runs OnRequestsToggled, which switches the page to the table view.
		requestsButton.Active = true;
	}
	#endregion
}
