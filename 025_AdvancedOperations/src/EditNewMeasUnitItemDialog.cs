/*
 * Edits or creates an extra measurement unit of a base item, such as a box holding 12 of the base
 * unit. The unit is stored as its own Item carrying a conversion factor, barcodes, prices and a
 * VAT group. The parent EditNewGoods dialog supplies the base item and the barcode code entry.
 * allItems holds the other units, and ValidateForm checks against it for duplicate names. Populate
 * fills the widgets, and a focus-out handler on the ratio can rebuild prices from the base item's
 * prices. Save runs ValidateForm, which calls CollectItem to write the widgets back into the item
 * before validating it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Glade;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

sealed partial class EditNewMeasUnitItemDialog : DialogBase
{
    [Widget] Dialog dlgEditNewMeasUnitItem;

    [Widget] Notebook nbkMain;
    [Widget] Button btnSave, btnCancel;
    [Widget] Label lblBasicInfoTab, lblMesUnit;
    [Widget] ComboBoxEntry cbeMesUnit;
    [Widget] Label lblMesRatio, lblMesRatioSuffix;
    [Widget] Entry txtMesRatio;
    [Widget] CheckButton chkUseByDefaultForSales, chkUseByDefaultForPurchases;
    [Widget] Label lblVATGroup;
    [Widget] ComboBox cboVATGroup;
    [Widget] Label lblBarcodesTab;
    [Widget] Alignment algAdditionalBarcodes;
    [Widget] Label lblPricesTab;
    [Widget] Alignment algPrices;

	Item item;

    readonly List<Item> allItems;           // All items having the same item code (the base item plus the measurement unit items)
	readonly EditNewGoods parentDialog;
	readonly Item baseItem;            		// main item, the base Item

    /// <summary>
    /// Set by btnSave_AccelCanActivate when Enter fires the save accelerator while the barcode
    /// entry, the save button or the ratio entry has focus. The next Clicked consumes the flag and
    /// skips saving once.
    /// </summary>
    bool lockResponse = false;
    /// <summary>
    /// Baseline ratio for the focus-out check. It starts as the item's stored ratio and is moved to
    /// each accepted new ratio.
    /// </summary>
    double initialUnityConversion;
    /// <summary>
    /// Null until the user answers the recalculate question. The answer is then reused for every
    /// later ratio change in this dialog.
    /// </summary>
    bool? rebuildPricesRatio = null;

    // Widgets containers
    ItemBarcodesPanel pnlItemBarcodes;
    ItemPricesPanel pnlItemPrices;

    LocalizationSet fields;

    // Constructors		
    public EditNewMeasUnitItemDialog(Item measUnitItem, List<Item> allItems, EditNewGoods parentDialog)
    {
        this.item = measUnitItem;
        this.allItems = allItems;
        this.parentDialog = parentDialog;
        // The base item supplies the main unit name, the prices to scale and the default VAT
        // group.
        baseItem = parentDialog.GetGoods();

        Initialize();
    }
    
    // Dialog name
    public override string HelpFile {
        get { return "dlgEditNewMeasUnitItem"; }
    }

    // Dialog control
    public override Dialog DialogControl {
        get { return dlgEditNewMeasUnitItem; }
    }

    // Initialize user interfase components
    protected override void InitializeForm()
    {
        // Loading the glade file creates the [Widget] fields, so it has to come before any of them
        // is used.
        ComponentHelper.LoadLocalGlade(this, "dlgEditNewMeasUnitItem", "Warehouse.Presentation.Dialogs.EditMeasUnitItems.glade");
        
        dlgEditNewMeasUnitItem.Icon = FormHelper.LoadImage("produnit_16.png").Pixbuf;
        btnSave.SetChildImage(FormHelper.LoadImage("save_16.png"));
        btnCancel.SetChildImage(FormHelper.LoadImage("undo_16.png"));
        
        // Barcodes panel
        pnlItemBarcodes = new ItemBarcodesPanel(parentDialog.CodeEntry);
        pnlItemBarcodes.FocusSaveRequested += delegate { btnSave.GrabFocus(); };
        algAdditionalBarcodes.Add(pnlItemBarcodes);
        pnlItemBarcodes.EnableBarcodeScanner();

        // Prices panel
        pnlItemPrices = new ItemPricesPanel();
        // Switches the notebook to page index 2 when the prices panel asks for focus.
        pnlItemPrices.FocusPricesRequested += delegate { nbkMain.CurrentPage = 2; };
        algPrices.Add(pnlItemPrices);
        
        base.InitializeForm();

        // A new unit (null item) is keyed with -1.
        fields = LocalizationSet.Cache.GetForEntity<Item>(item?.Id ?? -1);
        InitializeFormStrings();
        // Populate swaps a null item for a new Item, so item is non-null from here on.
        Populate();

        // Connect signals
        dlgEditNewMeasUnitItem.KeyPressEvent += Dialog_KeyPressEvent;
        dlgEditNewMeasUnitItem.Shown += delegate { cbeMesUnit.GrabFocus(); };
        btnSave.AccelCanActivate += btnSave_AccelCanActivate;
        // Order matters: a pending accelerator lock is consumed first. Only a validated form
        // answers Ok.
        btnSave.Clicked += delegate {
            if (lockResponse) {
                lockResponse = false;
                return;
            }
            if (!ValidateForm())
                return;
            dlgEditNewMeasUnitItem.Respond(ResponseType.Ok);
        };
        btnCancel.Clicked += delegate { dlgEditNewMeasUnitItem.Respond(ResponseType.Cancel); };
    }
    
    // Initialize localizable strings
	protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        
        ((Gtk.Window)dlgEditNewMeasUnitItem).Title = item != null && item.Id > 0 ?
            Translator.GetString("Edit measurement unit item") : Translator.GetString("Add measurement unit item");
        lblBasicInfoTab.SetText(Translator.GetString("General"));
        lblMesUnit.SetText(Translator.GetString("Measurement unit"));
        lblMesRatio.SetText(Translator.GetString("Conversion factor"));

        // Ratio sufix starts hidden
        if (string.IsNullOrWhiteSpace(baseItem.MUnit))
            lblMesRatioSuffix.Hide();
        
        chkUseByDefaultForSales.Label = Translator.GetString("This is the default unit of measure for sales");
        chkUseByDefaultForPurchases.Label = Translator.GetString("This is the default unit of measure for purchases");
        lblVATGroup.SetText(Translator.GetString("VAT group"));
        lblBarcodesTab.SetText(Translator.GetString("Additional barcodes"));
        lblPricesTab.SetText(Translator.GetString("Prices"));

        btnSave.SetChildLabelText(Translator.GetString("Save"));
        btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
    }
	
	// Load data into widgets
	void Populate()
	{
		var allMeasUnits = MeasUnit.GetAll();

        var addNewMeasUnit = false;
        // The addNewMeasUnit flag makes prices get derived from the base item instead of being
        // loaded from the new, empty item.
        if (item == null) {
            item = new Item();
            addNewMeasUnit = true;
        }

        // Barcodes
        pnlItemBarcodes.LoadBarcodes(item);

        // Units of measure, we need to add a lookup option
        List<MeasUnit> measUnits = allMeasUnits.ToList();
        string lookupItem = Translator.GetString("<Lookup measurement unit>");
        // The lookup entry is added only when units exist. Choosing it clears the text and
        // refocuses the combo so the user can type a unit.
        if (measUnits.Count > 0)
            measUnits.Add(new MeasUnit { Name = lookupItem });
        
        lblMesRatioSuffix.SetText(string.Empty);
        cbeMesUnit.Entry.Changed += delegate {
            if (cbeMesUnit.Entry.Text == lookupItem) {
                cbeMesUnit.Entry.Text = string.Empty;
                cbeMesUnit.GrabFocus();
            } else
                lblMesRatioSuffix.SetText(" " + baseItem.MUnit + " / " + cbeMesUnit.Entry.Text);
        };
        cbeMesUnit.Load(measUnits, "Name", "Name");
        
        // Populate Data
        if (!string.IsNullOrWhiteSpace(item.MUnit))
            cbeMesUnit.Entry.Text = item.MUnit;
        initialUnityConversion = item.MUnitRatio;
        txtMesRatio.Text = Number.ToEditString(item.MUnitRatio);
        txtMesRatio.FocusOutEvent += delegate {
            double ratio = Number.ParseExpression(txtMesRatio.Text);
            // A zero ratio, or one equal to the baseline, is ignored. With a baseline of 12,
            // leaving the field at 12 asks nothing.
            if (Number.IsZero(ratio) || Number.IsEqualTo(ratio, initialUnityConversion))
                return;

            // Ask to user if entity prices should be rebuilded if unity conversion changed
            if (!rebuildPricesRatio.HasValue) {
                rebuildPricesRatio = Message.ShowDialog(
                    Translator.GetString("Recalculate the prices of the items based on this conversion factor change?"),
                    null, Translator.GetString("This conversion factor has changed."),
                    "warning", MessageButtons.YesNo) == ResponseType.Yes;
            }
            // When the user declined, prices stay as they are, but the baseline below is still
            // updated.
            if (rebuildPricesRatio.Value)
                rebuild(ratio);

            // The ratio just entered becomes the baseline for the next change.
            initialUnityConversion = ratio;
        };
        
        // Each checkbox reflects whether its flag bit is set in item.Type.
        chkUseByDefaultForSales.Active = (item.Type & ItemType.SalesAllowed) == ItemType.SalesAllowed;
        chkUseByDefaultForPurchases.Active = (item.Type & ItemType.PurchaseAllowed) == ItemType.PurchaseAllowed;

        // New one must inherit VAT Group from base item
        if (item.Id < 0)
            item.VatGroupId = baseItem.VatGroupId;

        // Each combo entry shows the group name followed by its VAT percentage.
        var vatGroups = VATGroup.GetAll().Select(o => new KeyValuePair<long, string>(o.Id, string.Format("{0} {1}", o.Name, Percent.ToString(o.VatValue))));
        cboVATGroup.Load(vatGroups.ToList(), false, item.VatGroupId);
        
        // Prices
        if (addNewMeasUnit)
            rebuild(item.MUnitRatio);
        else
            pnlItemPrices.LoadPrices(item);

        FormHelper.LocalizeEntry(cbeMesUnit, () => item.MUnit, fields, null, true, item.Id < 0);
    }

    /// <summary>The unit item's prices: the base item's, each times the conversion factor.</summary>
    void rebuild(double ratio)
    {
        // A temporary Item is used only to carry the scaled prices into the panel. Nothing here is
        // saved until CollectItem calls SavePrices.
        var prices = new Item();
        // Covers every price group from RetailPrice through PriceGroup8, inclusive. For example, a
        // base retail price of 2.50 with ratio 12 becomes 30.00.
        foreach (PriceGroup group in Enumerable.Range((int)PriceGroup.RetailPrice, PriceGroup.PriceGroup8 - PriceGroup.RetailPrice + 1))
            prices.SetPriceGroupPrice(group, baseItem.GetPriceGroupPrice(group) * ratio);
        pnlItemPrices.LoadPrices(prices);
    }

    // Protection for return throught dialog default behavior
    [GLib.ConnectBefore()]
    void Dialog_KeyPressEvent(object o, KeyPressEventArgs args)
    {
        var tecla = args.Event.Key;
        // ConnectBefore lets this run ahead of the dialog's own Enter handling. Enter is passed on
        // only when the barcode entry on page 1 or the save button has focus.
        if (tecla == Gdk.Key.KP_Enter || tecla == Gdk.Key.Return) {
            if (pnlItemBarcodes.BarcodeFocused() && nbkMain.Page == 1 || btnSave.HasFocus) {
                dlgEditNewMeasUnitItem.PropagateKeyEvent(args.Event);
            }
        }
    }

    // Assign to the item the user defined properties
    public Item CollectItem()
    {
        // Writes straight into the item field, so a failed validation still leaves the item
        // changed.
        item.MUnit = cbeMesUnit.Entry.Text.Trim();
        item.MUnitRatio = Number.ParseExpression(txtMesRatio.Text);
        // IsAddonUnitItem and IsNonInventory are always set, whatever the widgets hold.
        item.IsAddonUnitItem = true;            // Mark this item as an item unit

        // IsNonInventory Property is used to lock Conversion Unit Editing
        // The original item (the main item) must handle the inventory amounts
        item.IsNonInventory = true;
        
        // Each flag bit is set or cleared according to its checkbox, and the item's other Type
        // bits are kept.
        if (chkUseByDefaultForSales.Active)
            item.Type |= ItemType.SalesAllowed;
        else
            item.Type &= ~ItemType.SalesAllowed;
        
        if (chkUseByDefaultForPurchases.Active)
            item.Type |= ItemType.PurchaseAllowed;
        else
            item.Type &= ~ItemType.PurchaseAllowed;
        
        // The selected value is cast straight to long.
        item.VatGroupId = (long)cboVATGroup.GetSelectedValue();
        
        // Save barcodes & prices data
        pnlItemBarcodes.SaveBarcodes(item);
        pnlItemPrices.SavePrices(item);
        
        return item;
	}

    // Localized fields
    public LocalizationSet GetLocalization()
    {
        return fields;
    }

    // Validate input values for the item
    bool ValidateForm()
    {
        // Prices are checked before CollectItem, so SavePrices runs only on prices that passed.
        if (!pnlItemPrices.Validate(item))
            return false;

        // The checks below read the collected item, not the widgets.
        CollectItem();

        // Unit of measure is required
        if (string.IsNullOrWhiteSpace(item.MUnit) && !errorMessageHandler(
                Translator.GetString("Measurement unit could not be empty"), ErrorSeverity.Error,
                Item.ErrorCodes.MeasureIsEmpty, null))
			return false;
        // Rejects a unit name equal to the base unit or to any other unit in allItems.
        // ReferenceEquals excludes the item being edited. The match is exact and case-sensitive.
        // MeasureIsEmpty is reused so JumpToField focuses the unit combo.
        if (baseItem.MUnit == item.MUnit || allItems.Any(o => o.MUnit == item.MUnit && !ReferenceEquals(o, item)))
            if (!errorMessageHandler(Translator.GetString("Invalid measurement unit! It is already used as main measurement unit in this item or has been assigned to another unit of measure."),
			                       ErrorSeverity.Error, Item.ErrorCodes.MeasureIsEmpty, null)) return false;

        // It must validate with the item validation rules
        pnlItemBarcodes.OnValidate();

        // Item-level rules report through the same handler, so their errors also jump to the right
        // field.
        bool result = item.Validate(errorMessageHandler, null);
        
        return result;
    }

    // Error handler for validation process
    bool errorMessageHandler(string message, ErrorSeverity severity, Item.ErrorCodes errorCode, object state)
    {
        // A Recoverable error asks Yes/No: Yes returns true so validation goes on, and No jumps to
        // the field and returns false. Any other severity shows the message, jumps to the field
        // and returns false.
        using (var dlgMessage = new MessageError(message, severity)) {
            if (severity == ErrorSeverity.Recoverable) {
                dlgMessage.Buttons = MessageButtons.YesNo;
                if (dlgMessage.Run() != ResponseType.Yes) {
                    JumpToField(errorCode);
                    return false;
                }
            } else {
                dlgMessage.Run();
                JumpToField(errorCode);
                return false;
            }
        }
        return true;
    }

    // Go to source of the error
    void JumpToField(Item.ErrorCodes code)
    {
        // Error codes not listed leave the page and focus as they are.
        switch (code) {
            case Item.ErrorCodes.NameIsEmpty:
            case Item.ErrorCodes.NameAlreadyExists:
                nbkMain.CurrentPage = 1;
                break;

            case Item.ErrorCodes.MeasureIsEmpty:
                nbkMain.CurrentPage = 0;
                cbeMesUnit.GrabFocus();
                break;
        }
    }

    [GLib.ConnectBefore()]
    void btnSave_AccelCanActivate(object o, AccelCanActivateArgs args)
    {
        // Evaluated before the accelerator activates the save button, so the Clicked handler can
        // see the lock.
        lockResponse = pnlItemBarcodes.BarcodeFocused() && nbkMain.Page == 1
            || btnSave.HasFocus || txtMesRatio.HasFocus;
    }

    protected override void OnClosing()
    {
        base.OnClosing();
        
        // Pairs with EnableBarcodeScanner in InitializeForm.
        pnlItemBarcodes.DisableBarcodeScanner();
    }
}
