/*
 * Finalizes the current restaurant order through the device manager and controls which order the
 * touch page shows. FinalizeOrder fills kitchen options for waiter orders and quick table sales,
 * validates prices, and runs retry loops for the cash drawer, the customer display and the
 * payment-plus-finalize step. Afterwards it updates currentOrder2 and may print a receipt and
 * create an invoice. ShowOrder and the Load methods choose or build an order, fill unset location,
 * partner, user and workstation fields, and hand it to SetCurrentOrder. That method rewires change
 * handling and the tax box. Most of them share currentOrder2, currentLocation, selectedCustomer,
 * operationType and hasUnsavedChanges.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	/// <summary>
	/// Returns false when price validation fails, the payment dialog is cancelled, a saved
	/// modification is detected, an item is unavailable, a hardware error is not retried, or any
	/// other exception occurs. Otherwise it returns true after the finalize and the customer
	/// display step.
	/// </summary>
	private bool FinalizeOrder(FinalizeOperationOptions options, long? impersonatedUserId, bool oibChecked)
	{
		if (operationType == OperationType.WaiterOrder || operationType == OperationType.QuickTableSale)
		{
			// Waiter orders and quick table sales always add kitchen printing and forced order
			// creation to the caller's options, on top of whatever Action already held.
			options.Action |= FinalizeAction.PrintKitchen | FinalizeAction.ForceCreateRestaurantOrder;
			options.RestaurantOrder = currentOrder2.GetRestaurantOrder();
			options.RestaurantOrderMainLocation = Entity.GetRootLocation(currentOrder2.LocationId);
			options.RestaurantOrderCheckAvailability = TouchScreenConfig.Addin.CheckAvailabilityOnOrder;
			options.KitchenDeltaSale = currentOrder2.CreateDeltaSale(false);
			options.KitchenOrderTitle = ReceiptTitleType.NewOrder;

			// The three linked-request values are written only for a request whose Id is positive.
			if (linkedOrderRequest != null && linkedOrderRequest.Id > 0)
			{
				options.RestaurantOrder.SetPropertyValue(StringDecoder.Decode(-56737370), linkedOrderRequest.Id);
				options.RestaurantOrder.SetPropertyValue(StringDecoder.Decode(-56737370), linkedOrderRequest.Date);
				options.RestaurantOrder.SetPropertyValue(StringDecoder.Decode(-56737370), linkedOrderRequest.LocationId.ToString(CultureInfo.InvariantCulture), true);
			}
		}

		// Only quick table sales reach this, and the cast assumes the current order is a
		// Reservation; ShowOrder and LoadReservation build one for that operation type.
		if (operationType == OperationType.QuickTableSale && TouchScreenConfig.Addin.AskForNumberOfPeople)
			AskNumberOfPeople(options.RestaurantOrder, (int)((Reservation)currentOrder2).Persons);

		// Runs after the kitchen options were filled, so a rejected price leaves those changes on
		// the caller's options.
		if (!ValidateOrderDetails())
			return false;

		// Decided before any device work, since it may show a dialog of its own.
		var printReceipt = ShouldPrintReceipt(options);
		double total = 0;
		double totalReceived = 0;
		// Device work uses a clone so options.Action keeps the caller's flags. Later checks read
		// options.Action while finalizeOptions.Action is overwritten before each attempt.
		var finalizeOptions = (FinalizeOperationOptions)options.Clone();
		// The earlier sensitivity is restored in the finally, not forced back to true.
		var wasSensitive = vbxTouchScreenRoot.Sensitive;

		try
		{
			vbxTouchScreenRoot.Sensitive = false;

			var deviceResponse = new HardwareErrorResponse();

			// Repeats while HandleHardwareError asks to retry; choosing Cancel only ends the loop
			// and finalizing continues.
			if (TouchScreenConfig.Addin.OpenCashDrawerOnFinish)
			{
				do
				{
					deviceResponse.Retry = false;
					try { BusinessDomain.DeviceManager.OpenCashDrawer(); }
					catch (Warehouse.Business.Devices.HardwareErrorException error) { deviceResponse = BusinessDomain.DeviceManager.HandleHardwareError(error, MessageButtons.Retry | MessageButtons.Cancel); }
				}
				while (deviceResponse.Retry);
			}

			do
			{
				deviceResponse.Retry = false;
				try { BusinessDomain.DeviceManager.DisplayTotal(finalizeOptions.Sale.TotalPlusVAT); }
				catch (Warehouse.Business.Devices.HardwareErrorException error) { deviceResponse = BusinessDomain.DeviceManager.HandleHardwareError(error, MessageButtons.Retry | MessageButtons.Cancel); }
			}
			while (deviceResponse.Retry);

			// AskForPayment makes the first pass collect payment. It is cleared after success, so
			// a hardware-error retry reuses the collected actions and payments without reopening
			// the dialog.
			deviceResponse.AskForPayment = true;
			deviceResponse.RetryWithoutPrint = false;

			var additionalActions = FinalizeAction.None;
			var paymentSettings = new PaymentSettings();

			do
			{
				deviceResponse.Retry = false;

				try
				{
					if (deviceResponse.AskForPayment)
					{
						// Rebuilt from scratch each time payment is asked, carrying over only the
						// kitchen and order-creation flags.
						additionalActions = FinalizeAction.None;
						additionalActions |= options.Action & FinalizeAction.PrintKitchen;
						additionalActions |= options.Action & FinalizeAction.ForceCreateRestaurantOrder;

						// The payment window opens only when ForcePayment was requested and the
						// sale has at least one detail; otherwise only IncludePayments is copied
						// from options.
						if ((options.Action & FinalizeAction.ForcePayment) != 0 && finalizeOptions.Sale != null && finalizeOptions.Sale.Details.Count > 0)
						{
							additionalActions |= FinalizeAction.ForcePayment | FinalizeAction.ForcePaymentEvenOnSaveAndPrint;

							using (var editForm = new EditNewPayment(finalizeOptions.Sale))
							{
								editForm.ChangeIsReturned = true;
								editForm.ChangeIsReturnedSensitive = false;
								// A partner chosen inside the payment widget replaces the partner
								// that will be finalized.
								editForm.PartnerChangedByPaymentWidget += delegate(long partnerId, Partner result) { finalizeOptions.Partner = result; };

								// Cancelling here returns before anything is finalized; the
								// finally still restores sensitivity.
								if (editForm.Run() != ResponseType.Ok)
									return false;

								// Kept for the customer display below; both stay 0 when no payment
								// window was shown.
								total = editForm.Total;
								totalReceived = editForm.TotalReceived;

								// ProcessExternalPayments hands the payments entered to the sale
								// below (this payment window enters no external payments).
								finalizeOptions.FinalPayments = new BindList<Payment>(editForm.OriginalPayments);
								finalizeOptions.PrimaryPaymentTypeId = editForm.PrimaryPaymentTypeId;

								// The cash receipt flag is set only when a payment exists and the
								// receipt printer is enabled.
								if (finalizeOptions.FinalPayments.Count > 0)
								{
									if (BusinessDomain.AppConfiguration.CashReceiptPrinterEnabled)
									{
										if (editForm.PrintCashReceipt)
											additionalActions |= FinalizeAction.PrintFiscal;
									}
								}

								// Without the payment window a default PaymentSettings is used.
								paymentSettings = editForm.GetSettings();
							}
						}
						else
						{
							additionalActions |= options.Action & FinalizeAction.IncludePayments;
						}

						deviceResponse.AskForPayment = false;
					}

					// Checked before every attempt, retries included; a detected modification
					// aborts with a low-severity message.
					if (finalizeOptions.Action.Includes(FinalizeAction.ForceCreateRestaurantOrder) && finalizeOptions.RestaurantOrder.CheckForSavedModification(false, true))
					{
						MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56710564)), ErrorSeverity.Low);
						return false;
					}

					// Set before finalizing, so the hardware-error path that reloads the order can
					// restore it.
					if ((additionalActions & (FinalizeAction.IncludePayments | FinalizeAction.IncludeProformaReceipt | FinalizeAction.ForcePayment | FinalizeAction.PrintKitchen)) != 0)
						hasUnsavedChanges = true;

					// Replaces the cloned Action entirely, so only flags gathered into
					// additionalActions reach the device manager.
					finalizeOptions.Action = additionalActions;
					finalizeOptions.RetryWithoutPrint = deviceResponse.RetryWithoutPrint;

					// ORed after the replacement so the drawer flag is present on every attempt.
					if (TouchScreenConfig.Addin.OpenCashDrawerOnFinish)
						finalizeOptions.Action |= FinalizeAction.ForceOpenCashDrawer;

					paymentSettings.ProcessExternalPayments(finalizeOptions.Sale);
					finalizeOptions.InvoiceReceiptPartner = paymentSettings.InvoiceReceiptPartner;
					finalizeOptions.PrintInvoiceCopy = paymentSettings.PrintInvoiceCopy;
					finalizeOptions.InvoiceCopyCount = paymentSettings.InvoiceCopyCount;

					if ((options.Action & FinalizeAction.ForcePayment) != 0 && finalizeOptions.Sale != null && finalizeOptions.Sale.Details.Count > 0)
					{
						// A failed location check that gives a reason only marks the sale as
						// Warning; finalizing still goes ahead.
						if (!BusinessDomain.CanUseLocationInOperation(finalizeOptions.Sale, finalizeOptions.Sale.LocationId, out var localizedMessage, out var reason) && reason != null)
							finalizeOptions.Sale.SetState(OperationState.Warning);

						// An impersonated user on the sale takes precedence over the logged-in
						// user.
						finalizeOptions.Sale.LoggedUserId = finalizeOptions.Sale.ImpersonatedUserId ?? BusinessDomain.LoggedInUser.Id;
						finalizeOptions.Sale.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

						// A sale with a negative Id is given today's date.
						if (finalizeOptions.Sale.Id < 0)
							finalizeOptions.Sale.Date = BusinessDomain.Today;
					}

					// A HardwareErrorException thrown here goes to the handler below. If it asks
					// to retry, the loop runs again with AskForPayment still false.
					BusinessDomain.DeviceManager.FinalizeOperation(finalizeOptions);
					paymentSettings.OnAfterOperationSaved(finalizeOptions.Sale);
				}
				catch (InsufficientItemAvailabilityException error)
				{
					// The item is focused by name, so the first row with that name is selected.
					MessageError.ShowDialog(string.Format(Translator.GetString(StringDecoder.Decode(-56748657)), error.ItemName), ErrorSeverity.Low, error);
					FocusItemByName(error.ItemName);
					return false;
				}
				catch (Warehouse.Business.Devices.HardwareErrorException error)
				{
					deviceResponse = BusinessDomain.DeviceManager.HandleHardwareError(error, MessageButtons.Retry | MessageButtons.Cancel);
					if (!deviceResponse.Retry)
					{
						// ShowOrder goes through SetCurrentOrder, which resets hasUnsavedChanges,
						// hence the save and restore around it.
						if (currentOrder2.State == OperationState.Open)
						{
							var tmpChanges = hasUnsavedChanges;
							ShowOrder(finalizeOptions.RestaurantOrder);
							hasUnsavedChanges = tmpChanges;
						}
						return false;
					}
				}
				catch (Exception error)
				{
					MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56747394)), ErrorSeverity.High, error);
					return false;
				}
			}
			while (deviceResponse.Retry);

			do
			{
				deviceResponse.Retry = false;
				// A display failure that is not retried just leaves the loop; it does not make
				// finalizing fail.
				try { BusinessDomain.DeviceManager.DisplayPayment(total, totalReceived); }
				catch (Warehouse.Business.Devices.HardwareErrorException error)
				{
					deviceResponse = BusinessDomain.DeviceManager.HandleHardwareError(error, MessageButtons.Retry | MessageButtons.Cancel);
					if (!deviceResponse.Retry)
						break;
				}
			}
			while (deviceResponse.Retry);
		}
		finally
		{
			vbxTouchScreenRoot.Sensitive = wasSensitive;
		}

		// The page adopts the order from the caller's options by direct assignment and marks it
		// clean. A paid sale without order creation only clears the dirty flag.
		if ((options.Action & FinalizeAction.ForceCreateRestaurantOrder) != 0)
		{
			currentOrder2 = options.RestaurantOrder;
			currentOrder2.IsDirty = false;
		}
		else if ((options.Action & FinalizeAction.ForcePayment) != 0)
		{
			currentOrder2.IsDirty = false;
		}

		// Printing and invoice creation run after the UI is re-enabled and use options.Sale.
		if (printReceipt)
			PrintReceipt(options);

		CreateInvoiceIfNeeded(options);

		return true;
	}

	/// <summary>
	/// A null order fails. A negative price always fails, and a zero price fails unless the user
	/// allows zero prices. Example: details priced 5, 0, 3 for a user without that right stop at
	/// index 1, which is focused.
	/// </summary>
	private bool ValidateOrderDetails()
	{
		if (currentOrder2 == null)
			return false;

		var i = 0;
		foreach (var d in currentOrder2.Details)
		{
			var price = d.OriginalPriceOut;
			if (price < 0 || (price.IsZero() && !BusinessDomain.LoggedInUser.AllowZeroPrices))
			{
				MessageError.ShowDialog(string.Format(Translator.GetString(StringDecoder.Decode(-56737347)), d.ItemName), ErrorSeverity.Low);
				FocusItemAt(i);
				return false;
			}
			++i;
		}

		return true;
	}

	/// <summary>
	/// Needs printing to be available and ForcePayment set. A stored Yes prints, Ask shows a
	/// dialog, and any other setting returns false. When the user ticks remember, the Yes or No
	/// answer replaces Ask.
	/// </summary>
	private static bool ShouldPrintReceipt(FinalizeOperationOptions options)
	{
		if (!PrinterHelper.IsPrintingAvailable() || !options.Action.Includes(FinalizeAction.ForcePayment))
			return false;

		switch (BusinessDomain.AppConfiguration.GetPrintDocument<SaleReceipt>())
		{
			case AskDialogState.Yes: return true;
			case AskDialogState.Ask:
				using (var dialog = new MessageYesNoRemember(Translator.GetString(StringDecoder.Decode(-56737379)), string.Empty, Translator.GetString(StringDecoder.Decode(-56737296)), StringDecoder.Decode(-56711419)))
				{
					var result = dialog.Run();

					if (dialog.RememberChoice)
						BusinessDomain.AppConfiguration.SetPrintDocument<SaleReceipt>(result == ResponseType.Yes ? AskDialogState.Yes : AskDialogState.No);

					return result == ResponseType.Yes;
				}
		}

		return false;
	}

	/// <summary>
	/// With auto-logout the receipt prints directly, otherwise a preview is shown. Errors are
	/// reported here and not rethrown, so FinalizeOrder still returns true.
	/// </summary>
	private static void PrintReceipt(FinalizeOperationOptions options)
	{
		try
		{
			var receipt = new SaleReceipt(options.Sale);
			if (TouchScreenConfig.Addin.AutoLogoutOnOperationSave)
				FormHelper.PrintObject(receipt);
			else
				FormHelper.PrintPreviewObject(receipt);
		}
		catch (Exception error)
		{
			MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56737316)), ErrorSeverity.High, error);
		}
	}

	private static void CreateInvoiceIfNeeded(FinalizeOperationOptions options)
	{
		// Only paid sales get an invoice, and only without auto-logout and with auto-create
		// enabled.
		if (options.Action.Includes(FinalizeAction.ForcePayment) && !TouchScreenConfig.Addin.AutoLogoutOnOperationSave && BusinessDomain.AppConfiguration.AutoCreateInvoiceOnSale)
			FormHelper.CreateDocument(options.Sale);
	}

	/// <summary>
	/// Focuses the first row whose name matches exactly; with no match nothing happens.
	/// </summary>
	private void FocusItemByName(string itemName)
	{
		var row = 0;
		foreach (var c in currentOrder2.Details)
		{
			if (c.ItemName == itemName)
			{
				FocusItemAt(row);
				return;
			}
			++row;
		}
	}

	private void FocusItemAt(int row)
	{
		// Cleared quietly first so the selection ends up holding only this row.
		orderList.Selection.QuietClear();
		orderList.FocusRow(row);
		orderList.Selection.Select(row);
	}

	/// <summary>
	/// The previous order is unsubscribed first so its later changes no longer trigger refreshes.
	/// Unsaved changes are always reset, including when value is null.
	/// </summary>
	private void SetCurrentOrder(RestaurantOrder value)
	{
		if (currentOrder2 != null)
			currentOrder2.PropertyChanged -= OnOrderPropertyChanged;

		currentOrder2 = value;
		hasUnsavedChanges = false;

		bool taxActive;
		if (currentOrder2 != null)
		{
			// Customizers see the new order before its property changes are hooked.
			foreach (var screenCustomizer in screenCustomizers)
				screenCustomizer.InitializePage(this, currentOrder2, algCustomProperties);

			currentOrder2.PropertyChanged += OnOrderPropertyChanged;

			// Tax stays on when the order has VAT or a zero total. Example: an empty order with
			// total 0 gives on; total 10 with VAT 0 gives off.
			taxActive = !currentOrder2.VAT.IsZero() || currentOrder2.Total.IsZero();
		}
		else
		{
			taxActive = true;
		}

		// Unhooked while setting the box, so the change in code does not fire TaxCheckButtonToggled as if the
		// user had clicked.
		taxCheckBox.Toggled -= TaxCheckButtonToggled;
		taxCheckBox.Active = taxActive;
		taxCheckBox.Toggled += TaxCheckButtonToggled;

		refreshDebounce?.Signal();
	}

	/// <summary>
	/// Rows are highlighted only when some detail has a non-negative DetailId. Then details with a
	/// negative DetailId show dark green; if every DetailId is negative, no row is colored.
	/// </summary>
	private void OnCellStyleQuery3(object o, CellStyleQueryEventArgs args)
	{
		var style = new PangoStyle();

		if (currentOrder2 != null)
		{
			if (currentOrder2.Details.Any(x => x.DetailId >= 0))
			{
				if (currentOrder2.Details[args.Cell.Row].DetailId < 0)
					style.Color = Colors.DarkGreen;
			}
		}

		args.Style = style;
	}

	/// <summary>
	/// Returns false for an unknown location. It always switches to WaiterOrder, and loadLastOrder
	/// inverts three of the flags passed to TrySelectCustomer.
	/// </summary>
	private bool LoadOrderForLocation(RestaurantOrder value, bool loadLastOrder)
	{
		var location = EntityLookup.FindLocation(value.LocationId);
		if (location == null)
			return false;

		currentLocation = location;
		selectedCustomer = null;

		var partner = EntityLookup.FindPartner(value.PartnerId);
		operationType = OperationType.WaiterOrder;
		
		var row = new OrderRow(partner);
		row.SetOrder(value);
		
		return TrySelectCustomer(row, !loadLastOrder, true, !loadLastOrder);
	}

	/// <summary>
	/// Reservations with a negative or unknown location are ignored. With a partner the customer is
	/// selected and the order view shown; a failed selection stops there. Without a partner the
	/// order is shown on the touch page with no customer.
	/// </summary>
	private void LoadReservation(Reservation reservation)
	{
		if (reservation.LocationId < 0)
			return;

		var location = EntityLookup.FindLocation(reservation.LocationId);
		if (location == null)
			return;

		currentLocation = location;
		selectedCustomer = null;

		operationType = OperationType.QuickTableSale;
		SetMode(FilterMode.Reservations);

		if (reservation.PartnerId >= 0)
		{
			var row = new OrderRow(EntityLookup.FindPartner(reservation.PartnerId));
			if (!TrySelectCustomer(row, true, false, false))
				return;

			reservationNotice.SetQuantity((int)reservation.Persons);
			reservationNotice.SetSelectedDate(reservation.Arrival);
			ShowOrder(reservation);
			selectedCustomer.SetOrder(reservation);
			SwitchView(OrderStage.Order);
			return;
		}

		ShowOrder(reservation);
		SwitchView(OrderStage.TouchPage);
	}

	private void LoadSaleAsOrder(Sale order)
	{
		var location = EntityLookup.FindLocation(order.LocationId);
		if (location == null)
			return;

		currentLocation = location;
		selectedCustomer = null;

		var partner = EntityLookup.FindPartner(order.PartnerId);
		operationType = OperationType.Sale;

		if (!TrySelectCustomer(new OrderRow(partner), true, false, false))
			return;

		// Id and Note are copied explicitly after the clone.
		var restaurantOrder = order.Clone<RestaurantOrder, RestaurantOrderDetail>();
		restaurantOrder.Id = order.Id;
		restaurantOrder.Note = order.Note;
		ShowOrder(restaurantOrder);
		selectedCustomer.SetOrder(restaurantOrder);
		SwitchView(OrderStage.Order);
	}

	private void ShowOrder(RestaurantOrder value)
	{
		finalizeButton.Sensitive = false;

		if (orderList.Selection.Count == 0)
		{
			OrderSelectionOnChanged(null, EventArgs.Empty);
		}
		else
		{
			orderList.Selection.Clear();
		}

		// With no location or customer and no order given, an empty list is shown and the order
		// buttons are disabled. A given order still continues, as for a reservation without a
		// partner.
		if (currentLocation == null || selectedCustomer == null)
		{
			if (value == null)
			{
				orderList.Model = new BindingListModel<RestaurantOrderDetail>(new RestaurantOrderDetail[0]);
				SetCurrentOrder(null);

				discountButton.Sensitive = false;
				finalizeButton2.Sensitive = false;
				cancelButton2.Sensitive = false;
				customerButton.Sensitive = false;

				return;
			}
		}

		// A null value reaching this point implies both currentLocation and selectedCustomer are
		// set, which the lookup below relies on.
		if (value == null)
		{
			if (operationType == OperationType.QuickTableSale)
			{
				// The -1 ids mark the user fields as unset so they are filled below.
				value = new Reservation { UserId = -1, LoggedUserId = -1 };
			}
			else if (operationType == OperationType.RestaurantOrder)
			{
				value = new RestaurantOrder { UserId = -1, LoggedUserId = -1 };
			}
			else
			{
				// For other operation types, the first stored order for this location, partner and
				// logged-in user is reused after an insufficiency check against the root location.
				var restaurantOrder = RestaurantOrder.Get(currentLocation.Id, selectedCustomer.GetPartner().Id, BusinessDomain.LoggedInUser.Id).FirstOrDefault();
				if (restaurantOrder != null)
				{
					restaurantOrder.CheckForInsufficiency(Entity.GetRootLocation(currentLocation.Id));
					value = restaurantOrder;
				}
				else
				{
					value = new RestaurantOrder { UserId = -1, LoggedUserId = -1 };
				}
			}
		}

		// Negative ids mean unset; each block copies values from the current location, customer or
		// user. A WorkstationId of 0 or less counts as unset too.
		if (value.LocationId < 0 && currentLocation != null)
		{
			value.LocationId = currentLocation.Id;
			value.Location = currentLocation.Name;
			value.Location2 = currentLocation.Name2;
			value.ChildLocationId = Entity.GetRootLocation(value.LocationId);
		}

		if (value.PartnerId < 0 && selectedCustomer != null)
		{
			value.PartnerId = selectedCustomer.GetPartner().Id;
			value.PartnerName = selectedCustomer.GetPartner().Name;
			value.PartnerName2 = selectedCustomer.GetPartner().Name2;
		}

		if (value.UserId < 0)
		{
			value.UserId = BusinessDomain.LoggedInUser.Id;
			value.UserName = BusinessDomain.LoggedInUser.Name;
			value.UserName2 = BusinessDomain.LoggedInUser.Name2;
		}

		if (value.LoggedUserId < 0)
		{
			value.LoggedUserId = BusinessDomain.LoggedInUser.Id;
			value.LoggedUserName = BusinessDomain.LoggedInUser.Name;
			value.LoggedUserName2 = BusinessDomain.LoggedInUser.Name2;
		}

		if (value.WorkstationId <= 0)
			value.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

		SetCurrentOrder(value);

		// The handler is detached from the old model before it is replaced, so it is never
		// attached twice.
		if (orderList.Model != null)
		{
			((Warehouse.Data.Model.IListModel) orderList.Model).ListChanged -= OnDetailsListChanged;
		}

		orderList.Model = new BindingListModel<OperationDetail>(currentOrder2.Details);
		((Warehouse.Data.Model.IListModel) orderList.Model).ListChanged += OnDetailsListChanged;

		if (currentOrder2.Details.Count > 0)
		{
			// Focuses the last detail so the newest line is visible.
			orderList.FocusRow(currentOrder2.Details.Count - 1);
		}

		if (selectedCustomer != null)
		{
			// For a tax-exempt customer, tax is forced off and suppressTaxToggle is set. The next
			// non-exempt customer then turns tax back on. Any other change leaves the box alone.
			// This core keeps no tax exemption on a partner, so no customer is exempt.
			if (false)

			{
				taxCheckBox.Toggled -= TaxCheckButtonToggled;
				taxCheckBox.Active = false;
				taxCheckBox.Toggled += TaxCheckButtonToggled;
				ApplyTax(true);
				suppressTaxToggle = true;
			}
			else if (suppressTaxToggle)
			{
				taxCheckBox.Toggled -= TaxCheckButtonToggled;
				taxCheckBox.Active = true;
				taxCheckBox.Toggled += TaxCheckButtonToggled;
				ApplyTax(false);
				suppressTaxToggle = false;
			}
		}

		refreshDebounce?.Signal();
	}

	/// <summary>
	/// Any property change on the current order schedules one debounced refresh.
	/// </summary>
	private void OnOrderPropertyChanged(object o, PropertyChangedEventArgs args)
	{
		refreshDebounce?.Signal();
	}
}
