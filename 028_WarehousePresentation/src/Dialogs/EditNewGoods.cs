/*
 * A Gtk dialog for creating or editing one stock item. It loads an Item into text entries, three
 * barcode grids, combo boxes, price entries and a groups panel, and on Save writes them back into
 * that same Item. InitializeForm runs setup in a fixed order: strings first, then entries (which
 * replace a null item with a new one), then the barcode grids, then add-in pages and widgets, and
 * only then wires the handlers. Each barcode grid edits a List<string> that always keeps at least
 * one row, and GetBarcode joins a list into one comma-separated string. On Save, Validate checks
 * prices, the project and the item's own rules; add-in pages and widgets then validate and commit
 * before the dialog responds Ok. Static events let other code observe the start, completion and
 * cancellation of every edit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using JetBrains.Annotations;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
	public class EditNewGoods : DialogBase
	{
		/// <summary>
		/// Page indexes of the editor's own notebook tabs, in tab order. Code switches tabs by
		/// casting these to int, and add-in pages are appended after Groups.
		/// </summary>
		enum NotebookPages
		{
			BasicInfo = 0,
			Barcodes,
			AdditionlaInfo,
			Prices,
			Groups
		}

		#region Form widgets

        [Glade.Widget] Gtk.Dialog dlgEditNewGoods = null;
		[Glade.Widget] Gtk.Notebook nbkMain = null;
		[Glade.Widget] Gtk.Table tblGeneral = null;
		/// <summary>
		/// Add-in pages that loaded successfully, in notebook order. Each page keeps the tab index
		/// it was given, so btnOK_Clicked can jump to a page that refuses to validate.
		/// </summary>
		List<IEditNewItemPage> pages;
		[Glade.Widget] Gtk.Button btnOK = null;
		[Glade.Widget] Gtk.Button btnCancel = null;
		#region Tab General information
		[Glade.Widget] Gtk.Label lblBasicInfoTab = null;
		[Glade.Widget] Gtk.Label lblCode = null;
		[Glade.Widget] Gtk.Label lblName = null;
		[Glade.Widget] Gtk.Label lblDisplayName = null;
		[Glade.Widget] Gtk.Label lblCatalogNumbers = null;
		[Glade.Widget] Gtk.Label lblCodVes = null;
		[Glade.Widget] Gtk.Label lblDescription = null;
		[Glade.Widget] Gtk.Entry txtCode = null;
        [Glade.Widget] Gtk.Button btnGenerateCode = null;
        [Glade.Widget] Gtk.Entry txtProekt = null;
        [Glade.Widget] Gtk.Button btnProekt = null;
        
        [Glade.Widget] Gtk.Entry txtName = null;
        [Glade.Widget] Gtk.Entry txtDisplayName = null;
		[Glade.Widget] Gtk.Entry txtCatalogNumber1 = null;
		[Glade.Widget] Gtk.Entry txtCatalogNumber2 = null;
		[Glade.Widget] Gtk.Entry txtCatalogNumber3 = null;
		[Glade.Widget] Gtk.SpinButton spbCodVes = null;
		[Glade.Widget] Gtk.Button btnCodVes = null;
		[Glade.Widget] Gtk.CheckButton chkbtnDel = null;
		[Glade.Widget] Gtk.Entry txtDescription = null;
		#endregion Tab General information
		#region Tab Barcode
		[Glade.Widget] Gtk.Label lblBarcodesTab = null;
		[Glade.Widget] Gtk.Label lblbarcode = null;
		/// <summary>
		/// Receives focus when Shift+Tab leaves the first cell of a barcode grid, so focus moves
		/// out of the grid.
		/// </summary>
		[Glade.Widget] Gtk.Alignment alignmentFocusStopper = null;
		[Glade.Widget] Gtk.ScrolledWindow scwGrid1 = null;
		[Glade.Widget] Gtk.ScrolledWindow scwGrid2 = null;
		[Glade.Widget] Gtk.ScrolledWindow scwGrid3 = null;

		#endregion Tab Barcode
        #region Tab Additinal informations

		[Glade.Widget] Gtk.Label lblAdditionalInfoTab = null;
		[Glade.Widget] Gtk.Label lblMesUnit = null;
		[Glade.Widget] Gtk.Label lblMinimalQty = null;
		[Glade.Widget] Gtk.Label lblNominalQty = null;
		[Glade.Widget] Gtk.Label lblGoodsType = null;
		[Glade.Widget] Gtk.Label lblVATGroup = null;

		[Glade.Widget] Gtk.ComboBoxEntry cboMesUnit = null;
		[Glade.Widget] Gtk.ComboBoxEntry cboMesUnit2 = null;
		[Glade.Widget] Gtk.ComboBoxEntry cboMesUnit3 = null;
		[Glade.Widget] Gtk.SpinButton spb2 = null;
		[Glade.Widget] Gtk.SpinButton spb3 = null;

		[Glade.Widget] Gtk.ComboBox cboGoodsType = null;
		[Glade.Widget] Gtk.Entry txtMinimalQty = null;
		[Glade.Widget] Gtk.Entry txtNominalQty = null;
		[Glade.Widget] Gtk.ComboBox cboVATGroup = null;
		#endregion Tab Additinal informations
		#region Tab Prices
		[Glade.Widget] Gtk.Table tblPrices = null;
		[Glade.Widget] Gtk.Label lblPricesTab = null;
		[Glade.Widget] Gtk.Label lblTradePrice = null;
		[Glade.Widget] Gtk.Label lblRegularPrice = null;
		[Glade.Widget] Gtk.Label lblPriceGroup1 = null;
		[Glade.Widget] Gtk.Label lblPriceGroup2 = null;
		[Glade.Widget] Gtk.Label lblPriceGroup3 = null;
		[Glade.Widget] Gtk.Label lblPriceGroup4 = null;
		[Glade.Widget] Gtk.Label lblPriceGroup5 = null;
		[Glade.Widget] Gtk.Label lblPriceGroup6 = null;
		[Glade.Widget] Gtk.Label lblPriceGroup7 = null;
		[Glade.Widget] Gtk.Label lblPriceGroup8 = null;

		[Glade.Widget] Gtk.Entry txtTradePrice = null;
		[Glade.Widget] Gtk.Entry txtRegularPrice = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup1 = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup2 = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup3 = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup4 = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup5 = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup6 = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup7 = null;
		[Glade.Widget] Gtk.Entry txtPriceGroup8 = null;

		#endregion Tab Prices
		#region Tab Groups
		[Glade.Widget] Gtk.Label lblGroupsTab = null;
		[Glade.Widget] Gtk.Alignment algGroups = null;
		#endregion Tab Groups

		#endregion Form widgets

		/// <summary>
		/// The item being edited. A null value at construction means a new item; InitializeEntries
		/// replaces it with a new Item, so it is non-null once setup is done. GetGoods writes into
		/// this same instance and returns it.
		/// </summary>
		private Item goods;
		private ItemsGroupsEditPanel gEditPanel;
		/// <summary>
		/// Group preselected in the groups panel, used only when the dialog opens without an item.
		/// </summary>
		private int? defaultGroupId;
        private Proekt proekt;
        /// <summary>
        /// Project id resolved from the project entry's text in Validate and copied into the item
        /// by GetGoods. It stays 0 until Validate reaches that step.
        /// </summary>
        private int proektid;
		/// <summary>
		/// The name text as it was before the latest change. txtName_Changed uses it to tell
		/// whether the display name is still following the name.
		/// </summary>
		private string oldName;

		/// <summary>
		/// Set by OK_CanActivateAccel while a barcode cell is being edited on the Barcodes tab or
		/// while Save has focus. The next btnOK_Clicked clears it and returns without saving.
		/// </summary>
		private bool acceleratorCancelled = false;

		/// <summary>
		/// Backing lists of the three barcode grids, one code per row. Each starts with a single
		/// empty row, and DeleteGridRow never leaves a list empty, so each grid always has a cell
		/// to edit.
		/// </summary>
		private List<string> barcodes1 = new List<string>(new string[] { "" });
		private List<string> barcodes2 = new List<string>(new string[] { "" });
		private List<string> barcodes3 = new List<string>(new string[] { "" });

		private ListView gridBarcodes1;
		private ListView gridBarcodes2;
		private ListView gridBarcodes3;

		/// <summary>
		/// Maps each price entry to its invalid-value message. Validate and
		/// CheckPricesSaleLessThanPurchase both walk it in insertion order.
		/// </summary>
		private OrderedDictionary orderedDictionary;

		public override Gtk.Dialog DialogControl
		{
			get { return dlgEditNewGoods; }
		}

		/// <summary>
		/// A null goods opens the dialog for a new item.
		/// </summary>
		/// <summary>Raised when an item is opened for editing, with the item as it was loaded.</summary>
		public static event EventHandler<EditItemArgs> EditItemStarted;
		/// <summary>Raised when the editor is accepted, with the item holding the values entered.</summary>
		public static event EventHandler<EditItemArgs> EditItemCompleted;
		/// <summary>
		/// Raised when Cancel is pressed, with the item as it stands; for a new item this is the
		/// Item created during setup. Like the other two edit events it is static, so its handlers
		/// hear every instance of the dialog.
		/// </summary>
		public static event EventHandler<EditItemArgs> EditItemCancelled;
		/// <summary>Raised when the user leaves a price entry whose value was changed.</summary>
		public event EventHandler<PriceEventArgs> PriceChanged;

		/// <summary>The entry of the item's code.</summary>
		public Gtk.Entry CodeEntry => txtCode;

		/// <summary>
		/// Add-in widgets beside the general tab that loaded and attached without an exception.
		/// btnOK_Clicked validates and commits each of them.
		/// </summary>
		List<EditNewItemAdditionalInfoWidget> additionalInfoWidgets = new List<EditNewItemAdditionalInfoWidget>();

		public EditNewGoods(Item goods)
		{
			this.goods = goods;
			Initialize();
		}

		/// <summary>
		/// Works like the other constructor, except that a new item (goods null) starts in the
		/// given group.
		/// </summary>
		public EditNewGoods(Item goods, int? defaultGroupId)
		{
			this.goods = goods;
			this.defaultGroupId = defaultGroupId;
			Initialize();
		}

        /// <summary>
        /// Loads the Glade layout and binds the widget fields, then runs setup in an order the
        /// steps rely on. InitializeFormStrings must still see goods as null to title the dialog.
        /// InitializeEntries then creates the new item, so EditItemStarted and InitializePages
        /// always receive a non-null item.
        /// </summary>
        protected override void InitializeForm()
        {
			Glade.XML gxml = FormHelper.LoadGladeXML("Dialogs.EditNewGoods.glade", "dlgEditNewGoods");
			gxml.Autoconnect(this);

			dlgEditNewGoods.Icon = FormHelper.LoadImage("Icons.Goods16.png").Pixbuf;
			ComponentHelper.SetChildImage(btnOK, null, FormHelper.LoadImage("Icons.Ok24.png"));
			ComponentHelper.SetChildImage(btnCancel, null, FormHelper.LoadImage("Icons.Cancel24.png"));
			dlgEditNewGoods.Default = btnOK;

			// Tab order of the price entries. The loop below reads this same array, so it also
			// decides which entries raise PriceChanged.
			tblPrices.FocusChain = new Gtk.Widget[] { txtTradePrice, txtRegularPrice, txtPriceGroup1,
                txtPriceGroup2, txtPriceGroup3, txtPriceGroup4, txtPriceGroup5,
                txtPriceGroup6, txtPriceGroup7, txtPriceGroup8 };

			base.InitializeForm();
			InitializeFormStrings();
			InitializeEntries();
			// Raised after InitializeEntries, so handlers see the filled item, but before the
			// add-in pages have loaded it.
			EditItemStarted?.Invoke(this, new EditItemArgs(goods));
			InitializeGrid();
			InitializePages();

			btnGenerateCode.Clicked += new EventHandler(btnGenerateCode_Clicked);
            btnProekt.Clicked += new EventHandler(btnProekt_Clicked);
			btnCodVes.Clicked += new EventHandler(btnCodVes_Clicked);
			dlgEditNewGoods.KeyPressEvent += new Gtk.KeyPressEventHandler(dlgEditNewGoods_KeyPressEvent);
			dlgEditNewGoods.Shown += new EventHandler(dlgEditNewGoods_Shown);
			// Captured after InitializeEntries filled the name and before the handler is attached,
			// so the first change is compared against the loaded name.
			oldName = txtName.Text;
			txtName.Changed += new EventHandler(txtName_Changed);

			// store price group as Gtk.Entry data
			txtTradePrice.Data.Add(0, PriceGroup.WholesalePrice);
			txtRegularPrice.Data.Add(0, PriceGroup.RetailPrice);
			txtPriceGroup1.Data.Add(0, PriceGroup.PriceGroup1);
			txtPriceGroup2.Data.Add(0, PriceGroup.PriceGroup2);
			txtPriceGroup3.Data.Add(0, PriceGroup.PriceGroup3);
			txtPriceGroup4.Data.Add(0, PriceGroup.PriceGroup4);
			txtPriceGroup5.Data.Add(0, PriceGroup.PriceGroup5);
			txtPriceGroup6.Data.Add(0, PriceGroup.PriceGroup6);
			txtPriceGroup7.Data.Add(0, PriceGroup.PriceGroup7);
			txtPriceGroup8.Data.Add(0, PriceGroup.PriceGroup8);
			// Each entry gets its own changed flag through the closure. On focus-out the event
			// fires only if the text changed since the last report and parses as a currency
			// expression. For example, typing 12.50 and tabbing away raises one PriceChanged for
			// that entry's price group; tabbing through again without typing raises nothing.
			foreach (Gtk.Entry price in tblPrices.FocusChain) {
				bool changed = false;
				price.Changed += delegate { changed = true; };
				price.FocusOutEvent += delegate {
					if (!changed || !Currency.IsValidExpression(price.Text))
						return;
					// The flag is reset only after a valid report, so an invalid text that is
					// fixed later still reports on the next focus-out.
					changed = false;
					PriceChanged?.Invoke(this, new PriceEventArgs { PriceGroup = (PriceGroup) price.Data[0], Value = Currency.ParseExpression(price.Text, PriceType.Sale) });
				};
			}

			// order is important
			orderedDictionary = new OrderedDictionary();
			// Validate reports only the first invalid price in this order, and the low-price
			// warnings are asked in this order too.
			orderedDictionary.Add(txtTradePrice,
				Translator.GetString("Invalid wholesale price value!"));
			orderedDictionary.Add(txtRegularPrice,
				Translator.GetString("Invalid retail price value!"));
			orderedDictionary.Add(txtPriceGroup1,
				Translator.GetString("Invalid price group 1 value!"));
			orderedDictionary.Add(txtPriceGroup2,
				Translator.GetString("Invalid price group 2 value!"));
			orderedDictionary.Add(txtPriceGroup3,
				Translator.GetString("Invalid price group 3 value!"));
			orderedDictionary.Add(txtPriceGroup4,
				Translator.GetString("Invalid price group 4 value!"));
			orderedDictionary.Add(txtPriceGroup5,
				Translator.GetString("Invalid price group 5 value!"));
			orderedDictionary.Add(txtPriceGroup6,
				Translator.GetString("Invalid price group 6 value!"));
			orderedDictionary.Add(txtPriceGroup7,
				Translator.GetString("Invalid price group 7 value!"));
			orderedDictionary.Add(txtPriceGroup8,
				Translator.GetString("Invalid price group 8 value!"));
		}

		/// <summary>
		/// The title depends on whether goods is null, which holds only before InitializeEntries
		/// runs for a new item.
		/// </summary>
		protected override void InitializeFormStrings()
		{
			base.InitializeFormStrings();

			if (goods != null)
				dlgEditNewGoods.Title = Translator.GetString("Edit Item");
			else
				dlgEditNewGoods.Title = Translator.GetString("New Item");

			// tab Basic Info
			ComponentHelper.SetLabelText(lblBasicInfoTab, Translator.GetString("General information"));
			ComponentHelper.SetLabelText(lblCode, Translator.GetString("Code:"));
			ComponentHelper.SetLabelText(lblName, Translator.GetString("Item:"));
			ComponentHelper.SetLabelText(lblDisplayName, Translator.GetString("Display name:"));
			ComponentHelper.SetLabelText(lblCatalogNumbers, Translator.GetString("Catalogue:"));
			ComponentHelper.SetLabelText(lblCodVes, Translator.GetString("Code weight goods:"));
			ComponentHelper.SetLabelText(lblDescription, Translator.GetString("Description:"));
			
			// tab Barcode
			ComponentHelper.SetLabelText(lblBarcodesTab, Translator.GetString("Barcodes"));
			ComponentHelper.SetLabelText(lblbarcode, Translator.GetString("Barcodes"));
			// tab Additional Information
			ComponentHelper.SetLabelText(lblAdditionalInfoTab, Translator.GetString("Additional information"));

			ComponentHelper.SetLabelText(lblMesUnit, Translator.GetString("Measure:"));
			ComponentHelper.SetLabelText(lblMinimalQty, Translator.GetString("Minimal quantity:"));
			ComponentHelper.SetLabelText(lblNominalQty, Translator.GetString("Nominal quantity:"));
			ComponentHelper.SetLabelText(lblGoodsType, Translator.GetString("Item type:"));
			ComponentHelper.SetLabelText(lblVATGroup, Translator.GetString("VAT Group:"));

			// tab Prices
			ComponentHelper.SetLabelText(lblPricesTab, Translator.GetString("Prices"));
			ComponentHelper.SetLabelText(lblTradePrice, Translator.GetString("Wholesale price:"));
			ComponentHelper.SetLabelText(lblRegularPrice, Translator.GetString("Retail price:"));
			ComponentHelper.SetLabelText(lblPriceGroup1, Translator.GetString("Price group 1:"));
			ComponentHelper.SetLabelText(lblPriceGroup2, Translator.GetString("Price group 2:"));
			ComponentHelper.SetLabelText(lblPriceGroup3, Translator.GetString("Price group 3:"));
			ComponentHelper.SetLabelText(lblPriceGroup4, Translator.GetString("Price group 4:"));
			ComponentHelper.SetLabelText(lblPriceGroup5, Translator.GetString("Price group 5:"));
			ComponentHelper.SetLabelText(lblPriceGroup6, Translator.GetString("Price group 6:"));
			ComponentHelper.SetLabelText(lblPriceGroup7, Translator.GetString("Price group 7:"));
			ComponentHelper.SetLabelText(lblPriceGroup8, Translator.GetString("Price group 8:"));

			ComponentHelper.SetChildLabelText(btnOK, null, Translator.GetString("Save"));

			// tab Groups
			ComponentHelper.SetLabelText(lblGroupsTab, Translator.GetString("Groups"));
			ComponentHelper.SetChildLabelText(chkbtnDel, null, Translator.GetString("divisible"));
			ComponentHelper.SetChildLabelText(btnOK, null, Translator.GetString("Save"));
			ComponentHelper.SetChildLabelText(btnCancel, null, Translator.GetString("Cancel"));
		}
		/// <summary>
		/// Builds the three barcode grids the same way. Each has its own column controller and one
		/// editable text column whose key and double-click handlers are bound to that grid's list.
		/// The model wraps the list, so the key handlers change the list and then move the edited
		/// cell themselves with EditGridCell.
		/// </summary>
		private void InitializeGrid()
		{
			gridBarcodes1 = new ListView();
			gridBarcodes2 = new ListView();
			gridBarcodes3 = new ListView();

			ColumnController col = new ColumnController();
			Column column1 = new Column(string.Empty, new CellText(string.Empty) { IsEditable = true }, 1.0);
			column1.ButtonPressEvent += new CellButtonPressEventHandler(Column_ButtonPressEvent1);
			column1.KeyPressEvent += new CellKeyPressEventHandler(Column_KeyPressEvent1);
			col.Add(column1);
			ColumnController col2 = new ColumnController();
			Column column2 = new Column(string.Empty, new CellText(string.Empty) { IsEditable = true }, 1.0);
			column2.ButtonPressEvent += new CellButtonPressEventHandler(Column_ButtonPressEvent2);
			column2.KeyPressEvent += new CellKeyPressEventHandler(Column_KeyPressEvent2);
			col2.Add(column2);
			ColumnController col3 = new ColumnController();
			Column column3 = new Column(string.Empty, new CellText(string.Empty) { IsEditable = true }, 1.0);
			column3.ButtonPressEvent += new CellButtonPressEventHandler(Column_ButtonPressEvent3);
			column3.KeyPressEvent += new CellKeyPressEventHandler(Column_KeyPressEvent3);
			col3.Add(column3);

			this.scwGrid1.Add(gridBarcodes1);
			this.scwGrid2.Add(gridBarcodes2);
			this.scwGrid3.Add(gridBarcodes3);

			gridBarcodes1.HeaderVisible = false;
			gridBarcodes1.Show();
			gridBarcodes2.HeaderVisible = false;
			gridBarcodes2.Show();
			gridBarcodes3.HeaderVisible = false;
			gridBarcodes3.Show();

			BindingListModel<string> modelGrid1 = new BindingListModel<string>(barcodes1, true);
			BindingListModel<string> modelGrid2 = new BindingListModel<string>(barcodes2, true);
			BindingListModel<string> modelGrid3 = new BindingListModel<string>(barcodes3, true);

			gridBarcodes1.ColumnController = col;
			gridBarcodes1.Model = modelGrid1;
			gridBarcodes1.AllowSelect = false;
			gridBarcodes1.CellsFucusable = true;
			gridBarcodes1.ManualFocusChange = true;
			gridBarcodes1.RulesHint = true;
			gridBarcodes1.CellKeyPressEvent += new CellKeyPressEventHandler(GridBarcodes_CellKeyPressEvent1);

			gridBarcodes2.ColumnController = col2;
			gridBarcodes2.Model = modelGrid2;
			gridBarcodes2.AllowSelect = false;
			gridBarcodes2.CellsFucusable = true;
			gridBarcodes2.ManualFocusChange = true;
			gridBarcodes2.RulesHint = true;
			gridBarcodes2.CellKeyPressEvent += new CellKeyPressEventHandler(GridBarcodes_CellKeyPressEvent2);

			gridBarcodes3.ColumnController = col3;
			gridBarcodes3.Model = modelGrid3;
			gridBarcodes3.AllowSelect = false;
			gridBarcodes3.CellsFucusable = true;
			gridBarcodes3.ManualFocusChange = true;
			gridBarcodes3.RulesHint = true;
			gridBarcodes3.CellKeyPressEvent += new CellKeyPressEventHandler(GridBarcodes_CellKeyPressEvent3);
		}

		/// <summary>
		/// Each numbered handler only passes its own grid and list to the shared handler.
		/// </summary>
		void GridBarcodes_CellKeyPressEvent1(object sender, CellKeyPressEventArgs args)
		{
			GridBarcodes_CellKeyPressEvent(gridBarcodes1, barcodes1, args);
		}

		void GridBarcodes_CellKeyPressEvent2(object sender, CellKeyPressEventArgs args)
		{
			GridBarcodes_CellKeyPressEvent(gridBarcodes2, barcodes2, args);
		}

		void GridBarcodes_CellKeyPressEvent3(object sender, CellKeyPressEventArgs args)
		{
			GridBarcodes_CellKeyPressEvent(gridBarcodes3, barcodes3, args);
		}

		/// <summary>
		/// Grid-level keys: Ctrl+Delete removes the edited row and marks the key handled. Shift+Tab
		/// from the first cell moves focus to alignmentFocusStopper, so focus leaves the grid.
		/// </summary>
		void GridBarcodes_CellKeyPressEvent(ListView gridBarcodes, List<string> barcodes, CellKeyPressEventArgs args)
		{
			if (KeyShortcuts.IsScreenModifierControl(args.EventKey.State)
			    && args.EventKey.Key == KeyShortcuts.DeleteKey.Key) {
				// delete row
				DeleteGridRow(gridBarcodes, barcodes);
				args.MarkAsHandled();
			}

			switch (args.EventKey.Key) {
			case Gdk.Key.ISO_Left_Tab:
				if (args.Cell.Row == 0 && args.Cell.Column == 0)
					alignmentFocusStopper.GrabFocus();
				break;
			}
		}

		/// <summary>
		/// Removes the edited row and starts editing a neighbour. With [a, b, c] and row 2 edited,
		/// the list becomes [a, b] and row 1 is edited; with row 0 edited it becomes [b, c] and row
		/// 0 is edited. A single row is replaced by one empty row instead, which keeps the list
		/// non-empty.
		/// </summary>
		void DeleteGridRow(ListView gridBarcodes, List<string> barcodes)
		{
			if (barcodes.Count > 1) {
				int col = gridBarcodes.EditedCell.Column;
				int row = gridBarcodes.EditedCell.Row;
				int deleteIndex;
				if (row == barcodes.Count - 1) {
					// last: remove and up one cell
					barcodes.RemoveAt(row);
					deleteIndex = row - 1;
				} else {
					barcodes.RemoveAt(row);
					deleteIndex = row;
				}
				EditGridCell(gridBarcodes, deleteIndex, col);
			} else {
				// only one: clear value
				barcodes.Clear();
				barcodes.Add(string.Empty);
				EditGridCell(gridBarcodes, 0, 0);
			}
		}

		void Column_KeyPressEvent1(object sender, CellKeyPressEventArgs args)
		{
			Column_KeyPressEvent(gridBarcodes1, barcodes1, args);
		}

		void Column_KeyPressEvent2(object sender, CellKeyPressEventArgs args)
		{
			Column_KeyPressEvent(gridBarcodes2, barcodes2, args);
		}

		void Column_KeyPressEvent3(object sender, CellKeyPressEventArgs args)
		{
			Column_KeyPressEvent(gridBarcodes3, barcodes3, args);
		}

		/// <summary>
		/// Moves between rows while a cell is being edited. Each move first stores the entry text
		/// into the list through EvaluateBarcode. A move past the last row appends an empty row,
		/// and a move above row 0 is dropped by EditGridCell's range check.
		/// </summary>
		void Column_KeyPressEvent(ListView gridBarcodes, List<string> barcodes, CellKeyPressEventArgs args)
		{
			switch (args.GdkKey) {
			case Gdk.Key.Tab:
			case Gdk.Key.Return:
			case Gdk.Key.KP_Enter:
				// Tab or Enter on an accepted value goes to the next row, appending one when on
				// the last row. A rejected value (empty, or too long in the last row) ends
				// editing; Enter or keypad Enter then moves focus to Save, so Enter on the
				// trailing empty row leads toward saving.
				if (args.Editing) {
					if (EvaluateBarcode(barcodes, args.Cell.Row, args.Entry.Text)) {
						if (barcodes.Count <= gridBarcodes.EditedCell.Row + 1)
							barcodes.Add(string.Empty);
						EditGridCell(gridBarcodes, gridBarcodes.EditedCell.Row + 1, 0);
					}
					else {
						gridBarcodes.CancelCellEdit();
						if (args.GdkKey != Gdk.Key.Tab)
							btnOK.GrabFocus();
					}
				}
				return;
			case Gdk.Key.ISO_Left_Tab:
			case Gdk.Key.Left:
				if (args.Editing) {
					// Left moves up only when the cursor is at the start of the text, so otherwise
					// it still moves within the text. Shift+Tab moves up at any cursor position.
					if (args.Entry.CursorPosition == 0 || args.GdkKey == Gdk.Key.ISO_Left_Tab) {
						EvaluateBarcode(barcodes, args.Cell.Row, args.Entry.Text);
						EditGridCell(gridBarcodes, gridBarcodes.EditedCell.Row - 1, 0);
					}
				}
				return;
			case Gdk.Key.Right:
				if (args.Editing) {
					// Right moves down only when the cursor is at the end of the text, and adds a
					// row when on the last one.
					if (args.Entry.CursorPosition == args.Entry.Text.Length) {
						EvaluateBarcode(barcodes, args.Cell.Row, args.Entry.Text);
						if (barcodes.Count <= gridBarcodes.EditedCell.Row + 1)
							barcodes.Add(string.Empty);
						EditGridCell(gridBarcodes, gridBarcodes.EditedCell.Row + 1, 0);
					}
				}
				return;
			case Gdk.Key.Up:
				if (args.Editing) {
					// Up and Down stay within the existing rows and never add one.
					if (gridBarcodes.EditedCell.Row > 0) {
						EvaluateBarcode(barcodes, args.Cell.Row, args.Entry.Text);
						EditGridCell(gridBarcodes, gridBarcodes.EditedCell.Row - 1, 0);
					}
				}
				return;
			case Gdk.Key.Down:
				if (args.Editing) {
					if (gridBarcodes.EditedCell.Row < gridBarcodes.Model.Count - 1) {
						EvaluateBarcode(barcodes, args.Cell.Row, args.Entry.Text);
						EditGridCell(gridBarcodes, gridBarcodes.EditedCell.Row + 1, 0);
					}
				}
				return;
			case Gdk.Key.BackSpace:
				if (args.Editing) {
					// Backspace in an empty cell deletes the row, just as Ctrl+Delete does.
					if (args.Entry.Text.Length == 0)
						DeleteGridRow(gridBarcodes, barcodes);
				}
				return;
			default:
				return;
			}
		}

		void Column_ButtonPressEvent1(object sender, CellButtonPressEventArgs args)
		{
			Column_ButtonPressEvent(gridBarcodes1, args);
		}

		void Column_ButtonPressEvent2(object sender, CellButtonPressEventArgs args)
		{
			Column_ButtonPressEvent(gridBarcodes2, args);
		}

		void Column_ButtonPressEvent3(object sender, CellButtonPressEventArgs args)
		{
			Column_ButtonPressEvent(gridBarcodes3, args);
		}

		/// <summary>
		/// A double click starts editing the clicked cell; every other button event is left to the
		/// grid.
		/// </summary>
		void Column_ButtonPressEvent(ListView gridBarcodes, CellButtonPressEventArgs args)
		{
			switch (args.EventButton.Type) {
			case Gdk.EventType.TwoButtonPress:
				EditGridCell(gridBarcodes, args.Cell.Row, args.Cell.Column);
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Always writes the value into the list, even when it is then rejected. A value is
		/// rejected when it is empty. In the last row it is also rejected when all codes joined by
		/// GetBarcode exceed 254 characters: joined codes of 255 characters reject the last row,
		/// while the same length reached by editing an earlier row is accepted.
		/// </summary>
		bool EvaluateBarcode(List<string> barcodes, int row, string value)
		{
			barcodes[row] = value;
			// accept only valid cell
			if (Str.IsEmpty(value)) return false;
			// if this is the last cell check sum of length to set as valid or not
			if (row == barcodes.Count - 1 && GetBarcode(barcodes).Length > 254) return false;
			// accepted
			return true;
		}

		/// <summary>
		/// Out-of-range rows are ignored, so callers can pass row - 1 at the top or row + 1 at the
		/// bottom without checking first.
		/// </summary>
		void EditGridCell(ListView gridBarcodes, int row, int column)
		{
			if (row >= 0 && row < gridBarcodes.Model.Count)
				gridBarcodes.BeginCellEdit(new CellEventArgs(column, row));
		}

		/// <summary>
		/// Fills every control from the item, creating a new item first when none was given. For a
		/// new item, the group comes from defaultGroupId, the code is generated only if the
		/// configuration enables it, and the weight-goods code is always fetched. For an existing
		/// item, its group is selected and, if the project is found by id, its name is shown.
		/// </summary>
		protected virtual void InitializeEntries()
		{
			LazyListModel<MesUnit> allMesunits = MesUnit.GetAll();
			gEditPanel = new ItemsGroupsEditPanel(false);
			algGroups.Add(gEditPanel);
			gEditPanel.Show();

			if (goods == null) {
				goods = new Item();
				if (defaultGroupId != null) {
					gEditPanel.SelectGroupId(defaultGroupId.Value);
				}

				if (BusinessDomain.AppConfiguration.AutoGenerateItemCodes) goods.AutoGenerateCode();
				goods.AutoGetCodVes();
			} else {
				gEditPanel.SelectGroupId(goods.GroupId);
				proekt = Proekt.GetById(goods.ProektId);
                if (proekt != null) txtProekt.Text = proekt.Name;
			}
			txtCode.Text = goods.Code;
			txtName.Text = goods.Name;
			txtDisplayName.Text = goods.Name2;

			// Stored barcodes are comma-separated. Empty pieces are dropped, and the initial empty
			// row is removed once a code was added. For example, "123,,456" gives [123, 456],
			// while an empty string leaves the single empty row.
			if (goods.BarCode != null) {
				foreach (string barcode in goods.BarCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					barcodes1.Add(barcode);
				if (barcodes1[0].Length == 0 && barcodes1.Count > 1) barcodes1.RemoveAt(0);
			}
			if (goods.BarCode2 != null) {
				foreach (string barcode in goods.BarCode2.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					barcodes2.Add(barcode);
				if (barcodes2[0].Length == 0 && barcodes2.Count > 1) barcodes2.RemoveAt(0);
			}
			if (goods.BarCode3 != null) {
				foreach (string barcode in goods.BarCode3.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					barcodes3.Add(barcode);
				if (barcodes3[0].Length == 0 && barcodes3.Count > 1) barcodes3.RemoveAt(0);
			}
			txtCatalogNumber1.Text = goods.Catalog;
			txtCatalogNumber2.Text = goods.Catalog2;
			txtCatalogNumber3.Text = goods.Catalog3;
			spbCodVes.Value = goods.CodVes;
			// Any non-zero Delim checks the box; GetGoods writes back 1 or 0.
			chkbtnDel.Active = (goods.Delim == 0 ? false : true);
			txtDescription.Text = goods.Description;

			#region Additional Information

			List<MesUnit> comboData = new List<MesUnit>(allMesunits);
			// Units with empty names are left out of all three lists.
			comboData = comboData.FindAll(u => !Str.IsEmpty(u.Name));
			ComponentHelper.LoadComboBox(cboMesUnit, comboData, "Name", "Name", goods.MUnit);
			ComponentHelper.LoadComboBox(cboMesUnit2, comboData, "Name", "Name", goods.MUnit2);
			// The entry text is also set directly, so the item's stored unit appears in the entry.
			cboMesUnit2.Entry.Text = goods.MUnit2;

			ComponentHelper.LoadComboBox(cboMesUnit3, comboData, "Name", "Name", goods.MUnit3);
			cboMesUnit3.Entry.Text = goods.MUnit3;
			txtMinimalQty.Text = Quantity.ToEditString(goods.MinimalQuantity);
			txtNominalQty.Text = Quantity.ToEditString(goods.NominalQuantity);

			ComponentHelper.LoadComboBox(
				cboGoodsType,
				Item.GetAllTypes(), "Key", "Value",
				goods.Type);

			#region Load VATGroups in cboVATGroup
			List<VATGroup> vatGroupModel = VATGroup.GetAll();
			// Each VAT group is shown as its name followed by its rate in parentheses, keyed by
			// its id.
			List<KeyValuePair<int, string>> itemsVATGroup = new List<KeyValuePair<int, string>>(
				vatGroupModel.Select(vatGroup => new KeyValuePair<int, string>((int)vatGroup.Id, string.Format("{0} ({1})", vatGroup.Name, Percent.ToString(vatGroup.VatValue))))
			);
			
			ComponentHelper.LoadComboBox(
				cboVATGroup,
				itemsVATGroup, "Key", "Value",
				(int)goods.VatGroupId);
			#endregion

			spb2.Value = goods.MUnitRatio;
			spb3.Value = goods.MUnitRatio2;

			#endregion Additional Information

			#region Prices
			// Prices are shown in their sale edit format; GetGoods parses them back with the same
			// price type.
			txtTradePrice.Text = Currency.ToEditString(goods.WholesalePrice, PriceType.        Sale);
			txtRegularPrice.Text = Currency.ToEditString(goods.RetailPrice, PriceType.    Sale);
			txtPriceGroup1.Text = Currency.ToEditString(goods.PriceGroup1, PriceType.      Sale);
			txtPriceGroup2.Text = Currency.ToEditString(goods.PriceGroup2, PriceType.      Sale);
			txtPriceGroup3.Text = Currency.ToEditString(goods.PriceGroup3, PriceType.      Sale);
			txtPriceGroup4.Text = Currency.ToEditString(goods.PriceGroup4, PriceType.      Sale);
			txtPriceGroup5.Text = Currency.ToEditString(goods.PriceGroup5, PriceType.      Sale);
			txtPriceGroup6.Text = Currency.ToEditString(goods.PriceGroup6, PriceType.      Sale);
			txtPriceGroup7.Text = Currency.ToEditString(goods.PriceGroup7, PriceType.      Sale);
			txtPriceGroup8.Text = Currency.ToEditString(goods.PriceGroup8, PriceType.      Sale);
			
			#endregion Prices

			// Only groups 3 and 4 get these extra arrow-key handlers.
			txtPriceGroup3.KeyPressEvent += new Gtk.KeyPressEventHandler(txtPriceGroup3_KeyPressEvent);
			txtPriceGroup4.KeyPressEvent += new Gtk.KeyPressEventHandler(txtPriceGroup4_KeyPressEvent);
		}

		/// <summary>
		/// Connected before the default handlers, so it sees Enter first. Enter is passed on to the
		/// focused widget only while a barcode cell is edited on the Barcodes tab or while Save has
		/// focus.
		/// </summary>
		[GLib.ConnectBefore]
		void dlgEditNewGoods_KeyPressEvent(object o, Gtk.KeyPressEventArgs args)
		{
			switch (args.Event.Key) {
			case Gdk.Key.Return:
			case Gdk.Key.KP_Enter:
				// grabfocus on OK button and propagates "Enter" key to button
				// when "Enter" key came from Grid and editing cell
				if (gridBarcodes1.EditedCell.IsValid && nbkMain.Page == (int)NotebookPages.Barcodes
				    || gridBarcodes2.EditedCell.IsValid && nbkMain.Page == (int)NotebookPages.Barcodes
				    || gridBarcodes3.EditedCell.IsValid && nbkMain.Page == (int)NotebookPages.Barcodes
				    || btnOK.HasFocus)
					dlgEditNewGoods.PropagateKeyEvent(args.Event);
				return;
			}
		}

		void dlgEditNewGoods_Shown(object sender, EventArgs e)
		{
			if (BusinessDomain.AppConfiguration.AutoGenerateItemCodes)
				txtName.GrabFocus();
			else
				txtCode.GrabFocus();
		}

		/// <summary>
		/// Keeps the display name following the name while the two are equal. With both set to
		/// "Tea", typing "Teas" updates the display name too, while a display name edited to
		/// something else stays untouched.
		/// </summary>
		void txtName_Changed(object sender, EventArgs e)
		{
			if (txtDisplayName.Text == oldName) txtDisplayName.Text = txtName.Text;
			oldName = txtName.Text;
		}

		/// <summary>
		/// Asks the item for a new code and shows it. GetGoods reads the entry later, so a code
		/// typed afterwards replaces it.
		/// </summary>
		void btnGenerateCode_Clicked(object sender, EventArgs e)
		{
			goods.AutoGenerateCode();
			txtCode.Text = goods.Code;
		}

		/// <summary>
		/// The refreshed weight-goods code is shown in the spin button, which GetGoods reads back
		/// as an int.
		/// </summary>
		void btnCodVes_Clicked(object sender, EventArgs e)
		{
			goods.AutoGetCodVes();
			spbCodVes.Value = (double)goods.CodVes;
		}

		/// <summary>
		/// Down from price group 3 goes to group 4, and Up from 4 goes back to 3. Setting RetVal to
		/// true stops the entries' default handling of those keys.
		/// </summary>
		[GLib.ConnectBefore]
		void txtPriceGroup3_KeyPressEvent(object o, Gtk.KeyPressEventArgs args)
		{
			switch (args.Event.Key) {
			case Gdk.Key.Down:
				txtPriceGroup4.GrabFocus();
				args.RetVal = true;
				break;
			}
		}

		[GLib.ConnectBefore]
		void txtPriceGroup4_KeyPressEvent(object o, Gtk.KeyPressEventArgs args)
		{
			switch (args.Event.Key) {
			case Gdk.Key.Up:
				txtPriceGroup3.GrabFocus();
				args.RetVal = true;
				break;
			}
		}

		/// <summary>
		/// Copies every control back into the same item instance and returns it, so each call
		/// overwrites the item again. Text fields are trimmed, barcode lists are joined by
		/// GetBarcode, and quantities and prices are parsed as expressions.
		/// </summary>
		public Item GetGoods()
		{
			goods.Code			= txtCode.Text.Trim();
			goods.Name			= txtName.Text.Trim();
			goods.Name2			= txtDisplayName.Text.Trim();
            goods.ProektId = proektid;
			goods.BarCode		= GetBarcode(barcodes1);
			goods.BarCode2		= GetBarcode(barcodes2);
			goods.BarCode3		= GetBarcode(barcodes3);
			goods.Catalog		= txtCatalogNumber1.Text.Trim();
			goods.Catalog2		= txtCatalogNumber2.Text.Trim();
			goods.Catalog3		= txtCatalogNumber3.Text.Trim();
			goods.CodVes		= (int)spbCodVes.Value;
			goods.Delim			= chkbtnDel.Active ? (byte)1 : (byte)0;
			goods.Description	= txtDescription.Text.Trim();
			goods.MUnit			= cboMesUnit.Entry.Text.Trim();
			goods.MUnit2		= cboMesUnit2.Entry.Text.Trim();
			goods.MUnit3		= cboMesUnit3.Entry.Text.Trim();
			goods.MUnitRatio	= spb2.Value;
			goods.MUnitRatio2	= spb3.Value;
			goods.MinimalQuantity = Quantity.ParseExpression(txtMinimalQty.Text);
			goods.NominalQuantity = Quantity.ParseExpression(txtNominalQty.Text);
			goods.Type = (ItemType)ComponentHelper.GetComboValue(cboGoodsType);
			goods.VatGroupId = (int)ComponentHelper.GetComboValue(cboVATGroup);
			goods.WholesalePrice	= Currency.ParseExpression(txtTradePrice.Text, PriceType.Sale);
			goods.RetailPrice	= Currency.ParseExpression(txtRegularPrice.Text, PriceType.Sale);
			goods.PriceGroup1	= Currency.ParseExpression(txtPriceGroup1.Text, PriceType.Sale);
			goods.PriceGroup2	= Currency.ParseExpression(txtPriceGroup2.Text, PriceType.Sale);
			goods.PriceGroup3	= Currency.ParseExpression(txtPriceGroup3.Text, PriceType.Sale);
			goods.PriceGroup4	= Currency.ParseExpression(txtPriceGroup4.Text, PriceType.Sale);
			goods.PriceGroup5	= Currency.ParseExpression(txtPriceGroup5.Text, PriceType.Sale);
			goods.PriceGroup6	= Currency.ParseExpression(txtPriceGroup6.Text, PriceType.Sale);
			goods.PriceGroup7	= Currency.ParseExpression(txtPriceGroup7.Text, PriceType.Sale);
			goods.PriceGroup8	= Currency.ParseExpression(txtPriceGroup8.Text, PriceType.Sale);

			// Int32.MinValue from the panel marks the item deleted and keeps its old group. Any
			// other id sets the group and clears Deleted.
			int newGroupId = gEditPanel.GetSelectedGroupId();
			if (newGroupId == Int32.MinValue) {
				goods.Deleted = true;
			} else {
				goods.GroupId = newGroupId;
				goods.Deleted = false;
			}

			return goods;
		}

		/// <summary>
		/// Joins the trimmed, non-empty codes with commas and leaves no trailing comma. [" 12 ",
		/// "", "34"] gives "12,34", and a list of only empty rows gives an empty string.
		/// </summary>
		string GetBarcode(List<string> barcodes)
		{
			StringBuilder barCode = new StringBuilder();
			foreach (string code in barcodes) {
				if (Str.IsEmpty(code.Trim()))
					continue;
				barCode.Append(code.Trim());
				barCode.Append(',');
			}
			if (barCode.Length > 0) barCode.Remove(barCode.Length - 1, 1);

			return barCode.ToString();
		}
        
        /// <summary>
        /// Handler for button 'Edit Project'. Opens window with a list of projects.
        /// </summary>
        private void btnProekt_Clicked(object sender, EventArgs e)
        {
            ProektChoose(String.Empty);
        }

        /// <summary>
        /// Displays a list of projects.
        /// </summary>
        /// <param name="filter">Initial search</param>
        private void ProektChoose(string filter)
        {
            // Without access to mnuEditProekt no chooser opens, and focus simply returns to the
            // entry. Only the first selected project's name is copied; its id is looked up from
            // that text in Validate.
            Proekt[] selectedItems;
            if (BusinessDomain.RestrictionTree.HasAccess("mnuEditProekt")) {
                using (ChooseEditProekt dlg = new ChooseEditProekt(true, filter))
                {
                    // Closing the chooser without Ok leaves the entry text as it was.
                    if (dlg.Run() != Gtk.ResponseType.Ok) {
                        txtProekt.GrabFocus();
                        return;
                    }
                    selectedItems = dlg.SelectedItems;
                }
            }
            else {
                selectedItems = new Proekt[0];
            }
            if (selectedItems.Length <= 0) {
                txtProekt.GrabFocus();
            } else {
                 txtProekt.Text = selectedItems[0].Name;
                    txtProekt.GrabFocus();
            }
        }
        
		/// <summary>
		/// Runs the checks in order and stops at the first failure. Each price must parse; low
		/// prices may ask for confirmation; the project entry must be non-empty and match a project
		/// by name, or else by code; finally, the item filled by GetGoods must pass its own
		/// validation.
		/// </summary>
		bool Validate()
		{
			foreach (DictionaryEntry entry in orderedDictionary)
			{
				Gtk.Entry ent = (Gtk.Entry)entry.Key;
				if (!Currency.IsValidExpression(ent.Text))
				{
					MessageError.ShowDialog((string)entry.Value, ErrorSeverity.Error);
					SelectInvalidPrice(ent);
					return false;
				}
			}

			if (!CheckPricesSaleLessThanPurchase()) return false;
            
            if (txtProekt.Text.Trim() == string.Empty) {
                MessageError.ShowDialog(Translator.GetString("Name project cannot be empty !"), ErrorSeverity.Error);
                txtProekt.GrabFocus();
                return false;
            }

            Proekt currProekt = Proekt.GetByName(txtProekt.Text);
            if (currProekt == null) {
                currProekt = Proekt.GetByCode(txtProekt.Text);
            
                // When no project matches either way, focus returns to the entry and no message is
                // shown.
                if (currProekt == null) {
                    txtProekt.GrabFocus();
                    return false;
                }
            }
            // Stored before GetGoods runs below, so the item receives this project id.
            proektid = currProekt.Id;

			// The callback decides per message. An error is shown with an OK button and stops
			// validation; any other severity returns true without the dialog being run.
			return GetGoods().Validate((message, severity, code, state) =>
			{
				using (MessageError err = new MessageError(message, severity))
				{
					if (severity == ErrorSeverity.Error)
					{
						err.Buttons = MessageButtons.OK;
						err.Run();
						return false;
					}
					else
						return true;
				}
			});
		}

		/// <summary>
		/// This is skipped when the setting is off. A price warns only when it is above zero and
		/// below goods.Cost. With a purchase price of 10, a retail price of 8 warns, while
		/// 0 or 12 do not.
		/// </summary>
		bool CheckPricesSaleLessThanPurchase()
		{
			if (!BusinessDomain.AppConfiguration.WarnPricesSaleLowerThanPurchase) return true;

			foreach (Gtk.Entry txt in orderedDictionary.Keys)
			{
				double p = Currency.ParseExpression(txt.Text, PriceType.Sale);
				if (goods.Cost > p && p > 0)
				{
					string caption = Translator.GetString("Sale Price Lower than Purchase Price");
					// The label comes from the sale price group whose key equals the price group
					// stored in the entry's data.
					string priceName = Currency.GetAllSalePriceGroups().Where(priceGroup => priceGroup.Key == (int)txt.Data[0]).Select(priceGroup => priceGroup.Value).First();
					string message = string.Format(
						Translator.GetString("The value you entered for \"{0}\" is lower than the purchase price of {1}. Do you want to continue?"), priceName, goods.Cost);
					using (MessageYesNoRemember dlg = new MessageYesNoRemember(caption, string.Empty, message, "Icons.Question32.png"))
					{
						dlg.RememberChoiceText = Translator.GetString("Do not warn me anymore");

						// Yes continues to the next price, or stops checking when Do not warn is
						// ticked. Any other answer opens the Prices tab on this entry and fails
						// validation. The setting is updated from the check box whatever the
						// answer, so ticking it and answering No still turns the warnings off.
						Gtk.ResponseType response = dlg.Run();
						BusinessDomain.AppConfiguration.WarnPricesSaleLowerThanPurchase = !dlg.RememberChoice;
						switch (response)
						{
							case Gtk.ResponseType.Yes:
								if (dlg.RememberChoice) return true;
								break;
							default:
								nbkMain.Page = (int)NotebookPages.Prices;
								txt.GrabFocus();
								return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Opens the Prices tab so the focused entry is visible.
		/// </summary>
		void SelectInvalidPrice(Gtk.Widget ent)
		{
			nbkMain.CurrentPage = (int)NotebookPages.Prices;
			ent.GrabFocus();
		}

		/// <summary>
		/// Maps an item error code to its tab and, where there is one, the field to focus. Barcode
		/// errors only open the Barcodes tab, and any other code changes nothing.
		/// </summary>
		void SelectFieldByCode(Item.ErrorCodes code)
		{
			switch (code)
			{
				case Item.ErrorCodes.NameIsEmpty:
				case Item.ErrorCodes.NameAlreadyExists:
					nbkMain.CurrentPage = (int)NotebookPages.BasicInfo;
					txtName.GrabFocus();
					break;
				case Item.ErrorCodes.IdIsEmpty:
					nbkMain.CurrentPage = (int)NotebookPages.BasicInfo;
					txtCode.GrabFocus();
					break;
				case Item.ErrorCodes.BarcodeDuplication:
				case Item.ErrorCodes.BarcodeLength:
					nbkMain.CurrentPage = (int)NotebookPages.Barcodes;
					break;
				case Item.ErrorCodes.MeasureIsEmpty:
					nbkMain.CurrentPage = (int)NotebookPages.AdditionlaInfo;
					cboMesUnit.GrabFocus();
					break;
                default:
                    break;
			}
		}

		/// <summary>
		/// Connected before the default handlers. It re-evaluates the flag each time the Save
		/// accelerator is checked, using the same conditions as the dialog's Enter handler.
		/// </summary>
		[GLib.ConnectBefore]
		[UsedImplicitly]
		private void OK_CanActivateAccel(object o, Gtk.AccelCanActivateArgs args)
		{
			acceleratorCancelled = gridBarcodes1.EditedCell.IsValid && nbkMain.Page == (int)NotebookPages.Barcodes
				|| gridBarcodes2.EditedCell.IsValid && nbkMain.Page == (int)NotebookPages.Barcodes
				|| gridBarcodes3.EditedCell.IsValid && nbkMain.Page == (int)NotebookPages.Barcodes
				|| btnOK.HasFocus;
		}

		/// <summary>
		/// The add-ins' pages (at /Warehouse/Presentation/EditNewItemPage) that apply to the item's
		/// kind follow the editor's own tabs by priority; their check boxes, which show or hide
		/// them, go under the tabs.
		/// </summary>
		void InitializePages()
		{
			// Services use add-ins registered for service groups; every other item type uses the
			// general ones.
			GroupType groupType = goods.Type == ItemType.Service ? GroupType.Service : GroupType.General;
			// Without the add-in engine (a host that starts none) the editor has its own tabs only.
			pages = !Mono.Addins.AddinManager.IsInitialized ? new List<IEditNewItemPage>() :
				PresentationDomain.GetAddins<IEditNewItemPage>("/Warehouse/Presentation/EditNewItemPage")
				.Where(page => page.SupportsGroupType(groupType)).OrderBy(page => page.Priority).ToList();
			// Iterates over a copy because pages that fail to load are removed from the list
			// inside the loop. A page counts as loaded only if Load ran to completion inside
			// RunAddin; otherwise its tab is removed again.
			foreach (IEditNewItemPage page in pages.ToArray()) {
				Gtk.Widget label = page.PageLabel;
				label.Show();
				page.Index = nbkMain.AppendPage((Gtk.Widget) page, label);
				bool loaded = false;
				PresentationDomain.RunAddin(() => { page.Load(goods); loaded = true; });
				if (!loaded) {
					nbkMain.RemovePage(page.Index);
					pages.Remove(page);
					continue;
				}
				if (page.VisibilityWidget != null)
					dlgEditNewGoods.VBox.PackStart(page.VisibilityWidget, false, false, 0);
			}
			// The add-ins' widgets (at /Warehouse/Presentation/EditNewItemMainWidget) each take a column beside the first tab's fields; one that fails is logged and left out.
			if (Mono.Addins.AddinManager.IsInitialized)
				foreach (EditNewItemMainWidget widget in PresentationDomain.GetAddins<EditNewItemMainWidget>("/Warehouse/Presentation/EditNewItemMainWidget").Where(w => w.SupportsGroupType(groupType)))
					PresentationDomain.RunAddin(() => {
						// These widgets receive the notebook and the page list, so they load after
						// the pages are settled.
						widget.LoadSettings(goods, nbkMain, pages);
						tblGeneral.Attach(widget, tblGeneral.NColumns, tblGeneral.NColumns + 1, 0, tblGeneral.NRows, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
					});
			// The widgets at /Warehouse/Presentation/EditNewItemAdditionalInfoWidget take a column beside them the same way.
			if (Mono.Addins.AddinManager.IsInitialized)
				foreach (EditNewItemAdditionalInfoWidget widget in PresentationDomain.GetAddins<EditNewItemAdditionalInfoWidget>("/Warehouse/Presentation/EditNewItemAdditionalInfoWidget").Where(w => w.SupportsGroupType(groupType)))
					PresentationDomain.RunAddin(() => {
						widget.LoadSettings(goods, this);
						tblGeneral.Attach(widget, tblGeneral.NColumns, tblGeneral.NColumns + 1, 0, tblGeneral.NRows, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 0);
						// Reached only if loading and attaching completed, so a widget that threw
						// is never validated or committed.
						additionalInfoWidgets.Add(widget);
					});
		}

		/// <summary>
		/// Saves in an order the steps rely on. Validate runs first and also fills the item through
		/// GetGoods. Next comes each add-in page's Validate, stopping at the first refusal and
		/// showing its tab, then each widget's Validate on a freshly filled item. Only after all
		/// pass do pages and widgets commit, and the dialog raises EditItemCompleted and responds
		/// Ok.
		/// </summary>
		[UsedImplicitly]
		private void btnOK_Clicked(object o, EventArgs args)
		{
			if (acceleratorCancelled) { acceleratorCancelled = false; return; }
			if (!Validate()) return;
			IEditNewItemPage refused = pages.FirstOrDefault(page => !page.Validate());
			if (refused != null) {
				nbkMain.CurrentPage = refused.Index;
				return;
			}
			if (additionalInfoWidgets.Any(widget => !widget.Validate(GetGoods())))
				return;
			// The pages write into the item the caller stores.
			foreach (IEditNewItemPage page in pages)
				page.CommitChanges(goods);
			// The widgets store what they keep under the item's id, so a new item is stored first.
			if (additionalInfoWidgets.Count > 0 && goods.Id < 0)
				goods.CommitChanges();
			// A widget that fails to commit keeps the dialog open without raising
			// EditItemCompleted.
			if (additionalInfoWidgets.Any(widget => !widget.CommitChanges(goods)))
				return;

			OnClosing();
			EditItemCompleted?.Invoke(this, new EditItemArgs(goods));
			dlgEditNewGoods.Respond(Gtk.ResponseType.Ok);
		}

		/// <summary>
		/// Responds Cancel without validating. The item is passed as it stands; a Save attempted
		/// earlier may already have written the entries into it.
		/// </summary>
		[UsedImplicitly]
		private void btnCancel_Clicked(object o, EventArgs args)
		{
			OnClosing();
			EditItemCancelled?.Invoke(this, new EditItemArgs(goods));
			dlgEditNewGoods.Respond(Gtk.ResponseType.Cancel);
		}

		/// <summary>
		/// Detaches the barcode grids from their scrolled windows before the base class disposes
		/// the dialog.
		/// </summary>
		public override void Dispose()
		{
			scwGrid1.Remove(gridBarcodes1);
			scwGrid2.Remove(gridBarcodes2);
			scwGrid3.Remove(gridBarcodes3);
			base.Dispose();
		}
	}
}
