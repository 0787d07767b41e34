/*
 * Lets the user create or edit an ESL tag: a tag id, a label template taken from
 * LabelTemplate.GetAll, and an optional item found by its name. The constructor builds the form
 * and, when given ItemEditData, fills it in and locks the tag id. btnOK_Clicked validates the
 * input and only then closes the dialog through the base class. SaveTags does no checks of its
 * own, so it relies on that validation; its cast of the template value, for one, fails on null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Assign <see cref="ItemEslTagProperty"/> value to <see cref="Item"/>
/// </summary>
internal sealed class ItemTagEditDialog : EditNew
{
    /// <summary>
    /// Null when creating a tag. Otherwise it decides the title, the prefilled fields, whether the
    /// duplicate check runs, and which item SaveTags unassigns.
    /// </summary>
    private readonly ItemEditData editedData;
    private readonly Entry edtItemName;
    private readonly ComboBox cboCategory;
    private readonly Entry entEslLabelTagId;

    /// <summary>
    /// Created on the first autocomplete request and then reused.
    /// </summary>
    private IManageableListModel<Item> chooseItemModel;
    
    public ItemTagEditDialog(ItemEditData editedData)
    {
        this.editedData = editedData;

        dlgEditNew.Title = editedData == null ? Translator.GetString(StringResolver.Lookup(-1335693942)) : Translator.GetString(StringResolver.Lookup(-1335693935));
        dlgEditNew.Icon = FormHelper.LoadImage(StringResolver.Lookup(-1335694881)).Pixbuf;

        // === build the content form ===
        var table = new Table(4, 3, false)
                    {
                        ColumnSpacing = 4,
                        RowSpacing = 2
                    };

        entEslLabelTagId = new Entry { WidthChars = 30 };

        table.Attach(new Label(Translator.GetString(StringResolver.Lookup(-1335693914))) { Xalign = 0 }, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        table.Attach(entEslLabelTagId, 1, 3, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        // Each template becomes an id/name pair; the id is what GetSelectedCategoryId returns and
        // SaveTags stores with the tag.
        var categories = LabelTemplate.GetAll().Select(template => new KeyValuePair<long, string>(template.Id, template.Name)).ToList();

        cboCategory = new ComboBox();
        // For a new tag the preselected value passed is null.
        cboCategory.Load(categories, StringResolver.Lookup(-1335693912), StringResolver.Lookup(-1335693730), editedData?.GetCategoryId());
		cboCategory.SetEllipsize(Pango.EllipsizeMode.End);
        table.Attach(new Label(Translator.GetString(StringResolver.Lookup(-1335693758))) { Xalign = 0 }, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        table.Attach(cboCategory, 1, 3, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        // Item picker
        edtItemName = new Entry();

        var btnChooseItem = new Button { Label = StringResolver.Lookup(-1335693710) };
		// The instance is not kept; it is wired to edtItemName and gets its item list through
		// GetChooseItemModel.
		_ = new EntryAutoComplete<Item>(StringResolver.Lookup(-1335701175)) { Entry = edtItemName, OnModelRequested = GetChooseItemModel };
        ChooseFieldHelper.AttachHandlers(edtItemName, btnChooseItem, DataField.ItemName);

        // An empty tag value means no item is linked, and the entry stays blank.
        if (editedData != null && !string.IsNullOrEmpty(editedData.GetTagValue()))
            edtItemName.Text = editedData.GetTagValue();

        table.Attach(new Label(Translator.GetString(StringResolver.Lookup(-1335693704))) { Xalign = 0 }, 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        table.Attach(edtItemName, 1, 2, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
        table.Attach(btnChooseItem, 2, 3, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        // go for the width
        const int width = 400;
        // An empty label one pixel high that spans all three columns of the last row makes the
        // table at least 400 pixels wide.
        table.Attach(new Label
                     {
                         WidthRequest = width,
                         HeightRequest = 1
                     }, 0, 3, 3, 4, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

        table.ShowAll();
        algContents.Add(table);

        // The tag id is read-only when editing because SaveTags keys both the stamp and the item
        // property on it.
        if (editedData != null)
        {
            entEslLabelTagId.Text = editedData.GetItemName();
            entEslLabelTagId.Sensitive = false;
        }
    }

    /// <summary>
    /// Trimmed, so " A1 " and "A1" are the same tag in the checks and when saved.
    /// </summary>
    public string GetNameText() => entEslLabelTagId.Text.Trim();

    /// <summary>
    /// Throws when no template is selected, because null cannot be unboxed to long; btnOK_Clicked
    /// rejects that case first.
    /// </summary>
    public long GetSelectedCategoryId() => (long)cboCategory.GetSelectedValue();

    private IManageableListModel<Item> GetChooseItemModel() => chooseItemModel ?? (chooseItemModel = Item.GetForAutoComplete(false));

    private Item GetSelectedItem()
    {
        // A blank entry gives null without a lookup in Item.Cache.
        string itemName = edtItemName.Text.Trim();
        if (string.IsNullOrEmpty(itemName))
            return null;

        return Item.Cache.GetByName(itemName);
    }

	/// <summary>
	/// Checks stop at the first failure with a warning and leave the dialog open: tag id present,
	/// not already used, template chosen, item name resolvable.
	/// </summary>
	protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(entEslLabelTagId.Text))
        {
            MessageError.ShowDialog(Translator.GetString(StringResolver.Lookup(-1335693801)), ErrorSeverity.Warning);
            return;
        }

        // The check runs only for new tags and ignores case, so "a1" clashes with an existing
        // "A1".
        if (editedData == null && EslTagServer.LoadTagStamps().Keys.Any(key => string.Equals(key, GetNameText(), StringComparison.OrdinalIgnoreCase)))
        {
            MessageError.ShowDialog(Translator.GetString(StringResolver.Lookup(-1335693761)), ErrorSeverity.Warning);
            return;
        }

        var cboSelectedValue = cboCategory.GetSelectedValue();
        if (cboSelectedValue == null)
        {
            MessageError.ShowDialog(Translator.GetString(StringResolver.Lookup(-1335693621)), ErrorSeverity.Warning);
            return;
        }

        // A blank item name is allowed and means no item.
        if(!string.IsNullOrWhiteSpace(edtItemName.Text) && GetSelectedItem() == null)
        {
            MessageError.ShowDialog(Translator.GetString(StringResolver.Lookup(-1335693589)), ErrorSeverity.Warning);
            return;
        }

        base.btnOK_Clicked(sender, e);
    }

    public void SaveTags()
    {
        EslTagServer.SetTagStamp(GetNameText(), GetSelectedCategoryId());

        // Every ItemEslTagProperty is loaded once, and both the unassign and the assign lookups
        // search this one list.
        IEnumerable<ItemProperty> itemProperties = ItemProperty.GetAll(null, ItemEslTagProperty.StaticTypeId);

        var selectedItem = GetSelectedItem();
        // 0 means no item on either side. Example: a tag held by item 5 moved to item 8 clears 5
        // and sets 8; choosing 5 again touches neither; clearing the name clears only 5.
        long selectedItemId = selectedItem?.Id ?? 0;
        long itemIdToUnassign = editedData?.GetTagItemId() ?? 0;

        if (itemIdToUnassign > 0 && itemIdToUnassign != selectedItemId)
        {
            // Only a property that still holds this tag id, compared without case, is cleared.
            var itemPropertyToUnassign = itemProperties.FirstOrDefault(ip =>
                ip.ItemId == itemIdToUnassign && string.Equals(ip.StringValue, GetNameText(),
                    StringComparison.OrdinalIgnoreCase));

            if (itemPropertyToUnassign != null)
            {
                // The property is kept with an empty value rather than deleted.
                itemPropertyToUnassign.StringValue = string.Empty;
                itemPropertyToUnassign.CommitChanges();
            }
        }

        if (selectedItemId > 0 && selectedItemId != itemIdToUnassign)
        {
            // Matches by item id alone, so any tag the item already holds is overwritten by this
            // one.
            var itemPropertyToAssign = itemProperties.FirstOrDefault(ip => ip.ItemId == selectedItemId);

			if (itemPropertyToAssign == null)
            {
                itemPropertyToAssign = new ItemEslTagProperty
                                       {
                                           ItemId = selectedItemId,
                                           TypeId = ItemEslTagProperty.StaticTypeId,
                                       };
            }

			itemPropertyToAssign.StringValue = GetNameText();
            itemPropertyToAssign.CommitChanges();
        }
    }
}
