/*
 * A ChooseEdit dialog that lists the tag stamps held by EslTagServer. Each stamp is joined to the
 * item whose ESL tag property holds the same text and to a label template name. GetAllEntities
 * builds the grid model from LoadAllEslTags. New and Edit open ItemTagEditDialog, save on OK and
 * then call OnEntitiesChanged. Deleting removes the stamp and clears the matching item property.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Gtk;
using Item = Warehouse.Business.Entities.Item;

internal sealed class ItemPropertyChooseDialog: ChooseEdit<ItemEditData>
{
    public ItemPropertyChooseDialog()
    {
        pickMode = false;
        Initialize();
        // Rows carry no groups, and GetEntityGroups returns null, so the group grid and its button
        // are hidden once Initialize has run.
        algGridGroups.Visible = false;
        btnGroups.Visible = false;
    }

    public override string[] SelectedEntitiesText
    {
        get { return this.SelectedItems.Select(x => x.GetItemName()).ToArray(); }
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();
        dlgChooseEdit.Icon = FormHelper.LoadImage("tag_16x16.ico").Pixbuf;
        InitializeFormStrings();
        // New, edit and delete are each allowed only when the restriction tree grants their key.
        // Delete checks DELETE_IMPORTED_ALLESLTAG.
        newAllowed = BusinessDomain.RestrictionTree.HasAccess("CREATE_ALLESLTAG");
        editAllowed = BusinessDomain.RestrictionTree.HasAccess("EDIT_ALLESLTAG");
        deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("DELETE_IMPORTED_ALLESLTAG");
        this.btnImport.Visible = false;
        this.btnExport.Visible = false;
        InitializeGrid();
    }

    protected override string KeyForKeyboardBindings
    {
        get { return "ALLESLTAG_LIST"; }
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgChooseEdit.Title = Translator.GetString("AllEslTagsDialogNamedTitle");
        btnNew.SetChildLabelText(Translator.GetString("CommonStrings", "AddButtonText"));
        btnDelete.SetChildLabelText(Translator.GetString("DeleteButtonText"));
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();
        // The width fractions 0.3, 0.3 and 0.4 add up to 1.0 across the three columns.
        var newController = new ColumnController
        {
            new Column(Translator.GetString("NameColumn"), "Name", 0.3, "Name") { MinWidth = 120 },
            new Column(Translator.GetString("ProductColumn"), "ProductName", 0.3, "ProductName") { MinWidth = 100 },
            new Column(Translator.GetString("DescriptionColumn"), "Description", 0.4, "Description") { MinWidth = 150 }
        };
        grid.ColumnController = newController;
        grid.RowsDraggable = false;
        ReinitializeGrid(true, null);
    }

    protected override void GetAllEntities(string groupListName)
    {
        List<ItemEditData> data = LoadAllEslTags();
        entities = new BindingListModel<ItemEditData>(data, true);
        // Filtering uses only the Name and Description properties.
        entities.FilterProperties.Add("Name");
        entities.FilterProperties.Add("Description");
        grid.Model = entities;
    }

    private static List<ItemEditData> LoadAllEslTags()
    {
        // Each raw tag pairs the tag text (Key) with a label template id (Value). The item cache
        // is fully loaded first so the GetById calls in the loop can find items.
        var rawTags = EslTagServer.LoadTagStamps();
        var allItemProperties = ItemProperty.GetAll((long?)null, ItemEslTagProperty.StaticTypeId, (long?)null);
        var allSuppliersDict = LabelTemplate.GetAll().ToDictionary(s => s.Id, s => s.Name);
        Item.Cache.EnsureCompleteLoad();

        // Row ids count up from 1 in load order, so the same tag can get a different id after a
        // reload.
        long rowId = 1;
        var result = new List<ItemEditData>();

        foreach (var rawTag in rawTags)
        {
            var tagValue = rawTag.Key;
            var supplierId = rawTag.Value;
            string supplierName;
            // A template id with no match leaves supplierName null, which is stored as an empty
            // string.
            allSuppliersDict.TryGetValue(supplierId, out supplierName);

            // The first property whose text equals the tag, ignoring case, links the tag to a
            // product. If there is no such property, or its item is not in the cache, the product
            // id stays 0 and the name stays empty. Each tag scans the whole property list.
            var prop = allItemProperties.FirstOrDefault(p =>
                !string.IsNullOrEmpty(p.StringValue) &&
                string.Equals(p.StringValue, tagValue, StringComparison.OrdinalIgnoreCase));

            long productId = 0;
            string productName = string.Empty;
            if (prop != null)
            {
                var item = Item.Cache.GetById(prop.ItemId);
                if (item != null)
                {
                    productId = item.Id;
                    productName = item.Name;
                }
            }

            var row = new ItemEditData();
            row.SetItemId(rowId++);
            row.SetItemName(tagValue);
            row.SetCategoryId(supplierId);
            row.SetCategoryName(supplierName ?? string.Empty);
            row.SetTagItemId(productId);
            row.SetTagValue(productName);
            result.Add(row);
        }

        return result;
    }

    protected override void btnEdit_Clicked(object sender, System.EventArgs e)
    {
        // With no focused row the value is -1. An index past the model's end throws
        // ArgumentOutOfRangeException, which is handled the same way.
        int focusedRow = grid.FocusedRow;
        if (focusedRow < 0) return;
        ItemEditData row;
        try { row = entities[focusedRow]; }
        catch (System.ArgumentOutOfRangeException) { return; }

        selectedId = row.GetItemId();
        using (var dialog = new ItemTagEditDialog(row))
        {
            // Cancel returns before OnEntitiesChanged, so that call happens only after SaveTags.
            if (dialog.Run() != ResponseType.Ok) return;
            dialog.SaveTags();
        }
        this.OnEntitiesChanged();
    }

    protected override void btnNew_Clicked(object sender, System.EventArgs e)
    {
        selectedId = null;
        using (var dialog = new ItemTagEditDialog(null))
        {
            if (dialog.Run() != ResponseType.Ok) return;
            dialog.SaveTags();
        }
        this.OnEntitiesChanged();
    }

    protected override bool DeleteEntity(ItemEditData entity, Dictionary<DeletePermission, bool> answers)
    {
        // The stamp is removed by its tag text. Then the first property holding that text,
        // ignoring case, is cleared and committed, which unlinks the product. The answers
        // dictionary is not read, and the result is always true.
        EslTagServer.RemoveTagStamp(entity.GetItemName());
        var property = ItemProperty.GetAll((long?)null, ItemEslTagProperty.StaticTypeId, (long?)null)
            .FirstOrDefault(p => !string.IsNullOrEmpty(p.StringValue) && string.Equals(p.StringValue, entity.GetItemName(), StringComparison.OrdinalIgnoreCase));
        if (property != null)
        {
            property.StringValue = string.Empty;
            property.CommitChanges();
        }
        return true;
    }

    protected override bool AskDeleteSingleEntity(ItemEditData entity)
    {
        // An empty tag value means no linked product, so a short question is shown. Otherwise the
        // question also names the product.
        string question = string.IsNullOrEmpty(entity.GetTagValue())
                ? string.Format(Translator.GetString("QuestionDeleteEslTag"), entity.GetItemName())
                : string.Format(Translator.GetString("QuestionDeleteEslTagWithProduct"), entity.GetItemName(), entity.GetTagValue());
        using (var messageDialog = new MessageOkCancel(Translator.GetString("DialogDeleteTitle"), null, question, "btnNo"))
            return messageDialog.Run() == ResponseType.Ok;
    }

    protected override bool AskDeleteMultipleEntities(int count)
    {
        // The count fills the placeholder in the multi-delete question.
        using (var messageDialog = new MessageOkCancel(Translator.GetString("ConfirmDeleteMany"),
            null,
            string.Format(Translator.GetString("QuestionDeleteManyEslTags"), count), "btnNo"))
            return messageDialog.Run() == ResponseType.Ok;
    }

    protected override long[] GetEntityGroups(ItemEditData entity)
    {
        return null;
    }
}
