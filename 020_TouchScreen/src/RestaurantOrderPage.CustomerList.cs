/*
 * Drives the customer panel of a restaurant order page, where one list widget shows one of three
 * sources: the configured customer entities, the customers with open orders at the current
 * location, or a searchable list of all partners. Each Show method hides and shows columns and
 * buttons for its mode. It resets the widget's model, then restores a selection through
 * RestoreSelection and SelectRow, which enforce a user's locked partner. TrySelectCustomer
 * validates a choice against the locked partner and the second-order rules before it changes
 * selectedCustomer and loads the order. GetDefaultCustomer picks a customer automatically by user
 * and configuration settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;

using Pango;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.TouchScreen;
using Warehouse.Widgets.CustomDraw;
using Entity = Warehouse.TouchScreen.Entity;

sealed partial class RestaurantOrderPage : Warehouse.Presentation.WbpBase, Warehouse.Presentation.IAutoSaveablePage, Warehouse.Presentation.IOperationSingletonPage
{
    /// <summary>
    /// Moves the focused customer one place up by swapping SortOrder with the row above and saving
    /// both entities. The model is sorted first so that the row above is the neighbour in saved
    /// order. For example, cur at row 3 with SortOrder 3 and the row above with SortOrder 2 end up
    /// as 2 and 3.
    /// </summary>
    void MoveCustomerUp(object O, EventArgs EA) {
      int row = customersList.FocusedRow;
      if(row < 0) return;
      OrderRow cur = customerModel[row];
      sortColumn.SortDirection = SortDirection.Ascending;
      customerModel.Sort(nameof(OrderRow.SortOrder), sortColumn.SortDirection);
      row = customerModel.IndexOf(r => r == cur);
      // Clamped at 0, so the top row keeps SortOrder 0. Its neighbour update is skipped because
      // row is 0.
      cur.SortOrder = Math.Max(0, cur.SortOrder - 1);
      cur.GetEntity().CommitChanges();
      if(row > 0) {
        OrderRow next = customerModel[row - 1];
        next.SortOrder = Math.Min(customerModel.Count - 1, next.SortOrder + 1);
        next.GetEntity().CommitChanges();
      }
      customerModel.Sort(nameof(OrderRow.SortOrder), sortColumn.SortDirection);
      // Found again by partner id after the re-sort so that focus and selection follow the moved
      // customer.
      row = customerModel.IndexOf(r => r.GetPartner().Id == cur.GetPartner().Id);
      if(row >= 0) {
        customersList.FocusRow(row, true);
        customersList.Selection.Clear();
        customersList.Selection.Select(row);
      }
    }
    /// <summary>
    /// Mirror of MoveCustomerUp: it raises cur's SortOrder and lowers the row below it, clamping to
    /// the range 0 to Count-1.
    /// </summary>
    void MoveCustomerDown(object O, EventArgs EA) {
      int row = customersList.FocusedRow;
      if(row < 0) return;
      OrderRow cur = customerModel[row];
      sortColumn.SortDirection = SortDirection.Ascending;
      customerModel.Sort(nameof(OrderRow.SortOrder), sortColumn.SortDirection);
      row = customerModel.IndexOf(r => r == cur);
      cur.SortOrder = Math.Min(customerModel.Count - 1, cur.SortOrder + 1);
      cur.GetEntity().CommitChanges();
      if(row < customerModel.Count - 1) {
        OrderRow next = customerModel[row + 1];
        next.SortOrder = Math.Max(0, next.SortOrder - 1);
        next.GetEntity().CommitChanges();
      }
      customerModel.Sort(nameof(OrderRow.SortOrder), sortColumn.SortDirection);
      row = customerModel.IndexOf(r => r.GetPartner().Id == cur.GetPartner().Id);
      if(row >= 0) {
        customersList.FocusRow(row, true);
        customersList.Selection.Clear();
        customersList.Selection.Select(row);
      }
    }
    /// <summary>
    /// isFilterSyncing stops this handler and SyncListFromFilter from triggering each other
    /// endlessly when one copies its value into the other.
    /// </summary>
    void SyncFilterFromList(object O, EventArgs EA) {
      if(isFilterSyncing) return;
      isFilterSyncing = true;
      txtCustomersFilter.Text = customersList.AutoFilterValue;
      isFilterSyncing = false;
    }
    void SyncListFromFilter(object O, EventArgs EA) {
      if(isFilterSyncing) return;
      isFilterSyncing = true;
      customersList.AutoFilterValue = txtCustomersFilter.Text;
      isFilterSyncing = false;
    }
    /// <summary>
    /// The measurement is cached after the first call, with 0 when the cell is not a PartnerCell,
    /// and the result is never below 45. A measured 30 gives 45.
    /// </summary>
    int GetNameColumnWidth(Widget W) {
      if(!cachedNameWidth.HasValue) {
        if(nameColumn.ListCell is PartnerCell) {
          using(Pango.Layout L = new Pango.Layout(customersList.PangoContext)) {
            cachedNameWidth = ((PartnerCell)nameColumn.ListCell).MeasureCellHeight(L);
          }
        } else {
          cachedNameWidth = 0;
        }
      }
      return Math.Max(45, cachedNameWidth.Value);
    }
    void OnCellStyleQuery(object O, CellStyleQueryEventArgs E) {
      E.Style = cellStyle;
    }
    /// <summary>
    /// The partner list loads lazily on first access. The listed property names are the fields the
    /// auto-filter matches against.
    /// </summary>
    void LoadPartners() {
      partnerModel = new LazyListModel<Partner>(() => Partner.GetAll());
      partnerModel.FilterProperties.Add(new[] { StringDecoder.Decode(-56721145), StringDecoder.Decode(-56742806), StringDecoder.Decode(-56742791), StringDecoder.Decode(-56742842), StringDecoder.Decode(-56742832), StringDecoder.Decode(-56742752), StringDecoder.Decode(-56742734) });
    }
    /// <summary>
    /// Takes only enabled customer entities. Their partners are loaded into the cache in one batch
    /// first, so that the OrderRow constructors can resolve them. Rows whose partner still cannot
    /// be found are dropped.
    /// </summary>
    void LoadCustomers() {
      Entity[] entities = Entity.Get(true).Where(e => e.Type == Entity.Types.Customer && !e.IsDisabled).ToArray();
      Partner.Cache.EnsureByIds(entities.Select(e => e.EntityId).ToArray());
      OrderRow[] col = entities.Select(e => new OrderRow(e)).Where(r => r.GetPartner() != null).ToArray();
      customerModel = new BindingListModel<OrderRow>(col, true);
      sortColumn.SortDirection = SortDirection.Ascending;
      customerModel.Sort(nameof(OrderRow.SortOrder), sortColumn.SortDirection);
    }
    void LoadOrderCustomers() {
      int row;
      RestaurantOrder sco;
      IListModel<RestaurantOrder> opens;
      List<OrderRow> col;
      Entity e;
      Entity[] entities;
      // Null means orders from every user. When operators may not manage orders, only the
      // logged-in user's orders are loaded.
      long? userId =
        !TouchScreenConfiguration.AllowOperatorsManage
        ? BusinessDomain.LoggedInUser.Id
        : (long?)null;
      // Without a current location the list is empty instead of querying orders.
      opens =
        currentLocation == null
        ? new BindingListModel<RestaurantOrder>(new RestaurantOrder[0])
        : RestaurantOrder.Get(currentLocation.Id, userId: userId);
      Warehouse.Business.Entities.Partner.Cache.EnsureByIds(opens.Select(ro => ro.PartnerId).ToArray());
      col = opens.Select(ro => new OrderRow(Warehouse.Business.Entities.Partner.Cache.GetById(ro.PartnerId), ro)).ToList();
      // With no open orders, the selected customer is kept in the list. The exception is a
      // restaurant order dialog whose order lines all come from the menu: those lines are
      // discarded and the selection is dropped.
      if(col.Count == 0) {
        if(selectedCustomer != null) {
          sco = selectedCustomer.GetOrder();
          if(editMode == OrderStage.RestaurantOrderDialog && operationType == OperationType.RestaurantOrder && sco != null && sco.Details.Count > 0) {
            if(sco.Details.All(rord => rord.RestaurantOrderSource == RestaurantOrderSource.MENU)) {
              sco.Details.Clear();
              selectedCustomer.SetOrder(null);
              selectedCustomer = null;
              if(!isLoaded) UpdateSelectionLabels();
            } else {
              col.Add(selectedCustomer);
            }
          } else {
            col.Add(selectedCustomer);
          }
        }
      } else {
        // Enabled waiter entities supply the SortOrder for rows whose partner id matches their
        // EntityId.
        entities =
          (from en in Entity.Get(true)
          where en.Type == Entity.Types.Waiters && !en.IsDisabled
          select en).
          ToArray();
        for(row = 0; row < col.Count; row++) {
          // A row is replaced by the existing selectedCustomer instance when partner, order id and
          // order user match, or when the selection has no order yet. This keeps in-memory changes
          // on that row.
          if(selectedCustomer != null && selectedCustomer.GetPartner().Id == col[row].GetPartner().Id &&
             (selectedCustomer.GetOrder() == null ||
              (selectedCustomer.GetOrder().Id == col[row].GetOrder().Id &&
               selectedCustomer.GetOrder().UserId == col[row].GetOrder().UserId))) {
            col[row] = selectedCustomer;
          }
          if(
              (
                e = entities.
                  FirstOrDefault(x => x.EntityId == col[row].GetPartner().Id)
              ) != null &&
              e.Order.HasValue
            ) col[row].SortOrder = e.Order.Value;
        }
      }
      // Sorted ascending by SortOrder. Rows without a matching waiter entity keep whatever
      // SortOrder the OrderRow gave them.
      orderCustomers = new BindingListModel<OrderRow>((from foo in col select foo).ToArray(), true);
      orderColumn.SortDirection = SortDirection.Ascending;
      orderCustomers.Sort(nameof(OrderRow.SortOrder), orderColumn.SortDirection);
    }
    /// <summary>
    /// Switches the list to partner search with auto-filter on. All action buttons are disabled
    /// except New, which depends on a permission.
    /// </summary>
    void ShowPartnerSearch() {
      long perid;
      hboCustomersView.Visible = true;
      txtCustomersFilter.Text = string.Empty;
      sortColumn.Visible = false;
      nameColumn.ListCell.PropertyName = StringDecoder.Decode(-56721145);
      statusColumn.Visible = false;
      operatorColumn.Visible = false;
      orderColumn.Visible = false;
      totalColumn.Visible = false;
      perid = -1;
      if(currentOrder2 != null && currentOrder2.PartnerId > 0) perid = currentOrder2.PartnerId;
      customersList.Selection.Clear();
      customersList.EnableAutoFilter = true;
      customersList.SetAutoFilter(string.Empty, false);
      // Setting the model to null before the new one forces the widget to rebind even when the
      // same model object is assigned again.
      customersList.Model = null;
      customersList.Model = partnerModel;
      // Preselects the current order's partner. When the order has none, or the partner is
      // filtered out, FindIndex returns -1 and row 0 is selected.
      int row = customersList.Model.Cast<Partner>().ToList().FindIndex(p => p.Id == perid);
      SelectRow(row >= 0 ? row : 0);
      OnKeypadToggled(null, null);
      newButton.Sensitive =
        BusinessDomain.RestrictionTree.HasAccess(StringDecoder.Decode(-56742722));
      editButton.Sensitive = false;
      mergeButton.Sensitive = false;
      removeButton.Sensitive = false;
      reassignButton.Sensitive = false;
      locationButton.Sensitive = false;
      // A zero timeout defers the focus grab until the main loop has processed pending events.
      // Returning false runs it only once.
      GLib.Timeout.Add
      (
        0,
        delegate {
          txtCustomersFilter.GrabFocus();
          return false;
        }
      );
    }
    /// <summary>
    /// Shows the customer-entity list. The previous selection is carried over, and if it came from
    /// partner search the Partner is wrapped in a new OrderRow.
    /// </summary>
    void ShowCustomerList() {
      hboCustomersView.Visible = false;
      sortColumn.Visible = true;
      nameColumn.ListCell.PropertyName = StringDecoder.Decode(-56712868);
      statusColumn.Visible = false;
      operatorColumn.Visible = false;
      orderColumn.Visible = false;
      totalColumn.Visible = false;
      OrderRow last = null;
      {
        int row;
        IListModel col;
        object o;
        if(customersList.Selection.Count > 0) {
          row = customersList.Selection[0];
          col = (IListModel) customersList.Model;
          if(col != null && col.Count > row) {
            if((last = (o = col[row]) as OrderRow) == null) {
              if(o is Partner par) last = new OrderRow(par);
            }
          }
        }
      }
      customersList.EnableAutoFilter = false;
      customersList.Model = null;
      customersList.Model = customerModel;
      RestoreSelection(last);
      algCustomersSearchKeypad.Visible = false;
      numberPad.VisibilityChanged(false);
      int cnt = customersList.Model.Count;
      // Confirm and cancel are available only when there is at least one customer.
      confirmButton.Sensitive = cnt != 0;
      cancelButton.Sensitive = cnt != 0;
    }
    /// <summary>
    /// Shows customers with open orders. The previous selection is read by a direct cast, which
    /// assumes that the current model holds OrderRow items.
    /// </summary>
    void ShowOrderCustomerList() {
      hboCustomersView.Visible = false;
      sortColumn.Visible = false;
      nameColumn.ListCell.PropertyName = StringDecoder.Decode(-56712868);
      statusColumn.Visible = true;
      operatorColumn.Visible = TouchScreenConfiguration.AllowOperatorsManage;
      orderColumn.Visible = true;
      totalColumn.Visible = true;
      OrderRow last = null;
      {
        int row;
        IListModel col;
        if(customersList.Selection.Count > 0) {
          row = customersList.Selection[0];
          col = (IListModel) customersList.Model;
          if(col != null && col.Count > row) {
            last = (OrderRow)col[row];
          }
        }
      }
      customersList.EnableAutoFilter = false;
      customersList.Model = null;
      customersList.Model = GetCustomersModel();
      RestoreSelection(last);
      algCustomersSearchKeypad.Visible = false;
      numberPad.VisibilityChanged(false);
      int cnt = customersList.Model.Count;
      newButton.Sensitive = true;
      editButton.Sensitive = cnt != 0;
      // Merging needs at least two rows.
      mergeButton.Sensitive = cnt > 1;
      removeButton.Sensitive = cnt != 0;
      reassignButton.Sensitive = cnt != 0;
      locationButton.Sensitive =
        cnt != 0 &&
        (operationType == OperationType.RestaurantOrder ||
         operationType == OperationType.Sale);
    }
    /// <summary>
    /// An empty list schedules PickCustomer on the main loop instead of calling it directly.
    /// </summary>
    void RetryEmptyListLoad() {
      if(customersList.Model.Count > 0) return;
      ComponentHelper.SafeTimeout(PickCustomer, 0u);
    }
    /// <summary>
    /// First repairs the selection against the new row count. A focus past the end selects the last
    /// row or clears the selection, and a missing focus selects row 0. Any such repair ends the
    /// method. Otherwise, if the selected row differs from cur, cur is searched for by EntityId and
    /// selected.
    /// </summary>
    void RestoreSelection(OrderRow cur) {
      int cnt = customersList.Model.Count;
      bool needLocation = false;
      CellPosition cell = customersList.FocusedCell;
      if(cell.Row >= cnt) {
        if(cnt > 0) {
          SelectRow(cnt - 1);
          needLocation = true;
        } else if(customersList.Selection.Count > 0) {
          customersList.Selection.Clear();
          needLocation = true;
        }
      } else {
        cell = customersList.FocusedCell;
        if(cell.Row < 0 && cnt > 0) {
          SelectRow(0);
          needLocation = true;
        }
      }
      if(cnt > 0 && customersList.Selection.Count == 0) {
        cell = customersList.FocusedCell;
        SelectRow(cell.Row);
        needLocation = true;
      }
      if(needLocation || cnt == 0 || customersList.Selection.Count == 0) return;
      object o;
      OrderRow last;
      int index;
      int row = customersList.Selection[0];
      o = customersList.Model[row];
      // A Partner item is wrapped so that both model kinds compare the same way.
      last = o as OrderRow ?? new OrderRow(o as Partner);
      if(cur == null) return;
      // Same partner with no orders on either side, or with orders that Compare treats as equal,
      // counts as already selected.
      if(cur.GetPartner().Id == last.GetPartner().Id) {
        if(
          (cur.GetOrder() == null && last.GetOrder() == null) ||
          (
            cur.GetOrder() != null && last.GetOrder() != null &&
            cur.GetOrder().Compare(last.GetOrder())
          )
        ) return;
      }
      long prid = cur.GetEntity().EntityId;
      index = customersList.Model.Cast<OrderRow>().ToList().FindIndex(r => r.GetEntity().EntityId == prid);
      int newIndex;
      // When cur is no longer in the list, the focused row is reselected.
      if(index < 0) {
        cell = customersList.FocusedCell;
        newIndex = cell.Row;
      } else {
        newIndex = index;
      }
      SelectRow(newIndex);
    }
    /// <summary>
    /// selectFirstButton is enabled only while the list has rows.
    /// </summary>
    void SelectFirstCustomer() {
      if(customersList.Model.Count > 0) {
        SelectRow(0);
        selectFirstButton.Sensitive = true;
        return;
      }
      selectFirstButton.Sensitive = false;
    }
    /// <summary>
    /// When the user is locked to a partner, the requested row is ignored. Only the row with that
    /// partner is selected, and only if a customer is already selected; otherwise nothing stays
    /// selected. Items may be Partners or OrderRows.
    /// </summary>
    void SelectRow(int row) {
      customersList.Selection.Clear();
      if(BusinessDomain.LoggedInUser.LockedPartnerId > 0) {
        IListModel m = (IListModel)customersList.Model;
        for(int i = 0; i < m.Count; i++) {
          Partner p = m[i] as Partner ?? (m[i] as OrderRow)?.GetPartner();
          if(p != null && p.Id == BusinessDomain.LoggedInUser.LockedPartnerId &&
             selectedCustomer != null) {
            customersList.FocusRow(i, true);
            customersList.Selection.Select(i);
            break;
          }
        }
        return;
      }
      customersList.FocusRow(row, true);
      customersList.Selection.Select(row);
    }
    /// <summary>
    /// isStateUpdating blocks reentrant calls. The finally block clears it even if applying the
    /// state throws.
    /// </summary>
    void ApplyState(PageMode value) {
      if(isStateUpdating) return;
      try {
        isStateUpdating = true;
        // Any pending choice, current order and entry callback are cleared on every state change.
        pendingCustomer = null;
        currentOrder = null;
        onEntryChosen = null;
        // DEFAULT resolves to CUSTOMERS for return operations and to PERIODS otherwise.
        if(value == PageMode.DEFAULT)
          value =
            operationType == OperationType.RestaurantOrderReturn ?
            PageMode.CUSTOMERS : PageMode.PERIODS;
        if(value != PageMode.MENU) {
          bypassToggle.Active = false;
        }
        switch(value) {
          case PageMode.PERIODS:
          case PageMode.CUSTOMERS:
            promptMessage.Text = Translator.GetString(StringDecoder.Decode(-56742758));
            promptMessage.Visible = true;
            lockedMessage.Visible = false;
            movePanel.Visible = false;
            break;
          case PageMode.OPERATORS:
            promptMessage.Visible = false;
            lockedMessage.Text = Translator.GetString(StringDecoder.Decode(-56742758));
            lockedMessage.Visible = true;
            movePanel.Visible = false;
            break;
          case PageMode.MENU:
            promptMessage.Visible = false;
            lockedMessage.Visible = false;
            movePanel.Visible = true;
            break;
          default:
            promptMessage.Visible = false;
            lockedMessage.Visible = false;
            movePanel.Visible = false;
            break;
        }
        currentState = value;
      } finally {
        isStateUpdating = false;
      }
    }
    /// <summary>
    /// Chooses a customer by priority: the user's locked partner, then the user's default partner,
    /// then a single obvious customer, then the first unused customer, and otherwise null. A locked
    /// partner that cannot be found returns null with no fallback. A missing default partner falls
    /// through to the later rules.
    /// </summary>
    OrderRow GetDefaultCustomer() {
      Partner cu;
      if(BusinessDomain.LoggedInUser.LockedPartnerId > 0) {
        if((cu = EntityLookup.FindPartner(BusinessDomain.LoggedInUser.LockedPartnerId)) == null) return null;
        // An existing row is preferred so that the customer's open order comes with it.
        return
          GetCustomersModel().
            FirstOrDefault(r => r.GetPartner().Id == cu.Id) ??
          new OrderRow(cu);
      }
      if(BusinessDomain.LoggedInUser.DefaultPartnerId > 0) {
        if((cu = EntityLookup.FindPartner(BusinessDomain.LoggedInUser.DefaultPartnerId)) != null) {
          return
            GetCustomersModel().
              FirstOrDefault(r => r.GetPartner().Id == cu.Id) ??
            new OrderRow(cu);
        }
      }
      Entity e;
      if(TouchScreenConfig.Addin.AutoChooseSingleDefaultCustomer) {
        // With no open-order rows, the first enabled customer entity is used. With exactly one
        // row, that row is used. Two or more fall through.
        switch(GetCustomersModel().Count) {
          case 0:
            e =
              Entity.Get(true).
                FirstOrDefault(x =>
                  x.Type == Entity.Types.Customer && !x.IsDisabled);
            if(e != null) {
              if((cu = EntityLookup.FindPartner(e.EntityId)) != null) return new OrderRow(cu, e);
            }
            break;
          case 1:
            return GetCustomersModel()[0];
        }
      }
      if(TouchScreenConfig.Addin.AutoChooseFirstUnusedCustomer) {
        // Customer entities are ordered by their Order value, and the first one IsEntityUnassigned
        // accepts is chosen.
        if(
            (
              e =
                Entity.Get(true).
                  Where(x =>
                    x.Type == Entity.Types.Customer && !x.IsDisabled).
                  OrderBy(x => x.Order).
                  FirstOrDefault(IsEntityUnassigned)
            ) != null
        ) {
          if((cu = EntityLookup.FindPartner(e.EntityId)) != null) return new OrderRow(cu, e);
        }
      }
      return null;
    }
    /// <summary>
    /// Returns false whenever the selection is refused or deferred. With win false, refusals happen
    /// silently. With win true, the user is warned and may log in as another user to continue.
    /// </summary>
    bool TrySelectCustomer(OrderRow par, bool win, bool setloc, bool setac) {
      Partner pp = par.GetPartner();
      User zz = BusinessDomain.LoggedInUser;
      // A user locked to a different partner may proceed only by logging in as a user who is
      // unlocked or locked to this partner.
      if(zz.LockedPartnerId > 0 && pp.Id != zz.LockedPartnerId) {
        if(win) {
          MessageError.ShowDialog(
            Translator.GetString(StringDecoder.Decode(-56742658)),
            ErrorSeverity.Warning);
          using(UserLoginBase ulb = UserLoginBase.Create(UserLoginBase.LoginAction.CHANGE_USER)) {
            if((int)ulb.Run() != (int)Gtk.ResponseType.Ok) {
              return false;
            } else if(
                ulb.SelectedUser.LockedPartnerId > 0 &&
                ulb.SelectedUser.LockedPartnerId != pp.Id
              ) {
              MessageError.ShowDialog(
                Translator.GetString(StringDecoder.Decode(-56742658)),
                ErrorSeverity.Warning);
              return false;
            }
          }
        } else {
          return false;
        }
      }
      if(operationType == OperationType.RestaurantOrder && !TouchScreenConfiguration.AllowAddingSecondOrder) {
        // When second orders are not allowed, any open order at the location from another partner
        // or another user blocks selection. The only way past is a login by a user with the
        // required permission.
        if(
          RestaurantOrder.
            Get(currentLocation.Id).
            Any(ro =>
              ro.PartnerId != pp.Id || ro.UserId != zz.Id
            )
        ) {
          if(win) {
            MessageError.ShowDialog(
              Translator.GetString(StringDecoder.Decode(-56742556)),
              ErrorSeverity.Warning);
            using(UserLoginBase ulb = UserLoginBase.Create(UserLoginBase.LoginAction.CHANGE_USER)) {
              if((int)ulb.Run() != (int)Gtk.ResponseType.Ok) {
                return false;
              } else if(
                !ulb.SelectedUser.HasAccess(StringDecoder.Decode(-56753755))
              ) {
                MessageError.ShowDialog(
                  Translator.GetString(StringDecoder.Decode(-56742556)),
                  ErrorSeverity.Warning);
                return false;
              }
            }
          } else {
            return false;
          }
        }
      }
      // Switching away from another selected customer first asks to confirm pending changes,
      // except for returns. Cancelling aborts the selection.
      if(selectedCustomer != null && selectedCustomer != par && operationType != OperationType.RestaurantOrderReturn) {
        if(!ConfirmPendingChanges(false)) return false;
      }
      LoyaltyProvider.GetActive().ApplyPartner(currentOrder2, pp);
      selectedCustomer = par;
      if(!isLoaded) UpdateSelectionLabels();
      if(setloc) {
        // If a location must be chosen after the customer, the first call only records
        // pendingCustomer, switches to location choice and returns false. A later call with the
        // same customer skips this branch and loads the order.
        if(
          TouchScreenConfig.Addin.ChooseLocationAfterCustomer &&
          selectedCustomer != null &&
          selectedCustomer.GetOrder() == null &&
          pendingCustomer != par
        ) {
          pendingCustomer = par;
          // The handler is detached so that ticking the checkbox here does not run
          // OnOptionsToggled.
          chooseLocationCheck.Toggled -= OnOptionsToggled;
          chooseLocationCheck.Active = true;
          chooseLocationCheck.Toggled += OnOptionsToggled;
          SwitchView(OrderStage.ROS_ChooseLocation);
          RefreshPage();
          return false;
        } else if(operationType == OperationType.RestaurantOrderReturn) {
          // Returns drop the partner from the current order by setting PartnerId to -1.
          if(currentOrder2 != null) currentOrder2.PartnerId = -1;
          ShowOrder(currentOrder2);
        } else if(selectedCustomer != null) {
          // Transform operations start from no order. Otherwise the customer's open order is
          // shown, and the resulting current order is stored back on the row.
          ShowOrder(operationType == OperationType.RestaurantOrderTransform ? null : selectedCustomer.GetOrder());
          selectedCustomer.SetOrder(currentOrder2);
        } else {
          ShowOrder(null);
        }
      }
      if(setac) SwitchView(OrderStage.ROS_LastCustomer);
      // Asks for the number of guests only for restaurant orders outside operator mode, and only
      // while the order has no property with that key recorded.
      if(
        currentOrder2 != null &&
        operationType == OperationType.RestaurantOrder &&
        currentState != PageMode.OPERATORS &&
        TouchScreenConfig.Addin.AskForNumberOfPeople &&
        currentOrder2.Properties.All(p => p.Key != "TouchScreenPeopleNumber")
      ) AskNumberOfPeople(currentOrder2, null);
      return true;
    }
}
