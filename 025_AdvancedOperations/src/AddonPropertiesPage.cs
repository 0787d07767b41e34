/*
 * Provides an item edit page with check boxes for special item flags and a table of additional
 * item properties, registered as a Mono.Addins extension of the item editor. For a single item,
 * Load records the original flags, fills the boxes and builds one editor per property, and
 * CommitChanges writes them back. For several items, LoadMultiple shows each flag as its common
 * value or as mixed and snapshots that state in the widget's Data, and CommitMultiple writes only
 * flags the user changed. The toggle handlers keep the flags consistent: distributed charge,
 * discount and subscription force and lock non-inventory, and non-inventory clears and locks
 * manual production. The set of removed property type ids is shared by the table builder, the add
 * and remove buttons and CommitChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Component;
using Item = Warehouse.Business.Entities.Item;

/// <summary>
/// Mono.Addins registers this class under the item edit page extension path, so the host reaches it
/// through the IEditNewItemPage members.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Presentation/EditNewItemPage")]
internal sealed class AddonPropertiesPage : EventBox, IEditNewItemPage
{
    /// <summary>
    /// Top container loaded from the glade file; the constructor adds it as the EventBox's only
    /// child.
    /// </summary>
    [Widget] private Alignment algRoot;

    [Widget] private CheckButton chkVariablePrice;
    [Widget] private CheckButton chkAutoProductionDisabled;
    [Widget] private CheckButton chkNonInventory;
    [Widget] private CheckButton chkDistributedCharge;
    [Widget] private CheckButton chkDiscount;
    [Widget] private CheckButton chkSubscription;
    [Widget] private CheckButton chkAutoWeighing;

    [Widget] private HBox hboAddonProperties;
    [Widget] private Label lblAddonProperties;
    [Widget] private Table tblAddonProperties;
    [Widget] private HBox hboAddonPropertiesFooter;
    [Widget] private Button btnAdd;
    [Widget] private ToggleButton btnRemove;

    /// <summary>
    /// Flag values captured in Load; Validate compares against them to find flags newly switched
    /// on.
    /// </summary>
    private bool _originalIsVariablePrice;
    private bool _originalIsManualProductionOnly;
    private bool _originalIsNonInventory;
    private bool _originalIsDistributedCharge;
    private bool _originalIsDiscount;
    private bool _originalIsSubscription;
    private bool _originalIsAutoWeighing;

    /// <summary>
    /// Type ids of properties hidden from the table. CommitChanges deletes or drops them, and the
    /// subscription box adds or removes the due-date type here.
    /// </summary>
    private readonly HashSet<Guid> _removedPropertyTypeIds = new HashSet<Guid>();
    /// <summary>
    /// Exposed as VisibilityWidget; toggling it stores the choice in Addin.ShowInItemSpecial and
    /// shows or hides this page.
    /// </summary>
    private readonly CheckButton _checkButtonVisibilityWidget;

    /// <summary>
    /// The item whose properties are edited; in multi-item mode it is the first item, but the
    /// property section is hidden then.
    /// </summary>
    private Item _item;
    /// <summary>
    /// Pairs each item property with the editor that shows it, rebuilt by ShowProperties and sorted
    /// by editor name.
    /// </summary>
    private List<ObjectsContainer<ItemProperty, ItemPropertyEditor>> _editors;

    private int _index;

    /// <summary>
    /// Re-entrancy guard for ToggleButton_Clicked, because setting Active from code on a GTK toggle
    /// button raises Clicked again.
    /// </summary>
    private bool _commitingChanges;
    /// <summary>
    /// Set after the first table build so that unforced ShowProperties calls do nothing.
    /// </summary>
    private bool _initialized;

    public AddonPropertiesPage()
    {
        // Fills the [Widget] fields from the glade file; every widget access below depends on this
        // running first.
        ComponentHelper.LoadLocalGlade(this, "lbItemSpecial.glade");
        Add(algRoot);

        chkVariablePrice.Label = Translator.GetString("chkVariablePrice");
        chkVariablePrice.TooltipText = Translator.GetString("chkVariablePriceTooltip");

        chkAutoProductionDisabled.Label = Translator.GetString("chkAutoProductionEnabled");
        chkAutoProductionDisabled.TooltipText = Translator.GetString("chkAutoProductionEnabledTooltip");

        chkNonInventory.Label = Translator.GetString("chkNonInventory");
        chkNonInventory.TooltipText = Translator.GetString("chkNonInventoryTooltip");

        chkDistributedCharge.Label = Translator.GetString("chkDistributedCharge");
        chkDistributedCharge.TooltipText = Translator.GetString("chkDistributedChargeTooltip");

        chkDiscount.Label = Translator.GetString("chkDiscount");
        chkDiscount.TooltipText = Translator.GetString("chkDiscountTooltip");

        chkSubscription.Label = Translator.GetString("chkSubscription");
        chkSubscription.TooltipText = Translator.GetString("chkSubscriptionTooltip");

        chkAutoWeighing.Label = Translator.GetString("chkAutoWeighing");
        chkAutoWeighing.TooltipText = Translator.GetString("chkAutoWeighingTooltip");

        lblAddonProperties.SetText(Translator.GetString("Item.Properties"));

        btnAdd.SetChildImage(FormHelper.LoadImage("toolbar-add.png"));
        btnAdd.TooltipText = Translator.GetString("ItemPropertiesHelper.AdditionalProperties");
        btnAdd.Clicked += BtnAdd_Clicked;

        btnRemove.SetChildImage(FormHelper.LoadImage("red_remove.png"));
        btnRemove.TooltipText = Translator.GetString("ItemPropertiesHelper.RemoveAdditionalProperties");
        btnRemove.Toggled += BtnRemove_Toggled;
        
        chkNonInventory.Toggled += chkIsNonInventory_Toggled;
        // Distributed charge implies non-inventory; on uncheck, non-inventory is unlocked only if
        // discount and subscription are also off, but it is left checked.
        chkDistributedCharge.Toggled += delegate
        {
            if (chkDistributedCharge.Active)
            {
                chkNonInventory.Active = true;
                chkNonInventory.Sensitive = false;
            }
            else
            {
                chkNonInventory.Sensitive = !chkSubscription.Active
                                            && !chkDiscount.Active;
            }
        };
        chkDiscount.Toggled += chkDiscount_Toggled;
        chkSubscription.Toggled += chkSubscription_Toggled;

        // All seven boxes share one Clicked handler that adds a third, mixed state when several
        // items are edited.
        chkVariablePrice.Clicked += ToggleButton_Clicked;
        chkAutoProductionDisabled.Clicked += ToggleButton_Clicked;
        chkNonInventory.Clicked += ToggleButton_Clicked;
        chkDistributedCharge.Clicked += ToggleButton_Clicked;
        chkDiscount.Clicked += ToggleButton_Clicked;
        chkSubscription.Clicked += ToggleButton_Clicked;
        chkAutoWeighing.Clicked += ToggleButton_Clicked;

        _checkButtonVisibilityWidget = new CheckButton(Translator.GetString("EditNewItemPageAdvOp.MenuItemLabel"));
        _checkButtonVisibilityWidget.Show();
        _checkButtonVisibilityWidget.Active = Addin.ShowInItemSpecial;
        _checkButtonVisibilityWidget.Toggled += (sender, args) =>
        {
            Addin.ShowInItemSpecial = _checkButtonVisibilityWidget.Active;
            Visible = _checkButtonVisibilityWidget.Active;
        };
        
        // Page visibility starts from the saved setting, the same one the visibility check box
        // updates.
        Visible = Addin.ShowInItemSpecial;
    }

    public Widget PageLabel => new Label(Translator.GetString("EditNewItemPageAdvOp.Title"));

    public Widget VisibilityWidget => _checkButtonVisibilityWidget;

    public int Priority => 7;

    public int Index
    {
        get { return _index; }
        set { _index = value; }
    }

    public bool HandlesEnterKeyPress => false;

    public bool SupportsMultiple => true;

    /// <summary>
    /// Turns a box into a three-state cycle, only when LoadMultiple found it mixed. GTK flips
    /// Active before this runs: mixed → click (Active true) clears Inconsistent → checked; click →
    /// Active false → unchecked; click → Active true, marked Inconsistent → mixed again.
    /// </summary>
    private void ToggleButton_Clicked(object o, EventArgs e)
    {
        if (!(o is CheckButton toggleButton))
            return;

        // Boxes without a mixed snapshot, including every box after a single-item Load, keep plain
        // two-state behaviour.
        if (!(toggleButton.Data["EditNewItemPageItemSpecial.Initialized"] is CheckState initialState) || !initialState.Inconsistent)
            return;

        if (_commitingChanges)
            return;

        try
        {
            _commitingChanges = true;

            if (toggleButton.Inconsistent)
            {
                toggleButton.Inconsistent = false;
                toggleButton.Active = true;
            }
            else
            {
                if (toggleButton.Active)
                {
                    toggleButton.Inconsistent = true;
                }
            }
        }
        finally
        {
            _commitingChanges = false;
        }
    }

    /// <summary>
    /// A non-inventory item cannot keep the manual production flag, so that box is cleared and
    /// locked; unchecking only unlocks it.
    /// </summary>
    private void chkIsNonInventory_Toggled(object o, EventArgs e)
    {
        if (chkNonInventory.Active)
        {
            chkAutoProductionDisabled.Active = false;
            chkAutoProductionDisabled.Sensitive = false;
        }
        else
        {
            chkAutoProductionDisabled.Sensitive = true;
        }
    }

    /// <summary>
    /// Same rule as distributed charge: discount forces non-inventory, and unchecking unlocks it
    /// only if the other two forcing flags are off.
    /// </summary>
    private void chkDiscount_Toggled(object o, EventArgs e)
    {
        if (chkDiscount.Active)
        {
            chkNonInventory.Active = true;
            chkNonInventory.Sensitive = false;
        }
        else
        {
            chkNonInventory.Sensitive = !chkSubscription.Active
                                        && !chkDistributedCharge.Active;
        }
    }

    /// <summary>
    /// Besides locking non-inventory, subscription controls the due-date property: it is un-hidden
    /// when checked and hidden when unchecked, then the table is rebuilt.
    /// </summary>
    private void chkSubscription_Toggled(object o, EventArgs e)
    {
        if (chkSubscription.Active)
        {
            chkNonInventory.Active = true;
            chkNonInventory.Sensitive = false;
            _removedPropertyTypeIds.Remove(DueDateItemProperty.ItemPropertyGuid);
        }
        else
        {
            chkNonInventory.Sensitive = !chkDiscount.Active
                                        && !chkDistributedCharge.Active;
            _removedPropertyTypeIds.Add(DueDateItemProperty.ItemPropertyGuid);
        }

        ShowProperties(true);
    }

    /// <summary>
    /// The page is offered for every group type except Service.
    /// </summary>
    public bool SupportsGroupType(GroupType o)
    {
        return o != GroupType.Service;
    }

    /// <summary>
    /// Setting the boxes can fire toggle handlers that call ShowProperties before _item is
    /// assigned; those calls stop early on a null or stale item, and the build at the end runs
    /// once.
    /// </summary>
    public void Load(Item o)
    {
        chkVariablePrice.Active = _originalIsVariablePrice = o.IsVariablePrice;
        chkAutoProductionDisabled.Active = _originalIsManualProductionOnly = o.IsManualProductionOnly;
        chkNonInventory.Active = _originalIsNonInventory = o.IsNonInventory;
        chkDistributedCharge.Active = _originalIsDistributedCharge = o.IsDistributedCharge;
        chkDiscount.Active = _originalIsDiscount = o.IsDiscount;
        chkSubscription.Active = _originalIsSubscription = o.IsSubscription;
        chkAutoWeighing.Active = _originalIsAutoWeighing = o.IsAutoWeighing;

        _item = o;

        ShowProperties(false);
    }

    /// <summary>
    /// Empty or null input leaves the page unchanged. Properties are not edited across several
    /// items, so the whole property section is hidden.
    /// </summary>
    public void LoadMultiple(Item[] o)
    {
        if (o == null || o.Length == 0)
            return;

        _item = o[0];

        LoadMultiple(chkVariablePrice, o, e => e.IsVariablePrice);
        LoadMultiple(chkAutoProductionDisabled, o, e => e.IsManualProductionOnly);
        LoadMultiple(chkNonInventory, o, e => e.IsNonInventory);
        LoadMultiple(chkDistributedCharge, o, e => e.IsDistributedCharge);
        LoadMultiple(chkDiscount, o, e => e.IsDiscount);
        LoadMultiple(chkSubscription, o, e => e.IsSubscription);
        LoadMultiple(chkAutoWeighing, o, e => e.IsAutoWeighing);

        hboAddonProperties.Visible = false;
        tblAddonProperties.Visible = false;
        hboAddonPropertiesFooter.Visible = false;
    }

    /// <summary>
    /// Example: IsDiscount values true, false, true differ, so the box becomes unchecked and
    /// Inconsistent. The snapshot in Data is later read by ToggleButton_Clicked and
    /// CommitMultipleCheckButton.
    /// </summary>
    private void LoadMultiple(CheckButton button, Item[] items, Func<Item, bool> selector)
    {
        var val = selector(items[0]);
        if (items.Skip(1).All(s => selector(s) == val))
        {
            button.Active = val;
            button.Inconsistent = false;
        }
        else
        {
            button.Active = false;
            button.Inconsistent = true;
        }

        button.Data["EditNewItemPageItemSpecial.Initialized"] = new CheckState
        {
            Active = button.Active,
            Inconsistent = button.Inconsistent,
        };
    }

    /// <summary>
    /// Rebuilds the property table. force is needed after the first build, and nothing happens
    /// without an item.
    /// </summary>
    private void ShowProperties(bool force)
    {
        if (_initialized && !force)
            return;

        if (_item == null)
            return;

        // Current editor values are saved into their properties first, so rebuilding the widgets
        // does not lose edits.
        if (_editors != null)
        {
            foreach (var cel in _editors)
                cel.Value2.Save(cel.Value1);
        }

        tblAddonProperties.DestroyChildren();

        // A subscription item always has a due-date property; one is added if missing.
        if (chkSubscription.Active)
        {
            if (_item.Properties.All(e => e.TypeId != DueDateItemProperty.ItemPropertyGuid))
                _item.Properties.Add(new ItemProperty() {TypeId = DueDateItemProperty.ItemPropertyGuid});
        }

        var editors = ItemPropertyEditor.GetAll();
        _editors = new List<ObjectsContainer<ItemProperty, ItemPropertyEditor>>();
        {
            // Each property is matched to the first editor with the same TypeId; properties with
            // no matching editor are not shown or saved.
            foreach (ItemProperty isp in _item.Properties)
            {
                ItemPropertyEditor itemPropertyEditor = editors.FirstOrDefault(add => add.TypeId == isp.TypeId);
                if (itemPropertyEditor != null)
                {
                    itemPropertyEditor.Load(isp);
                    _editors.Add(new ObjectsContainer<ItemProperty, ItemPropertyEditor>(isp, itemPropertyEditor));
                }
            }

            _editors = _editors.OrderBy(o => o.Value2.Name).ToList();

            // Hidden types stay in _editors so CommitChanges can still delete them.
            List<ObjectsContainer<ItemProperty, ItemPropertyEditor>> visibleEditors = _editors.Where(o => !_removedPropertyTypeIds.Contains(o.Value1.TypeId)).ToList();
            for (int i = 0; i < visibleEditors.Count; i++)
            {
                ItemPropertyEditor itemPropertyEditor = visibleEditors[i].Value2;
                ShowPropertyEditor(i, itemPropertyEditor, itemPropertyEditor.UserSelectable);
            }

            // Add is enabled while some user-selectable editor is not shown; Remove while at least
            // one shown editor is user-selectable.
            btnAdd.Sensitive = editors.Any(add => add.UserSelectable && visibleEditors.All(o => o.Value2.TypeId != add.TypeId));
            btnRemove.Sensitive = editors.Any(add => add.UserSelectable && visibleEditors.Any(o => o.Value2.TypeId == add.TypeId));

            _initialized = true;
        }
    }

    /// <summary>
    /// Lays editors out six per column group; each group uses three table columns (separator, name,
    /// editor) or four in remove mode. Example: index 8 without remove gives column 3, row 2:
    /// separator at 2, name at 3, editor at 4; in remove mode column 4, button at 6.
    /// </summary>
    private void ShowPropertyEditor(int index, ItemPropertyEditor editor, bool showRemove)
    {
        var column = (uint) index / 6;
        var row = (uint) index % 6;

        if (btnRemove.Active)
            column *= 4;
        else
            column *= 3;

        if (column > 0)
        {
            Label separator = new Label();
            separator.Show();
            tblAddonProperties.Attach(separator, column - 1, column, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        }

        Widget nameWidget = editor.NameWidget;
        Widget widget = editor.EditorWidget;

        // A lone name or editor widget spans both columns.
        if (nameWidget != null && widget != null)
        {
            tblAddonProperties.Attach(nameWidget, column, column + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            tblAddonProperties.Attach(widget, column + 1, column + 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        }
        else if (nameWidget != null)
        {
            tblAddonProperties.Attach(nameWidget, column, column + 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        }
        else if (widget != null)
        {
            tblAddonProperties.Attach(widget, column, column + 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        }

        // Remove buttons appear only in remove mode and for user-selectable editors; the type id
        // travels in the button's Data.
        if (btnRemove.Active && showRemove)
        {
            var button = new Button(FormHelper.LoadImage("red_remove.png")); 
            button.Data["EditNewItemPageAdvOp.TypeId"] = editor.TypeId;
            button.Clicked += RemoveButton_Clicked;
            button.ShowAll();
            tblAddonProperties.Attach(button, column + 2, column + 3, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        }
    }

    /// <summary>
    /// Removal only hides the type; the property is deleted or dropped in CommitChanges.
    /// </summary>
    private void RemoveButton_Clicked(object o, EventArgs e)
    {
        Guid typeId = (Guid) ((Gtk.Button) o).Data["EditNewItemPageAdvOp.TypeId"];

        _removedPropertyTypeIds.Add(typeId);
        ShowProperties(true);
    }

    /// <summary>
    /// The dialog receives the type ids currently shown. It is disposed in finally, so cancelling
    /// also releases it.
    /// </summary>
    private void BtnAdd_Clicked(object o, EventArgs e)
    {
        ItemPropertyEditor selectedEditor;
        ChooseAddonPropertyDialog ape = new ChooseAddonPropertyDialog(
            new HashSet<Guid>(
                _editors.Where(w => !_removedPropertyTypeIds.Contains(w.Value1.TypeId)).Select(s => s.Value2.TypeId)
                )
            );
        try
        {
            if ((Gtk.ResponseType) ape.Run() != Gtk.ResponseType.Ok)
                return;

            selectedEditor = ape.GetSelectedProperty();
        }
        finally
        {
            ape.Dispose();
        }

        // Re-adding a removed type just un-hides it; a new property instance is created only if
        // the item has none of that type, and a null instance aborts without a rebuild.
        _removedPropertyTypeIds.Remove(selectedEditor.TypeId);
        if (_item.Properties.All(p => p.TypeId != selectedEditor.TypeId))
        {

            ItemProperty m_ip = selectedEditor.GetPropertyInstance();
            if (m_ip == null)
                return;

            _item.Properties.Add(m_ip);
        }

        // Leaving remove mode fires BtnRemove_Toggled, which rebuilds the table, so the explicit
        // rebuild is only needed otherwise.
        if (btnRemove.Active)
            btnRemove.Active = false;
        else
            ShowProperties(true);
    }

    private void BtnRemove_Toggled(object o, EventArgs e)
    {
        ShowProperties(true);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||: the check passes when no flag was switched on that was off
    /// at Load; otherwise the non-standard license check decides. Example: discount off originally
    /// and now checked makes the chain false. Turning flags off never needs a license.
    /// </summary>
    public bool Validate()
    {
        return
            (_originalIsVariablePrice || !chkVariablePrice.Active) &&
            (_originalIsManualProductionOnly || !chkAutoProductionDisabled.Active) &&
            (_originalIsNonInventory || !chkNonInventory.Active) &&
            (_originalIsDistributedCharge || !chkDistributedCharge.Active) &&
            (_originalIsDiscount || !chkDiscount.Active) &&
            (_originalIsSubscription || !chkSubscription.Active) &&
            (_originalIsAutoWeighing || !chkAutoWeighing.Active) ||
            LicensedItemTypeManager.CheckNonStandardLicense(true);
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip entries. A removed property already stored (Id
    /// &gt; 0) is queued in PropertyIdsToRemove; an unsaved one is dropped from the item and from
    /// _editors.
    /// </summary>
    public void CommitChanges(Item o)
    {
        for (var i = _editors.Count - 1; i >= 0; i--)
        {
            var ce = _editors[i];
            var p = ce.Value1;

            if (_removedPropertyTypeIds.Contains(p.TypeId))
            {
                if (p.Id > 0)
                {
                    o.PropertyIdsToRemove.Add(p.Id);
                }
                else
                {
                    o.Properties.Remove(p);
                    _editors.RemoveAt(i);
                }
            }
            else
            {
                ce.Value2.Save(p);
            }
        }

        o.IsVariablePrice = chkVariablePrice.Active;
        o.IsManualProductionOnly = chkAutoProductionDisabled.Active;
        o.IsNonInventory = chkNonInventory.Active;
        o.IsDistributedCharge = chkDistributedCharge.Active;
        o.IsDiscount = chkDiscount.Active;
        o.IsSubscription = chkSubscription.Active;
        o.IsAutoWeighing = chkAutoWeighing.Active;

        // Repeats the non-inventory rule at commit time, whatever the box shows.
        if (chkDistributedCharge.Active || chkDiscount.Active || chkSubscription.Active)
            o.IsNonInventory = true;
    }

    /// <summary>
    /// Applies each changed flag to every item, then enforces the non-inventory rule per item on
    /// its resulting flags.
    /// </summary>
    public void CommitMultiple(Item[] o)
    {
        if (o == null || o.Length == 0)
            return;

        foreach (Item item in o)
        {
            CommitMultipleCheckButton(chkVariablePrice, v => item.IsVariablePrice = v);
            CommitMultipleCheckButton(chkAutoProductionDisabled, v => item.IsManualProductionOnly = v);
            CommitMultipleCheckButton(chkNonInventory, v => item.IsNonInventory = v);
            CommitMultipleCheckButton(chkDistributedCharge, v => item.IsDistributedCharge = v);
            CommitMultipleCheckButton(chkDiscount, v => item.IsDiscount = v);
            CommitMultipleCheckButton(chkSubscription, v => item.IsSubscription = v);
            CommitMultipleCheckButton(chkAutoWeighing, v => item.IsAutoWeighing = v);

            if (item.IsDistributedCharge || item.IsDiscount || item.IsSubscription)
                item.IsNonInventory = true;
        }
    }

    /// <summary>
    /// Writes a flag only if the box differs from its load snapshot and is not mixed, so unchanged
    /// or mixed boxes keep each item's own value. Example: mixed changed to checked sets the flag
    /// true on all items.
    /// </summary>
    private void CommitMultipleCheckButton(CheckButton button, Action<bool> selector)
    {
        object init_button_props = button.Data["EditNewItemPageItemSpecial.Initialized"];
        if (init_button_props == null)
            return;

        CheckState initialState = (CheckState) init_button_props;
        if (button.Active == initialState.Active && button.Inconsistent == initialState.Inconsistent)
            return;

        if (!button.Inconsistent)
            selector(button.Active);
    }

    /// <summary>
    /// Snapshot of a box at multi-item load, stored boxed in the widget's Data.
    /// </summary>
    private struct CheckState
    {
        public bool Active;
        public bool Inconsistent;
    }
}
