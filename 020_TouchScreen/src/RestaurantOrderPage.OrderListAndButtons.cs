/*
 * Runs the restaurant order page's order list, tax toggle, reservation picking and the buttons
 * that save, send, discount or finalize the current order. CreateWidgets and
 * CreateProcessDefinedButtons build the list and the button page and wire up the handlers, and
 * every handler works on the shared currentOrder2. The button paths call PrepareOrderForSave,
 * build FinalizeOperationOptions from sales created from the order, and call ResetOperation(true)
 * only after each step succeeds. Any early return leaves the order on screen. Several handlers
 * rethrow an exception only when ShowDatabaseConnectionLostMessage does not handle it.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets.CustomDraw;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
	#region Events

	/// <summary>
	/// When any reservation for the location falls in a window around the selected date, the user
	/// picks one from a dialog. Otherwise, or when the dialog confirms with nothing selected, a new
	/// blank reservation for the location is loaded.
	/// </summary>
	private void ReservationClick(Location location)
	{
		DateTime now = reservationNotice.GetSelectedDate();
		// The window spans DefaultReservationStay hours on each side of the selected date, capped
		// at 120. With a stay of 3 and a date of 18:00, it runs from 15:00 to 21:00.
		DateTime from = now.AddHours(-Math.Min(BusinessDomain.AppConfiguration.DefaultReservationStay, 120));
		DateTime to = now.AddHours(Math.Min(BusinessDomain.AppConfiguration.DefaultReservationStay, 120));

		if (Reservation.GetAll(location.Id, null, null, from, to, false).Count > 0)
		{
			using (ChooseReservationDialog dialog = new ChooseReservationDialog(location, from, to, true))
			{
				try
				{
					ResponseType response = dialog.Run();

					// Any other response stops here without loading a reservation, but the finally
					// block still refreshes the order.
					if (response != ResponseType.Ok && response != ResponseType.Apply)
						return;

					if (dialog.SelectedItems.Length > 0)
					{
						// Only the first selected reservation is used.
						Reservation reservation = dialog.SelectedItems[0];
						reservation.LoadDetails(false, null);

						LoadReservation(reservation);

						// Apply also switches the page to the view that the dialog reports.
						if (response == ResponseType.Apply)
							SwitchView(dialog.GetChosenReservation());

						return;
					}
				}
				finally
				{
					// Setting forceRefresh makes RefreshOrder skip its two-second throttle, so the
					// order is refreshed after the dialog closes, whatever the outcome.
					forceRefresh = true;

					RefreshOrder();
				}
			}
		}

		// This is reached when no reservation exists in the window or none was selected.
		// ChildLocationId is set from GetRootLocation for the clicked location.
		LoadReservation(new Reservation
		{
			UserId = -1,
			LoggedUserId = -1,
			LocationId = location.Id,
			Location = location.Name,
			Location2 = location.Name2,
			ChildLocationId = Warehouse.TouchScreen.Entity.GetRootLocation(location.Id),
		});
	}


	/// <summary>
	/// Schedules an order refresh on the GTK idle loop. It does nothing while the logged-in user is
	/// unsaved, and it throttles repeated calls.
	/// </summary>
	private void RefreshOrder()
	{
		IdleRefreshState state = new IdleRefreshState();
		state.Page = this;

		if (!BusinessDomain.LoggedInUser.IsSaved)
			return;

		// A call is ignored when it is not forced, the location page count is unchanged and the
		// last refresh started under two seconds ago. For example, a call at 10:00:01 after one at
		// 10:00:00 is dropped unless pages were added or removed.
		if (!forceRefresh && lastPageCount == locationsBook.PagesCount &&
		    lastRefreshTime2.HasValue && DateTime.Now.AddSeconds(-2) < lastRefreshTime2)
			return;

		// The flag, page count and time are recorded before scheduling, so the next call is
		// compared against this refresh.
		forceRefresh = false;

		lastPageCount = locationsBook.PagesCount;
		lastRefreshTime2 = DateTime.Now;

		state.Interval = GetOperationTime();

		// The work runs later in state.Start2 when GTK is idle, using the interval from
		// GetOperationTime.
		GLib.Idle.Add(state.Start2);
	}


	private void SetLabelTexts()
	{
		lblAmount.SetText(Translator.GetString(StringDecoder.Decode(-56711100)));
		// The tax caption's wording depends on whether sales tax is used instead of VAT.
		lblTax.SetText(BusinessDomain.AppConfiguration.UseSalesTaxInsteadOfVAT
			? Translator.GetString(StringDecoder.Decode(-56730297))
			: Translator.GetString(StringDecoder.Decode(-56730246)));
		lblBigTotal.SetText(Translator.GetString(StringDecoder.Decode(-56711082)));
		autoLogoutButton.SetSubTextStyle(new PangoStyle { Italic = true, Text = BusinessDomain.LoggedInUser.Name, Size = PangoStyle.TextSize.Large });
	}


	/// <summary>
	/// Occurs when an item from the order is selected.
	/// </summary>
	private void OrderSelectionOnChanged(object o, EventArgs eventArgs)
	{
		// An empty selection, or an index past the end of the details, clears the detail panel.
		if (orderList.Selection.Count == 0 || orderList.Selection[0] >= currentOrder2.Details.Count)
		{
			LoadDetail(null);
			return;
		}

		RestaurantOrderDetail newDetail = currentOrder2.Details[orderList.Selection[0]];

		// Choosing the detail that is already shown works as a toggle and returns to the items
		// view.
		if (selectedDetail == newDetail)
		{
			// deselection
			LoadDetail(null);
			SwitchView(OrderStage.Items);
		}
		else
		{
			// a new item was selected
			LoadDetail(newDetail);
			SwitchView(OrderStage.ItemDetails);
		}
	}


	/// <summary>
	/// Occurs when the tax check button is toggled.
	/// </summary>
	private void TaxCheckButtonToggled(object sender, EventArgs e)
	{
		bool isActive = taxCheckBox.Active;

		// Unchecking asks for confirmation. Declining sets the box back to active, which raises
		// Toggled again with the box checked.
		if (!isActive)
		{
			string taxMessage = BusinessDomain.AppConfiguration.UseSalesTaxInsteadOfVAT
				? Translator.GetString(StringDecoder.Decode(-56730176))
				: Translator.GetString(StringDecoder.Decode(-56730229));
			ResponseType result = MessageError.ShowDialog(taxMessage, ErrorSeverity.Warning, null,
				MessageButtons.YesNo);

			if (result != ResponseType.Yes)
			{
				taxCheckBox.Active = true;
				return;
			}
		}

		// The order becomes tax exempt when the box is unchecked and stops being exempt when it is
		// checked.
		ApplyTax(!isActive);
		suppressTaxToggle = false;
	}

	/// <summary>
	/// Applies or removes the tax.
	/// </summary>
	private void ApplyTax(bool apply)
	{
		// When apply is true the order is marked exempt. Both tax labels are then redrawn bold and
		// italic, and struck through while exempt.
		currentOrder2.SetVATExempt(apply);
		PangoStyle style = new PangoStyle { Italic = true, Bold = true, Size = PangoStyle.TextSize.XLarge, Strikethrough = apply };
		lblTax.Markup = style.GetMarkup(lblTax.Text);
		lblTaxValue.Markup = style.GetMarkup(lblTaxValue.Text);
	}

	#endregion // events


	#region Ingredients methods

	private void CreateWidgets()
	{
		// The order list is a single headerless column scrolled in both directions, placed into
		// algItemsGrid.
		orderList = new ListView { Name = StringDecoder.Decode(-56730292) };
		orderList.OnThemeCreated = DelegateCache.Instance.ApplyFrameCornerRadius;
		orderList.Show();

		itemsScroller = new ScrolledWindow { HscrollbarPolicy = PolicyType.Automatic, VscrollbarPolicy = PolicyType.Automatic };
		itemsScroller.Add(orderList);
		itemsScroller.Show();
		algItemsGrid.Add(itemsScroller);

		// The cell provider reads currentOrder2 through a delegate, so it always draws whatever
		// order is current.
		itemCellProvider = new OrderDetailCell { OperationProvider = () => currentOrder2 };
		orderList.ColumnController = new ColumnController
		{
			new Column(Translator.GetString(StringDecoder.Decode(-56730207)), itemCellProvider, 1D) { MinWidth = 100 },
		};
		orderList.AllowSelect = true;
		// Single selection matches OrderSelectionOnChanged, which reads only Selection[0].
		orderList.AllowMultipleSelect = false;
		orderList.CellsFucusable = false;
		orderList.RulesHint = true;
		orderList.SortColumnsHint = true;
		orderList.HeaderVisible = false;
		orderList.RowHeightProvider = GetPreferredWidth;
		orderList.CellStyleProvider = OnCellStyleQuery3;
		orderList.Selection.Changed += OrderSelectionOnChanged;

		ApplyGridRowHeight(TouchScreenConfig.Addin.GridRowHeight);

		taxCheckBox.Toggled += TaxCheckButtonToggled;

		autoLogoutButton.Pressed += (sender, args) => ReturnToLogin();
	}

	private void CreateProcessDefinedButtons()
	{
		// Button-state updates go through the debounce helper before UpdateButtons runs.
		refreshDebounce = new GtkDebounceHelper(UpdateButtons, 100);

		// The buttons and the message banner are placed in a row on one horizontal page of
		// pageBook.
		CustomDrawBookPage pageOneBookPage = pageBook.AddPage(new CustomDrawBookPage(pageBook, Translator.GetString(StringDecoder.Decode(-56710268)),
			null)
		{
			Options =
			{
				IsHorizontal = true,
				Spacing = 15,
			},
		}, false, null);

		finalizeButton = new BoldButton(pageOneBookPage, Translator.GetString(StringDecoder.Decode(-56712852)), StringDecoder.Decode(-56712028))
		{
			Theme = dialogTheme
		}.OnPressed(OnOrderClicked);

		discountButton = new BoldButton(pageOneBookPage, Translator.GetString(StringDecoder.Decode(-56733575)), StringDecoder.Decode(-56751968))
		{
			Theme = dialogTheme
		}.OnPressed(OnDiscountClicked);

		finalizeButton2 = new BoldButton(pageOneBookPage, Translator.GetString(StringDecoder.Decode(-56739556)), StringDecoder.Decode(-56710176))
		{
			Theme = dialogTheme
		}.OnPressed(_ =>
		{
			// Finalizes the order as a payment note, then resets the page. Any failed step returns
			// and keeps the order.
			try
			{
				if (TouchScreenConfig.Addin.AskForPaymentNotePrinting)
				{
					using (MessageOkCancel dialog = new MessageOkCancel(Translator.GetString(StringDecoder.Decode(-56737690)), string.Empty,
						       Translator.GetString(StringDecoder.Decode(-56737667)), StringDecoder.Decode(-56711419)))
					{
						// With Remember checked, an Ok answer turns this prompt off for later
						// presses. Cancelling returns before the choice is stored.
						dialog.Buttons |= MessageButtons.Remember;
						if (dialog.Run() != ResponseType.Ok)
							return;

						if (dialog.RememberChoice)
							TouchScreenConfig.Addin.AskForPaymentNotePrinting = false;
					}
				}

				if (!PrepareOrderForSave(false, false))
					return;

				// The property is added only if no property has that key, so pressing again does
				// not duplicate it.
				if (currentOrder2.Properties.All(property => property.Key != StringDecoder.Decode(-56744456)))
					currentOrder2.Properties.Add(new OperationProperty { Key = StringDecoder.Decode(-56744456) });

				Sale sale = currentOrder2.CreateSale (false);
				// Details may be merged into combined lines before finalizing.

				if (TouchScreenConfig.Addin.CombineDetailsOnFinish)
				{
					BindList<SaleDetail> combinedDetails = sale.GetCombinedDetails();
					sale.Details.Clear();
					sale.Details.AddRange(combinedDetails);
				}

				FinalizeOperationOptions options = new FinalizeOperationOptions
				{
					Action = FinalizeAction.StateCommitted,
					Sale = sale,
					CustomerOrderTitle = ReceiptTitleType.PaymentNote,
					KitchenSale = currentOrder2.CreateSale (true),
				};

				// Finalizing stops here when CreateSaleForCustomerOrder fails to add a service
				// charge.
				if (!CreateSaleForCustomerOrder(options))
					return;

				if (!FinalizeWithRollback(options, null, false))
					return;

				ResetOperation(true);
			}
			catch (Exception ex)
			{
				if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
					throw;
			}
		});

		cancelButton2 = new BoldButton(pageOneBookPage, Translator.GetString(StringDecoder.Decode(-56739623)), StringDecoder.Decode(-56730196))
		{
			Theme = dialogTheme
		}.OnPressed(_ => CompleteOperation(null, false));

		messageBanner = new RoundedMessage(pageOneBookPage)
		{
			Type = RoundedMessage.MessageType.Information,
			Packing =
			{
				ExpandWidth = true,
			}
		};

		customerButton = new BoldButton(pageOneBookPage, Translator.GetString(StringDecoder.Decode(-56712948)), StringDecoder.Decode(-56712970))
		{
			Theme = dialogTheme
		}.OnPressed(OnFinishClicked);
	}

	private void OnOrderClicked(CustomDrawButton button)
	{
		try
		{
			TouchScreenConfig addin = TouchScreenConfig.Addin;
			RestaurantOrderDetail invalidItemDetail = null;

			// The auto-production check runs only when the stock-shortage check found nothing. The
			// warning names the first detail that failed.
			if (addin.CheckAvailabilityOnOrder)
				invalidItemDetail = currentOrder2.Details.FirstOrDefault(DelegateCache.Instance.IsDetailStockShort);

			if (invalidItemDetail == null && addin.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction)
				invalidItemDetail = currentOrder2.Details.FirstOrDefault(detail => detail.InsufficientAvailability && !detail.CheckAutoProduceItemAllowed());

			if (invalidItemDetail != null)
			{
				MessageError.ShowDialog(string.Format(Translator.GetString(StringDecoder.Decode(-56737219)), invalidItemDetail.ItemName), ErrorSeverity.Warning, null, MessageButtons.OK);
				return;
			}

			string warning;
			bool kitchenSale;

			// Pre-orders warn only when FilterDetails(false, true) returns details, and they build
			// no kitchen sale. Other types always get a warning, worded by whether partial
			// non-fiscal receipts are allowed.
			if (operationType == OperationType.PosPreOrder)
			{
				warning = currentOrder2.FilterDetails(false, true).Count > 0 ? Translator.GetString(StringDecoder.Decode(-56737203)) : null;
				kitchenSale = false;
			}
			else
			{
				warning = addin.PrintPartialCustomerReceipts && TouchScreenConfiguration.AllowNonFinalReceipts &&
				          BusinessDomain.WorkflowManager.AllowNonFiscalPartialReceipts
					? Translator.GetString(StringDecoder.Decode(-56737045))
					: Translator.GetString(StringDecoder.Decode(-56737147));
				kitchenSale = true;
			}

			// A null warning or a disabled prompt skips the dialog. Answering Yes with Remember
			// disables the prompt for later orders.
			if (warning != null && addin.AskForSavingTouchScreenOperation)
			{
				using (Message dialog = new Message(Translator.GetString(StringDecoder.Decode(-56736963)), string.Empty,
					       warning, StringDecoder.Decode(-56711419)))
				{
					dialog.Buttons = MessageButtons.YesNo | MessageButtons.Remember;
					if (dialog.Run() != ResponseType.Yes)
						return;

					if (dialog.RememberChoice)
						addin.AskForSavingTouchScreenOperation = false;
				}
			}

			if (!PrepareOrderForSave(false, false))
				return;

			FinalizeOperationOptions options;
			// The same three conditions choose the partial-receipt path. That path adds a customer
			// order sale and a delta sale, and CreateSaleForCustomerOrder can stop it.
			if (addin.PrintPartialCustomerReceipts && TouchScreenConfiguration.AllowNonFinalReceipts &&
			    BusinessDomain.WorkflowManager.AllowNonFiscalPartialReceipts)
			{
				options = new FinalizeOperationOptions
				{
					Action = FinalizeAction.StateCommitted,
					Sale = currentOrder2.CreateSale (kitchenSale),
					CustomerOrderTitle = ReceiptTitleType.CustomerOrderNotFiscalizedWithVatCustomerOrder,
					CustomerOrderDeltaSale = currentOrder2.CreateDeltaSale(true),
				};

				if (!CreateSaleForCustomerOrder(options))
					return;
			}
			else
			{
				options = new FinalizeOperationOptions
				{
					Sale = currentOrder2.CreateSale (kitchenSale),
				};
			}

			// The id is read before finalizing so the pre-order can be loaded again afterwards and
			// flagged as produced. The flag is skipped if the pre-order is not found.
			long saleId = currentOrder2.Id;
			if (!FinalizeWithRollback(options, null, false))
				return;

			BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56737008), StringDecoder.Decode(-56736918), null);

			if (operationType == OperationType.PosPreOrder)
			{
				Reservation preOrder = Reservation.GetById(saleId);
				if (preOrder != null)
				{
					preOrder.Options |= OperationOption.WasProduced;
					preOrder.CommitChanges ();
				}
			}

			ResetOperation(true);
		}
		catch (Exception ex)
		{
			if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
				throw;
		}
	}

	private void OnDiscountClicked(CustomDrawButton button)
	{
		try
		{
			// The base sum adds each detail's original total, including or excluding VAT as
			// BaseDiscountOnPricePlusVAT says.
			double sum = currentOrder2.Details.Sum(on =>
			{
				return currentOrder2.BaseDiscountOnPricePlusVAT ? on.OriginalTotalPlusVAT : on.OriginalTotal;
			});

			if (Number.IsZero(sum))
			{
				MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56736957)), ErrorSeverity.Warning, null, MessageButtons.OK);
				return;
			}

			ShowOrderPropertyWarning(null);

			using (AddDiscount dialog = new AddDiscount(false, 0))

			{
				if (dialog.Run() != ResponseType.Ok)
					return;

				double discount = 0;

				// A percent discount becomes an amount of the base; for example, 10 percent of a
				// 250 sum gives 25. A value discount is used as it is, and with neither the
				// discount stays 0.
				if (dialog.PercentDiscount != null)
				{
					discount = dialog.PercentDiscount.Value * sum / 100;
				}
				else if (dialog.ValueDiscount != null)
				{
					discount = dialog.ValueDiscount.Value;
				}

				// The call may change discount through ref. If it leaves a non-zero value, the
				// user must answer Yes before the per-detail shares are applied.
				double[] discounts = currentOrder2.CalculateDistributedDiscount(ref discount);

				if (!Number.IsZero(discount) &&
				    Message.ShowDialog(Translator.GetString(StringDecoder.Decode(-56704311)), null, Translator.GetString(StringDecoder.Decode(-56736838)),
					    StringDecoder.Decode(-56737784), MessageButtons.YesNo) != ResponseType.Yes)
					return;

				currentOrder2.ApplyDistributedDiscount(discounts);
			}
		}
		catch (Exception ex)
		{
			if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
				throw;
		}
	}

	private static bool CreateSaleForCustomerOrder(FinalizeOperationOptions options)
	{
		// The customer order sale is a clone of options.Sale with its Id set again from the
		// source. A service charge is then added to it, and on failure CustomerOrderSale stays
		// unset.
		Sale sale = (Sale)options.Sale.Clone();
		sale.Id = options.Sale.Id;

		if (!PriceRule.TryAddServiceCharge(sale))
			return false;

		options.CustomerOrderSale = sale;
		return true;
	}

	private void CompleteOperation(long? targetId, bool alternate)
	{
		try
		{
			// Pre-orders become reservations, order requests are committed, returns go to
			// ProcessReturnPayment, and every other type goes to FinalizeOrder. The page resets
			// only when that step returns true.
			switch (operationType)
			{
				case OperationType.PosPreOrder:
					if (!SaveReservation())
						return;
					break;

				case OperationType.RestaurantOrderRequest:
					if (!ApplyOrder())
						return;
					break;

				case OperationType.Return:
				case OperationType.RestaurantOrderReturn:
					if (!ProcessReturnPayment(targetId))
						return;
					break;

				default:
					if (!FinalizeOrder(targetId, alternate))
						return;
					break;
			}

			ResetOperation(true);
		}
		catch (Exception ex)
		{
			if (!PresentationDomain.ShowDatabaseConnectionLostMessage(ex))
				throw;
		}
	}

	private bool SaveReservation()
	{
		// The reservation starts as a clone of the order, with the person count and arrival taken
		// from the reservation notice.
		ReservationCarrier carrier = new ReservationCarrier();
		carrier.Reservation = (Reservation)currentOrder2.Clone();
		carrier.Reservation.Persons = reservationNotice.GetQuantity();
		carrier.Reservation.Arrival = reservationNotice.GetSelectedDate();

		if (!PrepareOrderForSave(false, false))
			return false;

		using (ReservationEditDialog dialog = new ReservationEditDialog(carrier.Reservation, false))
		{
			ResponseType response = dialog.Run();
			// Apply switches the view and returns false, so CompleteOperation does not reset the
			// page.
			if (response == ResponseType.Apply)
			{
				SwitchView(dialog.GetResultAction());
				return false;
			}

			if (response != ResponseType.Ok)
				return false;

			// The reservation collected from the dialog replaces the clone, so the user's edits
			// are what get committed.
			carrier.Reservation = dialog.CollectReservation();
		}

		try
		{
			// CheckForSavedModification is given the commit callback. A true result is reported as
			// a warning and the order stays on the page.
			if (carrier.Reservation.CheckForSavedModification(carrier.CommitReservation, true))
			{
				MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56710564)), ErrorSeverity.Warning, null, MessageButtons.OK);
				return false;
			}
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56747394)), ErrorSeverity.Error, ex, MessageButtons.OK);
			return false;
		}

		// After a successful save, the saved reservation becomes the current order before price
		// rules run for it.
		SetCurrentOrder(carrier.Reservation);
		BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56737008), StringDecoder.Decode(-56753965), null);
		PriceRule.ApplyAfterOperationSaved(carrier.Reservation, null);
		return true;
	}

	private bool ApplyOrder()
	{
		// The request is a typed clone of the order, with its operation type forced to
		// RestaurantOrderRequest.
		RestaurantOrderRequest newOrder = currentOrder2.Clone<RestaurantOrderRequest, RestaurantOrderRequestDetail>();
		newOrder.OperationType = OperationType.RestaurantOrderRequest;

		try
		{
			// A commit failure is shown to the user and the event is not tracked, and
			// CompleteOperation keeps the order on screen.
			newOrder.Commit();
		}
		catch (Exception ex)
		{
			MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56747394)), ErrorSeverity.Error, ex, MessageButtons.OK);
			return false;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56737008), StringDecoder.Decode(-56737703), null);
		return true;
	}

	#endregion
}
