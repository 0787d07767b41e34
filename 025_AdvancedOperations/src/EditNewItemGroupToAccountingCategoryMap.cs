using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Dialog mapping each items group (by its code) to one of the hotel's accounting categories, with
/// the category of what no group's category names; the map changes only on OK.
/// </summary>
internal sealed class EditNewItemGroupToAccountingCategoryMap : EditNew
{
    private readonly AccountingCategoryItemMap map;
    private readonly ComboBox cboDefault = new ComboBox();
    private readonly Dictionary<string, ComboBox> groupCategories = new Dictionary<string, ComboBox>();

    public EditNewItemGroupToAccountingCategoryMap(AccountingCategoryItemMap map, Dictionary<string, string> categories)
    {
        this.map = map;
        dlgEditNew.Title = Translator.GetString("Accounting categories");
        var choices = new[] { new KeyValuePair<string, string>(string.Empty, string.Empty) }.Concat(categories).ToList();
        var rows = new VBox { Spacing = 4 };

        void AddRow(string label, ComboBox categoryBox, string category)
        {
            categoryBox.Load(choices, "Key", "Value", category ?? string.Empty);
            var row = new HBox { Spacing = 4 };
            row.PackStart(new Label(label) { Xalign = 0, WidthRequest = 200 }, false, true, 0);
            row.PackStart(categoryBox, true, true, 0);
            rows.PackStart(row, false, true, 0);
        }

        AddRow(Translator.GetString("Default category:"), cboDefault, map.DefaultAccountingCategory);
        foreach (ItemsGroup group in ItemsGroup.GetAll().Where(group => !string.IsNullOrEmpty(group.Code)))
        {
            groupCategories[group.Code] = new ComboBox();
            AddRow(group.Name, groupCategories[group.Code], map.GetUsedAccountingCategory(group.Code));
        }

        var scrolled = new ScrolledWindow { HeightRequest = 300, WidthRequest = 450 };
        scrolled.AddWithViewport(rows);
        scrolled.ShowAll();
        algContents.Add(scrolled);
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        map.DefaultAccountingCategory = cboDefault.GetSelectedValue<string>();
        foreach (var groupCategory in groupCategories)
            map.Categories[groupCategory.Key] = groupCategory.Value.GetSelectedValue<string>();
        base.btnOK_Clicked(sender, e);
    }
}
