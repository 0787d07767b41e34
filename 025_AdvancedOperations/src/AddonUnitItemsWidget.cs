/*
 * Lets a goods editor manage extra measure-unit variants of an item, where each variant is a
 * separate Item stored under the parent's id. Each variant shows as a row with an edit button,
 * labelled by its unit ratio, and a Remove button. LoadSettings must run before the table, price
 * or commit logic is used, because they read _variants and _parentItem. Add, Edit, Remove and
 * parent price changes only record pending work in _modifiedVariants and _deletedVariants and then
 * rebuild the table. Nothing is stored until CommitChanges runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Item = Warehouse.Business.Entities.Item;

[Extension("/Warehouse/Presentation/EditNewItemAdditionalInfoWidget")]
internal sealed class AddonUnitItemsWidget : Warehouse.Presentation.Widgets.EditNewItemAdditionalInfoWidget
{
    /// <summary>
    /// Holds a header row plus one row per shown variant; column 0 has the name or edit button and
    /// column 1 has the Add or Remove button.
    /// </summary>
    private readonly Table _variantTable;
    private Item _parentItem;
    /// <summary>
    /// VAT group the parent had when it was loaded; CommitChanges compares it with the parent's
    /// current VAT to decide which variants follow a VAT change.
    /// </summary>
    private long _vatGroupId;
    private EditNewGoods _parentForm;
    private List<Item> _variants;
    /// <summary>
    /// Cached answer to the price update question. It is null until the first price change while
    /// variants exist, then reused, since LoadSettings does not reset it.
    /// </summary>
    private bool? _updatePrice;

    /// <summary>
    /// Variants to save; entries are removed and re-added so that each item appears once, at the
    /// end.
    /// </summary>
    private readonly List<Item> _modifiedVariants = new List<Item>();
    /// <summary>
    /// Variants marked for removal; they stay in _variants until commit but are hidden from the
    /// table and skipped by Validate and the save loop.
    /// </summary>
    private readonly List<Item> _deletedVariants = new List<Item>();
    private readonly Dictionary<Item, LocalizationSet> _variantNameLocalizations = new Dictionary<Item, LocalizationSet>();
    
    public AddonUnitItemsWidget()
    {
        HBox hBox = new HBox();
        hBox.PackStart(new VSeparator());

        var scrolledWindow = new ScrolledWindow
        {
            VscrollbarPolicy = PolicyType.Automatic,
            HscrollbarPolicy = PolicyType.Never
        };
        hBox.PackStart(scrolledWindow);
        var viewport = new Viewport {ShadowType = ShadowType.None};
        scrolledWindow.Add(viewport);
        _variantTable = new Table(1, 3, false);
        viewport.Add(_variantTable);
        Add(hBox);
        ShowAll();
    }

    /// <summary>
    /// Rebuilds the whole table from _variants. Children are removed from the last index down, and
    /// their click handlers are detached before Destroy.
    /// </summary>
    private void CreateLayout()
    {
        for (var i = _variantTable.Children.Length - 1; i >= 0; i--)
        {
            var child = _variantTable.Children[i];

            if (child is Button button)
            {
                button.Clicked -= AddNew;
                button.Clicked -= Edit;
                button.Clicked -= Remove;
            }

            _variantTable.Remove(child);
            child.Destroy();
        }

        _variantTable.NRows = 1u;
        CreateHeaderRow();
        foreach (var variant in _variants)
        {
            if (!_deletedVariants.Contains(variant))
                CreateVariantRow(variant);
        }
    }

    private void CreateVariantRow(Item item)
    {
        var nameLabel = GetNameLabel(item);
        var row = _variantTable.NRows;
        var editButton = new Button(nameLabel);
        // The item rides on the button under a fixed key, which Edit and Remove read back to learn
        // which variant was clicked.
        editButton.Data[StringResolver.ResolveString(-1290961788)] = item;
        editButton.Clicked += Edit;
        editButton.ShowAll();
        _variantTable.Attach(editButton, 0u, 1u, row, row + 1u, AttachOptions.Expand | AttachOptions.Fill,
            AttachOptions.Fill, 0u, 1u);

        var removeButton = new Button
        {
            Label = Translator.GetString("Remove")
        };
        removeButton.Data[StringResolver.ResolveString(-1290961788)] = item;
        removeButton.Clicked += Remove;
        removeButton.Show();
        _variantTable.Attach(removeButton, 1u, 2u, row, row + 1u, AttachOptions.Fill, AttachOptions.Fill, 0u, 1u);
    }

    private void CreateHeaderRow()
    {
        var row = _variantTable.NRows;
        var nameLabel = new Label {Text = Translator.GetString("Item name")};
        nameLabel.Show();
        _variantTable.Attach(nameLabel, 0u, 1u, row, row + 1u, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0u, 1u);

        var addButton = new Button {Label = Translator.GetString("Add")};
        addButton.Clicked += AddNew;
        addButton.Show();
        _variantTable.Attach(addButton, 1u, 2u, row, row + 1u, AttachOptions.Fill, AttachOptions.Fill, 0u, 1u);
    }

    /// <summary>
    /// With ratio 12, parent unit pcs and variant unit box, the bold label reads "12 pcs/box".
    /// </summary>
    private Widget GetNameLabel(Item item)
    {
        var label = new Label {Xalign = 0f};
        var pangoStyle = new PangoStyle
        {
            Text = string.Format("{0} {1}/{2}", item.MUnitRatio, _parentItem.MUnit, item.MUnit),
            Bold = true
        };
        label.Markup = (string)pangoStyle;
        label.Ellipsize = Pango.EllipsizeMode.End;
        return label;
    }

    /// <summary>
    /// The index is taken before the dialog opens. On OK the returned item replaces the old one at
    /// that index, the old object leaves _modifiedVariants, and the new one is queued with its
    /// localization before the table is rebuilt.
    /// </summary>
    private void Edit(object sender, EventArgs e)
    {
        if (!(sender is Button button))
            return;

        var updatedItem = (Item)button.Data[StringResolver.ResolveString(-1290961788)];
        var index = _variants.IndexOf(updatedItem);
        LocalizationSet localizationSet;
        using (var editItemVariantDialog = new EditNewMeasUnitItemDialog(updatedItem, _variants, _parentForm))
        {
            if ((int)editItemVariantDialog.Run() != (int)ResponseType.Ok)
                return;

            updatedItem = editItemVariantDialog.CollectItem();
            localizationSet = editItemVariantDialog.GetLocalization();
        }
        _modifiedVariants.Remove(_variants[index]);
        _variants[index] = updatedItem;
        _modifiedVariants.Remove(updatedItem);
        _modifiedVariants.Add(updatedItem);
        _variantNameLocalizations[updatedItem] = localizationSet;
        CreateLayout();
    }

    /// <summary>
    /// Only marks the variant; CommitChanges decides the actual deletion.
    /// </summary>
    private void Remove(object sender, EventArgs e)
    {
        if (!(sender is Button button))
            return;

        var item = (Item)button.Data[StringResolver.ResolveString(-1290961788)];
        _deletedVariants.Add(item);
        CreateLayout();
    }

    /// <summary>
    /// Opening the same dialog with no item creates a variant, which is appended and queued only
    /// when the dialog returns OK.
    /// </summary>
    private void AddNew(object sender, EventArgs e)
    {
        Item newVariant;
        LocalizationSet localizationSet;
        using (var editItemVariantDialog = new EditNewMeasUnitItemDialog(null, _variants, _parentForm))
        {
            if ((int)editItemVariantDialog.Run() != (int)ResponseType.Ok)
                return;

            newVariant = editItemVariantDialog.CollectItem();
            localizationSet = editItemVariantDialog.GetLocalization();
        }

        _variants.Add(newVariant);
        _modifiedVariants.Add(newVariant);
        _variantNameLocalizations[newVariant] = localizationSet;
        CreateLayout();
    }
    
    private void UnSetHasVariantType(Item source, ItemType variant)
    {
        if ((source.Type & variant) == 0)
        {
            if (_variants.All(v => (v.Type & variant) == 0))
                _parentItem.Type |= variant;
            return;
        }
        
        foreach (var item in _variants)
        {
            if (item == source || (item.Type & variant) == 0)
                continue;
            item.Type &= ~variant;
            _modifiedVariants.Remove(item);
            _modifiedVariants.Add(item);
        }
        
        if ((_parentItem.Type & variant) != 0)
            _parentItem.Type &= ~variant;
    }

    public override bool SupportsGroupType(GroupType groupType)
    {
        return groupType != GroupType.CustomService;
    }

    /// <summary>
    /// Stored add-on unit variants are loaded only for a saved item flagged as having them;
    /// otherwise the list starts empty.
    /// </summary>
    public override void LoadSettings(Item item, EditNewGoods parent)
    {
        _parentItem = item;
        _parentForm = parent;
        _vatGroupId = item.VatGroupId;
        _variants = item.Id > 0 && item.HasAddonUnitItems
            ? Item.GetAllByParentId(item.Id).Where(i => i.IsAddonUnitItem).ToList()
            : new List<Item>();
        CreateLayout();
        // Unsubscribing first keeps a single handler when LoadSettings runs again on the same
        // form.
        parent.PriceChanged -= OnPriceChanged;
        parent.PriceChanged += OnPriceChanged;
    }

    /// <summary>
    /// Scales the new parent price for the changed price group by each variant's ratio: a parent
    /// price of 2.50 with ratio 12 gives 30.00. Every touched variant is queued for saving.
    /// </summary>
    private void OnPriceChanged(object sender, PriceEventArgs e)
    {
        if (_variants.Count == 0)
            return;

        if (!_updatePrice.HasValue)
            _updatePrice = (int)Message.ShowDialog(Translator.GetString("Update {0} times?"),
                               null,
                               Translator.GetString("If yes, {0} will also be updated."), "question.updateprice",
                               MessageButtons.YesNo) == (int)ResponseType.Yes;

        if (!_updatePrice.Value)
            return;

        foreach (var item in _variants)
        {
            item.SetPriceGroupPrice(e.PriceGroup, e.Value * item.MUnitRatio);
            _modifiedVariants.Remove(item);
            _modifiedVariants.Add(item);
        }
    }

    /// <summary>
    /// Copies code, names and catalogs from the parent into each kept variant and checks the add-on
    /// license when work is pending. It then saves queued variants and processes deletions. It
    /// returns false only when the license check fails, before anything is saved.
    /// </summary>
    public override bool CommitChanges(Item item)
    {
        var saveChangedVariants = _variants.Except(_deletedVariants).ToList();
        foreach (var variant in saveChangedVariants)
        {
            var isModified = false;
            if (variant.Code != item.Code)
            {
                variant.Code = item.Code;
                isModified = true;
            }
            if (variant.Name != item.Name)
            {
                variant.Name = item.Name;
                isModified = true;
            }
            if (variant.Name2 != item.Name2)
            {
                variant.Name2 = item.Name2;
                isModified = true;
            }
            if (variant.Catalog != item.Catalog)
            {
                variant.Catalog = item.Catalog;
                isModified = true;
            }
            if (variant.Catalog2 != item.Catalog2)
            {
                variant.Catalog2 = item.Catalog2;
                isModified = true;
            }
            if (variant.Catalog3 != item.Catalog3)
            {
                variant.Catalog3 = item.Catalog3;
                isModified = true;
            }
            // Loaded at 5 with the parent now at 7, a variant at 5 becomes 7, while a variant at 3
            // keeps 3.
            if (_vatGroupId != item.VatGroupId && _vatGroupId == variant.VatGroupId)
            {
                variant.VatGroupId = item.VatGroupId;
                isModified = true;
            }
            if (isModified)
            {
                _modifiedVariants.Remove(variant);
                _modifiedVariants.Add(variant);
            }
        }

        if ((_modifiedVariants.Count > 0 || _deletedVariants.Count > 0) && !LicensedItemTypeManager.CheckAddonLicense(true))
            return false;

        // The parent's HasAddonUnitItems follows from the variants stored under its id.
        foreach (var variant in _modifiedVariants)
        {
            if (_deletedVariants.Contains(variant))
                continue;

            // Setting ParentId here stores new variants under the committed parent's id.
            variant.ParentId = item.Id;
            variant.CommitChanges();
            // The localization commit needs the variant's id, so it follows variant.CommitChanges.
            if (_variantNameLocalizations.TryGetValue(variant, out var localizationSet))
                localizationSet.CommitChanges(variant.Id);
        }
        foreach (var variant in _deletedVariants)
        {
            if (variant.Id < 0)
                continue;

            // Allowed marks the variant deleted, sets group 1 and saves it. Operations or
            // references leave it untouched, and any other answer calls Delete.
            var permission = Item.RequestDelete(variant.Id);
            switch (permission)
            {
                case DeletePermission.Allowed:
                    variant.Deleted = true;
                    variant.GroupId = 1;
                    variant.CommitChanges();
                    break;
                case DeletePermission.AssignedToOperations:
                case DeletePermission.Referenced:
                    continue;
                default:
                    variant.Delete();
                    break;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Fails with a warning when a kept variant uses the parent's own unit; with parent unit pcs, a
    /// variant also in pcs blocks saving.
    /// </summary>
    public override bool Validate(Item item)
    {
        if (_variants.Except(_deletedVariants).All(v => v.MUnit != item.MUnit))
            return true;

        MessageError.ShowDialog(Translator.GetString("Item variants contain invalid data"), ErrorSeverity.Warning);
        return false;
    }
}
