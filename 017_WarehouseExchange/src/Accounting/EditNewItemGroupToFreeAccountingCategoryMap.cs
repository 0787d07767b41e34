using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Exchange.Accounting
{
	/// <summary>
	/// Edits the accounting category each items group is exported under: a row per group with the
	/// category typed beside it. OK puts the categories typed into the map (an empty one unmaps its group).
	/// </summary>
	class EditNewItemGroupToFreeAccountingCategoryMap : DialogBase
	{
		readonly Dialog dlgEditMap;
		readonly AccountingCategoryItemMap map;
		readonly Dictionary<string, Entry> categories = new Dictionary<string, Entry> ();

		public override Dialog DialogControl => dlgEditMap;

		public EditNewItemGroupToFreeAccountingCategoryMap (AccountingCategoryItemMap map)
		{
			this.map = map;
			dlgEditMap = new Dialog { Title = Translator.GetString ("Accounting category and Items Group mapping") };
			List<ItemsGroup> groups = ItemsGroup.GetAll ();
			var table = new Table ((uint) groups.Count + 1, 2, false) { ColumnSpacing = 6, RowSpacing = 2, BorderWidth = 6 };
			table.Attach (new Label (Translator.GetString ("Items group")) { Xalign = 0 }, 0, 1, 0, 1);
			table.Attach (new Label (Translator.GetString ("Accounting category")) { Xalign = 0 }, 1, 2, 0, 1);
			uint row = 1;
			foreach (ItemsGroup group in groups) {
				var txtCategory = new Entry { Name = "txtCategory" + group.Code, Text = map.GetUsedAccountingCategory (group.Code) };
				categories [group.Code] = txtCategory;
				table.Attach (new Label (group.Name) { Xalign = 0 }, 0, 1, row, row + 1);
				table.Attach (txtCategory, 1, 2, row, row + 1);
				row++;
			}
			dlgEditMap.VBox.PackStart (new ScrolledWindow { table }, true, true, 0);
			dlgEditMap.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel);
			dlgEditMap.AddButton (Translator.GetString ("OK"), ResponseType.Ok);
			dlgEditMap.SetDefaultSize (400, 400);
			dlgEditMap.VBox.ShowAll ();
			dlgEditMap.Response += (sender, e) => {
				if (e.ResponseId == ResponseType.Ok)
					SaveCategories ();
			};
			Initialize ();
		}

		void SaveCategories ()
		{
			foreach (KeyValuePair<string, Entry> pair in categories) {
				string category = pair.Value.Text.Trim ();
				if (category.Length > 0)
					map.Categories [pair.Key] = category;
				else
					map.Categories.Remove (pair.Key);
			}
		}
	}
}
