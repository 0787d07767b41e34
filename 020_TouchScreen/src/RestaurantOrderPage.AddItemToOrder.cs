/*
 * Builds up the restaurant order as the cashier types quantities, scans or picks items, and
 * presses shortcut keys. Keypad digits collect in codeBuffer and are parsed into an item-less
 * placeholder line. AddItemToOrder takes that typed quantity when an item arrives with quantity 1.
 * It then either merges into a matching line found by FindMergeableDetail or evaluates a new line,
 * and runs the combo-set, modifier-class and price prompts in that order. The remaining methods
 * show the line on the customer display, map shortcut keys to quick items and set button
 * sensitivity and visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using Warehouse.Widgets.CustomDraw;

internal sealed partial class RestaurantOrderPage : WbpBase, IAutoSaveablePage, IOperationSingletonPage
{
    /// <summary>
    /// Digits are appended to codeBuffer and '\0' acts as backspace. After every key the buffer is
    /// parsed into the quantity of the focused placeholder line, which has no item yet.
    /// </summary>
    private void HandleKeypadInput(char ch) {
        if (ch != '.') {
            // Backspace on an empty buffer does nothing, so the buffer length never goes below
            // zero.
            if (ch != '\0') { codeBuffer.Append(ch); }
            else { if (codeBuffer.Length>0) codeBuffer.Remove(codeBuffer.Length-1,1); }
        }
        else {
            // A leading '0' is inserted so that pressing '.' first gives "0." rather than a bare
            // separator.
            if (codeBuffer.Length == 0) { codeBuffer.Append('0'); }
            // The separator is appended only when the buffer does not already contain the decoded
            // text.
            if (!codeBuffer.ToString().Contains(StringDecoder.Decode(-56747156))) { codeBuffer.Append(ch); }
        }

        // An existing placeholder line (ItemId <= 0) under the focus is reused. Otherwise a new
        // line is appended and focused, so repeated keys keep editing the same line.
        int row = orderList.FocusedRow;
        RestaurantOrderDetail focused;
        if (row >= 0 && currentOrder2.Details.Count > row && currentOrder2.Details[row].ItemId <= 0) { focused = currentOrder2.Details[row]; }
        else {
            focused = currentOrder2.AddNewDetail();
            orderList.FocusRow(currentOrder2.Details.Count-1,true);
            row = currentOrder2.Details.Count-1;
        }

        // Parsing uses the invariant culture, so '.' is always the decimal separator. If parsing
        // fails, the line is removed, even a reused one. For example, backspacing "5" leaves "",
        // which fails to parse, so the placeholder disappears.
        if (!double.TryParse(codeBuffer.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double qty)) {
            currentOrder2.RemoveDetail(row, false);
            return;
        }
        focused.Quantity = qty;
    }

    /// <summary>
    /// Returns the new or merged line, or null when nothing was added. When a follow-up check
    /// fails, presets get null but interactive callers still get the line, which stays in the
    /// order.
    /// </summary>
    private RestaurantOrderDetail AddItemToOrder(Item item, double quantity, bool barcodeScan, bool fromPreset, Lot lot, bool ignorePriceRules)
    {
        RestaurantOrderDetail detail;
        // Any item addition counts as activity and postpones the automatic logout.
        AutoLogoutTimer.Restart();

        if (item == null) { return null; }

        // allow empty operation details to be replaced by subsequent scan
        if (quantity.Equals(1d)) {
            // A scan with the default quantity 1 onto an empty placeholder takes the keypad
            // quantity. For example, typing "3" then scanning adds 3, and the placeholder line and
            // buffer are cleared so the next keypad entry starts fresh.
            int focusedRow = orderList.FocusedRow;
            if (focusedRow >= 0 && currentOrder2.Details.Count > focusedRow && currentOrder2.Details[focusedRow].ItemId <= 0) {
                quantity = currentOrder2.Details[focusedRow].Quantity;
                currentOrder2.RemoveDetail(focusedRow,false);
                codeBuffer.Clear();
            }
        }

        detail = FindMergeableDetail(item, null, lot);
        // Price rules and the quantity increment come from the item variant for the current
        // operation type, unless ignorePriceRules keeps the item as given.
        Item referenceItem = ignorePriceRules ? item : item.GetForOperationType(operationType);

        ApplicationLicenseConsumer license = ApplicationLicenseConsumer.GetInstance();
        // Without a Licensed status, three limits are checked. A new line is refused once the
        // order has 4 lines, an item priced 10 or more is refused, and a merge is refused if the
        // merged quantity would reach 3. The last matching limit decides the error shown.
        bool limited = license == null || license.Status != LicenseConsumerStatus.Licensed;
        if (limited) {
            HardwareErrorException limitError = null;
            if (detail == null && currentOrder2.Details.Count >= 4) {
                limitError = new HardwareErrorException(new ErrorState(StringDecoder.Decode(-56747148), HardwareErrorSeverity.Error), null);
            }
            if (referenceItem.GetPriceGroupPrice(Operation.GetPriceGroup(selectedCustomer.GetPartner().PriceGroup, currentLocation.PriceGroup), true, selectedCustomer.GetPartner().Id, currentLocation.Id) >= 10d) {
                limitError = new HardwareErrorException(new ErrorState(StringDecoder.Decode(-56747182), HardwareErrorSeverity.Error), null);
            }
            if (detail != null && detail.Quantity + quantity >= 3d) {
                limitError = new HardwareErrorException(new ErrorState(StringDecoder.Decode(-56747096), HardwareErrorSeverity.Error), null);
            }
            if (limitError != null) {
                BusinessDomain.DeviceManager.HandleHardwareError(limitError, MessageButtons.All);
                return null;
            }
        }

        // For manual-production-only items, availability is measured at the root of the current
        // location. The addition is refused when nothing is left.
        if (TouchScreenConfig.Addin.DisableItemButtonsWithNoAvailabilityAndDisabledAutoProduction && item.IsManualProductionOnly && currentLocation != null) {
            long rootLocation = Warehouse.TouchScreen.Entity.GetRootLocation(currentLocation.Id);
            double availability = Item.GetAvailability(item.Id, rootLocation);
            if (currentOrder2 != null && currentOrder2.Details.Count > 0) {
                // Quantities already added in this order are subtracted, but only their change
                // since loading. For example, availability 5 with a line at 3 that was loaded as 1
                // leaves 5 - (3 - 1) = 3.
                if (currentOrder2.Details[0].Sign < 0 || currentOrder2.OperationType == OperationType.RestaurantOrder) {
                    ItemDetailFilter itemFilter = new ItemDetailFilter { item = item };
                    availability -= currentOrder2.Details.Where(itemFilter.MatchesItem).Sum(d => d.Quantity - d.OriginalQuantity);
                }
            }
            if (availability <= 0d) {
                MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56747129)), ErrorSeverity.Warning, null, MessageButtons.OK);
                return null;
            }
        }

        // The workflow manager can veto the addition before any line is created or changed.
        if (!BusinessDomain.WorkflowManager.OnSaleItemEvaluating<RestaurantOrder>(currentOrder2)) { return null; }

        // The count is turned into stock units. For example, 2.5 with a QuantityIncrement of 0.5
        // gives 1.25.
        quantity *= referenceItem.QuantityIncrement;

        bool detailIsNew = false;
        if (detail == null) {
            detail = currentOrder2.AddNewDetail();
            // The quantity may be re-evaluated, for example from a scale or barcode, only when the
            // requested amount is exactly 1.
            ItemEvaluateArgs args = new ItemEvaluateArgs
            {
                Item = referenceItem,
                PriceGroup = Operation.GetPriceGroup(selectedCustomer.GetPartner().PriceGroup, currentLocation.PriceGroup),
                LocationId = currentLocation.Id,
                Operation = currentOrder2,
                CanEvaluateQuantity = Number.IsEqualTo(quantity,1d)
            };
            // If evaluation is refused, the line just appended, which is the last one, is removed
            // and nothing is added.
            if (detail.ItemEvaluate(args)) {
                if (args.EvaluatedQuantity != null) {
                    quantity = args.EvaluatedQuantity.Value * referenceItem.QuantityIncrement;
                }
                // MaxQuantity is set to the evaluated quantity when the line is created.
                detail.MaxQuantity = quantity;
                detail.Quantity = quantity;
                if (item.IsComboItem) {
                    // The new line is already in Details, so the maximum includes it. For example,
                    // existing combo ids 1 and 2 make the new id 3.
                    detail.ComboId = currentOrder2.Details.Max(d => d.ComboId) + 1;
                }
                orderList.GrabFocus();
            } else {
                currentOrder2.RemoveDetail(currentOrder2.Details.Count-1,false);
                return null;
            }
            detail.ApplyPriceRules(PriceRule.GetAll(),currentOrder2,selectedCustomer.GetPartner().PriceGroup,currentLocation.PriceGroup);
            detailIsNew = true;
        }
        else {
            // A merge only adds the quantity. Price rules are applied again because quantity-based
            // rules may now give a different price.
            detail.Quantity += quantity;
            detail.ApplyPriceRules(PriceRule.GetAll(),currentOrder2,selectedCustomer.GetPartner().PriceGroup,currentLocation.PriceGroup);
        }

        CheckStockAvailability(detail);
        // Preset batches skip the per-item focus change so the view is not moved around for each
        // item.
        if (!fromPreset) {
            orderList.FocusRow(currentOrder2.Details.Count-1,true);
            operationsButton.Active = true;
        }

        // The checks run in order and stop at the first failure. Modifier classes are only
        // enforced for barcode scans, and the price prompt runs last.
        if (CheckComboSets(detail, fromPreset) && (!barcodeScan || CheckModifierClasses(detail, fromPreset)) && PromptVariablePrice(detail, item, fromPreset)) {
            return detail;
        }

        return fromPreset ? null : detail;
    }

    /// <summary>
    /// Pushes the whole order plus the changed line to the customer display, retrying as long as
    /// the hardware error handler asks for a retry.
    /// </summary>
    private void DisplaySaleDetail(RestaurantOrderDetail detail)
    {
        RestaurantOrder o = currentOrder2;
        if (o == null) { return; }

        // The default response has Retry false, so the loop ends after one attempt unless the
        // handler asks for a retry.
        HardwareErrorResponse hardwareErrorResponse = default(HardwareErrorResponse);
        do {
            hardwareErrorResponse.Retry = false;
            try {
                BusinessDomain.DeviceManager.DisplaySaleDetail(o, o.Details.Cast<OperationDetail>().ToList(), detail);
                break;
            }
            catch (HardwareErrorException ex) {
                hardwareErrorResponse = BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.All);
            }
        }
        while (hardwareErrorResponse.Retry);
    }

    /// <summary>
    /// Returns false when a combo set of this line has fewer matching lines than its MinSelected.
    /// Interactively, it also opens the Options view with the combo panel so the cashier can pick
    /// the missing parts. A null MinSelected never fails, because comparing with null is false.
    /// </summary>
    private bool CheckComboSets(RestaurantOrderDetail detail, bool withoutsScan)
    {
        DetailHolder holder = new DetailHolder { detail = detail };
        // Only unsaved lines (DetailId <= 0) whose ItemType has the 0x1000 bit set are checked.
        if (detail != null && detail.ItemId >= 0 && detail.DetailId <= 0 && ((int)detail.ItemType & 0x1000) != 0 && HasInactiveTags()) {
            foreach (ItemsTag tag in detail.GetAllComboSets()) {
                double? requiredMinimum = tag.MinSelected;
                ComboDetailMatcher matcher = new ComboDetailMatcher { parentHolder = holder, itemsTag = tag };
                if (currentOrder2.Details.Count(matcher.MatchesCombo) < requiredMinimum) {
                    if (withoutsScan) { return false; }
                    int index = currentOrder2.Details.IndexOf(detail);
                    if (index >= 0) { FocusItemAt(index); }
                    if (selectedDetail != detail) { LoadDetail(detail); }
                    if (editMode != OrderStage.Options) { SwitchView(OrderStage.Options); }
                    // If the toggle is already active, the panel is refreshed directly, because
                    // setting Active to true again would not raise a change.
                    if (cashToggle.Active) { ToggleComboPanel(null); } else { cashToggle.Active = true; }
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Works like CheckComboSets but for modifier classes. Chosen modifiers are read from the
    /// line's comma-separated Note and matched by name.
    /// </summary>
    private bool CheckModifierClasses(RestaurantOrderDetail detail, bool withoutsScan)
    {
        if (detail == null || detail.ItemId < 0 || detail.DetailId > 0 || !HasActiveTags()) {
            return true;
        }

        int index;
        ItemsTag[] tags = detail.GetAllModifierClasses();
        // Names are trimmed so "Salt, Pepper" matches "Pepper".
        string[] selected = detail.Note.Split(',').Select(s => s.Trim()).ToArray();
        foreach (ItemsTag tag in tags) {
            double? requiredMinimum = tag.MinSelected;
            if ((detail.GetModifiers(tag.Id).Count(m => selected.Contains(m.Name))) < requiredMinimum) {
                if (withoutsScan) { return false; }
                index = currentOrder2.Details.IndexOf(detail);
                if (index >= 0) { FocusItemAt(index); }
                if (selectedDetail != detail) { LoadDetail(detail); }
                if (editMode != OrderStage.Options) { SwitchView(OrderStage.Options); }
                cardToggle.Active = true;
                return false;
            }
        }
        return true;
    }

    private bool PromptVariablePrice(RestaurantOrderDetail detail, Item item, bool withoutsScan)
    {
        // The price is asked for a line that has no positive price yet (this core marks no item as
        // of variable price). A cancelled dialog returns false, and the line is kept.
        if (detail == null || detail.ItemId < 0 || detail.DetailId > 0 || detail.OriginalPriceOutPlusVAT > 0) { return true; }

        // Batch additions cannot show a dialog, so a line without a price is reported as
        // incomplete.
        if (withoutsScan) { return false; }

        double dblPrice;
        using (ChooseNumber dialog = new ChooseNumber(null, false, true, null, null)) {
            dialog.DialogControl.Title = Translator.GetString("Cena");
            if (dialog.Run() != Gtk.ResponseType.Ok) { return false; }
            dblPrice = dialog.GetNumber();
        }
        // The manual-price flag is set only when the entered price differs from the current one.
        if (!Number.IsEqualTo(detail.OriginalPriceOutPlusVAT,dblPrice)) { detail.ManualSalePrice = true; }
        detail.OriginalPriceOut = detail.SetWithVAT(dblPrice);
        return true;
    }

    /// <summary>
    /// Finds an existing line that the item can be merged into, or returns null. Combo items and a
    /// disabled merge option never merge. skipDetail, when given, is excluded, and its discounts
    /// must match.
    /// </summary>
    private RestaurantOrderDetail FindMergeableDetail(Item item, RestaurantOrderDetail skipDetail, Lot lot)
    {
        if (!TouchScreenConfig.Addin.CombineDetailsOnOrder || item.IsComboItem) { return null; }

        foreach (RestaurantOrderDetail detail in currentOrder2.Details) {
            // In restaurant orders, lines with DetailId >= 0 are skipped, so only lines with a
            // negative DetailId can absorb new quantity.
            if (operationType == OperationType.RestaurantOrder && detail.DetailId >= 0) { continue; }
            if (!string.IsNullOrEmpty(detail.Note)) { continue; }
            if (detail.ItemId != item.Id && detail.UnitItemId != item.Id) { continue; }
            if (detail.MUnitName != item.MUnit) { continue; }
            if (((int)detail.ItemType & 0x8000) != 0) { continue; }
            if (detail.ComboId > 0 && !Number.IsZero(detail.Quantity)) { continue; }
            // With no lot, these compare against null, so only lines without Lot and SerialNumber
            // properties merge.
            if (detail.GetStringPropertyValue("Lot") != lot?.Name) { continue; }
            if (detail.GetStringPropertyValue("SerialNumber") != lot?.SerialNumber) { continue; }
            if (lot != null) {
                DateTime? detailProduction, lotProduction, detailExpiration, lotExpiration;
                // The lot identity and its production and expiration dates must all match. They
                // are read from the line's fields when lot management is on, and from its string
                // and date properties otherwise.
                if (BusinessDomain.AppConfiguration.ItemsManagementUseLots) {
                    if (detail.Lot != lot.Name || detail.SerialNumber != lot.SerialNumber) { continue; }
                    detailProduction = detail.ProductionDate;
                    lotProduction = lot.ProductionDate;
                    if (detailProduction != lotProduction ) { continue; }
                    detailExpiration = detail.ExpirationDate;
                    lotExpiration = lot.ExpirationDate;
                    if (detailExpiration != lotExpiration) { continue; }
                }
                else {
                    if (detail.GetStringPropertyValue("Lot") != lot.Name || detail.GetStringPropertyValue("SerialNumber") != lot.SerialNumber) { continue; }
                    detailProduction = detail.GetDateTimePropertyValue("ProductionDate");
                    lotProduction = lot.ProductionDate;
                    if (detailProduction != lotProduction) { continue; }
                    detailExpiration = detail.GetDateTimePropertyValue("ExpirationDate");
                    lotExpiration = lot.ExpirationDate;
                    if (detailExpiration != lotExpiration) { continue; }
                }
            }
            // Without skipDetail, only undiscounted lines merge, so a new unit never inherits
            // someone else's discount.
            if (skipDetail == null) {
                if (!Number.IsZero(detail.Discount)) { continue; }
                if (!Number.IsZero(detail.DiscountValue)) { continue; }
            }
            else if (ReferenceEquals(detail, skipDetail) || !Number.IsEqualTo(detail.Discount, skipDetail.Discount) || !Number.IsEqualTo(detail.DiscountValue, skipDetail.DiscountValue)) { continue; }
            return detail;
        }
        return null;
    }

    private bool TryQuickItemShortcut(Gdk.EventKey data)
    {
        // Shortcuts work only while ordering, choosing options or editing.
        if (editMode != OrderStage.Ordering && editMode != OrderStage.Options && editMode != OrderStage.Editing) {
            return false;
        }
        string shortcutKey = KeyShortcuts.KeyToString(data);
        string itemCode;
        if (!BusinessDomain.QuickItems.TryGetValue(shortcutKey, out itemCode)) { return false; }
        Item item = Item.GetByAny(itemCode, out _, out _, out _, out _, OperationType.Any);
        if (item == null) { return false; }
        // The item is added as a scan of quantity 1, so a typed keypad quantity applies and
        // modifier classes are enforced. The key counts as handled even if the addition is
        // refused.
        AddItemToOrder(item, 1d, true, false, null, false);
        return true;
    }

    private void UpdateButtonStates(bool stateChanged)
    {
        cashToggle.Sensitive = stateChanged;
        cardToggle.Sensitive = stateChanged;
        addButton.Sensitive = stateChanged;
        checkToggle.Sensitive = stateChanged;
        decreaseButton.Sensitive = stateChanged;
        firstHeaderCell.Sensitive = stateChanged;
        clearButton.Sensitive = stateChanged;
        // The scale button needs a connected scale and a focused line whose item can be weighed,
        // besides stateChanged.
        bool scaleConnected = false;
        if (BusinessDomain.DeviceManager.ElectronicScaleConnected) {
            RestaurantOrderDetail focused = selectedDetail;
            scaleConnected = focused != null && focused.CheckMeasuringWeightIsAvailable();
        }
        scaleButton.Sensitive = stateChanged && scaleConnected;
        incrementLabel.Sensitive = stateChanged;
        percentDiscountButton.Sensitive = stateChanged;
        discountHeaderCell.Sensitive = stateChanged;
        percentDiscountEditButton.Sensitive = stateChanged;
        totalDecreaseButton.Sensitive = stateChanged;
        discountValueLabel.Sensitive = stateChanged;
        totalIncreaseButton.Sensitive = stateChanged;

        // Discount controls are shown when corrections are allowed in general, or for lines of a
        // new order (DetailId < 0) when new-order corrections are allowed. Each kind of discount
        // also needs its own setting.
        bool editableHeading = TouchScreenConfiguration.AllowCorrections || (TouchScreenConfiguration.AllowNewOrderCorrections && selectedDetail != null && selectedDetail.DetailId < 0);
        if (BusinessDomain.AppConfiguration.EnablePercentDiscounts && editableHeading) {
            percentDiscountButton.Visible = true;
            percentDiscountEditButton.Visible = true;
            discountHeaderCell.Visible = true;
        } else {
            percentDiscountButton.Visible = false;
            percentDiscountEditButton.Visible = false;
            discountHeaderCell.Visible = false;
        }
        if (BusinessDomain.AppConfiguration.EnableValueDiscounts && editableHeading) {
            totalDecreaseButton.Visible = true;
            totalIncreaseButton.Visible = true;
            discountValueLabel.Visible = true;
        } else {
            totalDecreaseButton.Visible = false;
            totalIncreaseButton.Visible = false;
            discountValueLabel.Visible = false;
        }
    }
}
