/*
 * Lets the user edit a barcode label Sheet in a Glade-loaded Gtk panel: paper size, orientation,
 * page width and height, label rows and columns, padding and margins. The constructor loads the
 * widgets, fills both combos and the sheet tree, and then copies the sheet's values into the
 * controls. The change handlers write each control straight back into the same Sheet object.
 * Picking a row in the tree copies that sheet into the edited one and reloads the controls. Save
 * stores a named copy in the tree's last group, and Delete removes a stored sheet from that group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using Glade;
using Gtk;
using Warehouse.BarcodePrinter;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using PaperSize = System.Drawing.Printing.PaperSize;

internal sealed class SheetSettingsForm
{
	/// <summary>
	/// The sheet edited in place: every handler changes this object, and selecting a tree row
	/// overwrites it through CopyFrom.
	/// </summary>
	private readonly Sheet sheet;
	
	#region Gtk Modified Code
	
	/// <summary>
	/// LoadLocalGlade fills these widgets by field name in the constructor; they stay null until
	/// then.
	/// </summary>
	[Widget] private Widget algRoot = null;
	[Widget] private Label lblName = null;
	[Widget] private TreeView treeSheets = null;
	[Widget] private Label lblPaperSize = null;
	[Widget] private ComboBox cboPaperSize = null;
	[Widget] private Label lblPaperOrientation = null;
	[Widget] private ComboBox cboPaperOrientation = null;
	[Widget] private Label lblWidth = null;
	[Widget] private Label lblWidthUnit = null;
	[Widget] private SpinButton spbRows = null;
	[Widget] private Label lblHeight = null;
	[Widget] private Label lblHeightUnit = null;
	[Widget] private SpinButton spbWidth = null;
	[Widget] private Label lblRows = null;
	[Widget] private SpinButton spbHeight = null;
	[Widget] private Label lblColumns = null;
	[Widget] private SpinButton spbColumns = null;
	[Widget] private Label lblRowPadding = null;
	[Widget] private Label lblRowPaddingUnit = null;
	[Widget] private SpinButton spbRowPadding = null;
	[Widget] private Label lblColumnPadding = null;
	[Widget] private Label lblColumnPaddingUnit = null;
	[Widget] private SpinButton spbColumnPadding = null;
	[Widget] private Label lblMarginTop = null;
	[Widget] private Label lblMarginTopUnit = null;
	[Widget] private SpinButton spbMarginTop = null;
	[Widget] private Label lblMarginBottom = null;
	[Widget] private Label lblMarginBottomUnit = null;
	[Widget] private SpinButton spbMarginBottom = null;
	[Widget] private Label lblMarginLeft = null;
	[Widget] private Label lblMarginLeftUnit = null;
	[Widget] private SpinButton spbMarginLeft = null;
	[Widget] private Label lblMarginRight = null;
	[Widget] private Label lblMarginRightUnit = null;
	[Widget] private SpinButton spbMarginRight = null;
	[Widget] private Button btnSave = null;
	[Widget] private Button btnDelete = null;		

	#endregion
	
	public SheetSettingsForm(Sheet sheet)
	{
		this.sheet = sheet;
		
		#region Gtk Modified Code
		
		// This must run before any widget is touched, because every widget field is null until the
		// layout is loaded.
		ComponentHelper.LoadLocalGlade(this, "BarcodePrinter.Glade.Layout.glade", "algRoot");
		btnSave.Visible = BusinessDomain.RestrictionTree.HasAccess(Authorization.BARCODECREATION);
		btnDelete.Visible = BusinessDomain.RestrictionTree.HasAccess(Authorization.BARCODEDELETION);
		btnSave.SetChildImage(FormHelper.LoadImage("edit-menu-icon.png"));
		btnDelete.SetChildImage(FormHelper.LoadImage("delete-16px.png"));
		
		cboPaperSize.Load(Sheet.GetPaperSizes(null), null, "PaperName");
		// Entries are keyed by the int value of the orientation, and Portrait is selected until
		// LoadForm applies the sheet's value.
		cboPaperOrientation.Load(Sheet.GetAllPaperRotations(), "Key", "Value", (int) PageOrientation.Portrait);
		cboPaperOrientation.Changed += (o, e) => {
			// The selected key goes through int into PaperOrientation, so both enums are taken to
			// share numeric values.
			this.sheet.PageOrientation = (PaperOrientation)(int)cboPaperOrientation.GetSelectedValue();
			cboPaperOrientation.GrabFocus();
		};
		
		#endregion
		
		// CreateGtkModifiedEvents builds the tree and may select a row, which makes
		// Selection_Changed copy that sheet and run LoadForm; LoadForm then runs once more here.
		TranslateForm();
		CreateGtkModifiedEvents();
		LoadForm();
	}
	
	#region Gtk Modified Code
	
	public Widget GetRootWidget()
	{
		return algRoot;
	}
	
	private void TranslateForm()
	{
		lblPaperSize.SetText(Translator.GetString("aa"));
		lblPaperOrientation.SetText(Translator.GetString("bb"));
		lblWidth.SetText(Translator.GetString("cc"));
		lblHeight.SetText(Translator.GetString("dd"));
		lblRows.SetText(Translator.GetString("ee"));
		lblColumns.SetText(Translator.GetString("ff"));
		lblRowPadding.SetText(Translator.GetString("gg"));
		lblColumnPadding.SetText(Translator.GetString("hh"));
		lblMarginTop.SetText(Translator.GetString("ii"));
		lblMarginBottom.SetText(Translator.GetString("jj"));
		lblMarginLeft.SetText(Translator.GetString("kk"));
		lblMarginRight.SetText(Translator.GetString("ll"));
		lblWidthUnit.SetText(Translator.GetString("mm"));
		lblHeightUnit.SetText(Translator.GetString("mm"));
		lblRowPaddingUnit.SetText(Translator.GetString("mm"));
		lblColumnPaddingUnit.SetText(Translator.GetString("mm"));
		lblMarginTopUnit.SetText(Translator.GetString("mm"));
		lblMarginBottomUnit.SetText(Translator.GetString("mm"));
		lblMarginLeftUnit.SetText(Translator.GetString("mm"));
		lblMarginRightUnit.SetText(Translator.GetString("mm"));
		btnSave.SetChildLabelText(Translator.GetString("Save"));
		btnDelete.SetChildLabelText(Translator.GetString("Delete"));
	}
	
	private void CreateGtkModifiedEvents()
	{
		// Only column 0, the display name, is shown; column 1 holds the Sheet object itself.
		treeSheets.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
		treeSheets.Selection.Changed += Selection_Changed;
		
		LoadTree();
	}
	
	private void LoadForm()
	{
		lblName.SetText(sheet.Name);

		bool paperFound = false;
		// Matches by PaperName only, so a custom size with a known name selects that entry.
		cboPaperSize.SetSelection((o) => {
			PaperSize paperSize = (PaperSize)o;
			if(paperSize.PaperName == sheet.PaperSize.PaperName){
				paperFound = true;
				return paperFound;
			}
			return false;
		});
		// With no match, index 0 is selected, and cboPaperSize_Changed treats that index as a
		// custom size that keeps the current dimensions.
		if(!paperFound)
			cboPaperSize.SetSelection(0);

		cboPaperOrientation.SetSelection((int)sheet.PageOrientation);

		// Setting spin values raises their ValueChanged handlers; the width and height handlers
		// return early when the value already equals the sheet's, so loading does not reset the
		// paper to a custom size.
		spbWidth.Value = (double)sheet.PaperSize.Width;
		spbHeight.Value = (double)sheet.PaperSize.Height;

		spbRows.Value = (double)sheet.Rows;
		spbColumns.Value = (double)sheet.Columns;

		spbRowPadding.Value = (double)sheet.RowPadding;
		spbColumnPadding.Value = (double)sheet.ColumnPadding;

		spbMarginTop.Value = (double)sheet.Margins.Top;
		spbMarginBottom.Value = (double)sheet.Margins.Bottom;
		spbMarginLeft.Value = (double)sheet.Margins.Left;
		spbMarginRight.Value = (double)sheet.Margins.Right;
	}
	
	private void LoadTree()
	{
		// Top-level rows are categories; child rows hold a name and its Sheet.
		TreeStore treeStore = new TreeStore(typeof(string), typeof(Sheet));
		// LastOrDefault enumerates the lazy query, and the appends run at that point. Where
		// follows the Select that appends each row, so every sheet gets a row and only the
		// matching paths survive. The result is the last predefined sheet whose name equals the
		// edited sheet's name.
		TreePath selectSheetPath = Sheet.PredefinedSheets.SelectMany(p => {				
			TreeIter category = treeStore.AppendValues(p.Key);				
			return p.Value.Select(v => new { Sheet = v, Row = treeStore.AppendValues(category, v.Name, v)})
				.Where(x => x.Sheet.Name == sheet.Name)
				.Select(x => treeStore.GetPath(x.Row));
		}).LastOrDefault();
		// This group must stay the last top-level row, because Selection_Changed, Save and Delete
		// all find stored sheets there.
		TreeIter other = treeStore.AppendValues("-- " + Translator.GetString("Other") + " --");
		TreePath defaultSheetPath = Sheet.GetAll().Select(s => {
			return new { Sheet = s, Row = treeStore.AppendValues(other, s.Name, s)};
		}).Where(x => x.Sheet.Name == sheet.Name).Select(x => treeStore.GetPath(x.Row)).LastOrDefault();
		treeSheets.Model = treeStore;
		// A predefined match takes priority over a stored one. Selecting the path raises
		// Selection_Changed.
		if(selectSheetPath != null || defaultSheetPath != null) {
			treeSheets.ExpandToPath(selectSheetPath ?? defaultSheetPath);
			treeSheets.Selection.SelectPath(selectSheetPath ?? defaultSheetPath);
		}
	}
	
	#region Events
	
	private void Selection_Changed(object o, EventArgs e)
	{
		TreeIter iter;
		// Depth 1 is a category row: nothing is loaded and Delete stays disabled.
		if(!treeSheets.Selection.GetSelected(out iter) || treeSheets.Model.GetPath(iter).Depth == 1) {
			btnDelete.Sensitive = false;
			return;
		}
		
		TreeIter lastIter;
		// The last top-level row is the group of stored sheets.
		treeSheets.Model.IterNthChild(out lastIter, treeSheets.Model.IterNChildren() - 1);
		
		TreePath lastPath = treeSheets.Model.GetPath(iter);
		lastPath.Up();
		
		// Example: with three top-level rows, the selected path 2:0 goes up to 2, which equals the
		// last row, so Delete is enabled. Predefined rows give 0 or 1 and leave Delete disabled.
		btnDelete.Sensitive = lastPath.Equals(treeSheets.Model.GetPath(lastIter));
		
		// The edited sheet takes the selected sheet's values, and the controls are reloaded from
		// it.
		sheet.CopyFrom((Sheet)treeSheets.Model.GetValue(iter, 1));
		LoadForm();
	}
	
	private void cboPaperSize_Changed(object o, EventArgs e)
	{
		// Index 0 keeps the current width and height and takes only that entry's name.
		if(cboPaperSize.Active == 0) {
			PaperSize size = (PaperSize)cboPaperSize.GetSelectedValue();
			sheet.PaperSize = new PaperSize(size.PaperName, sheet.PaperSize.Width, sheet.PaperSize.Height);
			return;
		}
		
		sheet.PaperSize = (PaperSize)cboPaperSize.GetSelectedValue();
		// These spin updates match the sheet's new size, so their handlers return without
		// switching the combo back to index 0.
		spbWidth.Value = (double)sheet.PaperSize.Width;
		spbHeight.Value = (double)sheet.PaperSize.Height;
		cboPaperSize.GrabFocus();
	}
	
	private void spbWidth_ValueChanged(object o, EventArgs e)
	{
		int width = spbWidth.ValueAsInt;
		// The early return stops the feedback loop with LoadForm and cboPaperSize_Changed, which
		// set the spin to values the sheet already holds.
		if(sheet.PaperSize.Width == width) {
			return;
		}
		
		// Any change handler raised by this call runs before the next line, so the translated
		// "Other" name written there is the one kept.
		cboPaperSize.SetSelection(0);
		
		// Only the width changes; the height is carried over from the current paper.
		sheet.PaperSize = new PaperSize(Translator.GetString("Other"), width, sheet.PaperSize.Height);
		spbWidth.GrabFocus();
	}
	
	private void spbHeight_ValueChanged(object o, EventArgs e)
	{
		int height = spbHeight.ValueAsInt;
		if(sheet.PaperSize.Height == height) {
			return;
		}
		
		cboPaperSize.SetSelection(0);
		
		sheet.PaperSize = new PaperSize(Translator.GetString("Other"), sheet.PaperSize.Width, height);
		spbHeight.GrabFocus();
	}
	
	private void spbRows_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;
		
		// The spin value is stored as given; any range comes from the spin button's adjustment.
		sheet.Rows = spb.ValueAsInt;
		spb.GrabFocus();
	}
	
	private void spbColumns_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;
		
		sheet.Columns = spb.ValueAsInt;
		spb.GrabFocus();
	}
	
	private void spbRowPadding_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;
		
		sheet.RowPadding = spb.ValueAsInt;
		spb.GrabFocus();
	}
	
	private void spbColumnPadding_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;
		
		sheet.ColumnPadding = spb.ValueAsInt;
		spb.GrabFocus();
	}
	
	private void spbMarginTop_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;
		
		// The MarginsI arguments run left, right, top, bottom, unit, as in all four margin
		// handlers. The struct is rebuilt with only one side changed.
		sheet.Margins = new MarginsI(sheet.Margins.Left, sheet.Margins.Right, spb.ValueAsInt, sheet.Margins.Bottom, UnitType.Millimeters);
		spb.GrabFocus();
	}
	
	private void spbMarginBottom_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;
		
		sheet.Margins = new MarginsI(sheet.Margins.Left, sheet.Margins.Right, sheet.Margins.Top, spb.ValueAsInt, UnitType.Millimeters);
		spb.GrabFocus();
	}
	
	private void spbMarginLeft_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;

		sheet.Margins = new MarginsI(spb.ValueAsInt, sheet.Margins.Right, sheet.Margins.Top, sheet.Margins.Bottom, UnitType.Millimeters);
		spb.GrabFocus();
	}
	
	private void spbMarginRight_ValueChanged(object o, EventArgs e)
	{
		SpinButton spb = (SpinButton)o;

		sheet.Margins = new MarginsI(sheet.Margins.Left, spb.ValueAsInt, sheet.Margins.Top, sheet.Margins.Bottom, UnitType.Millimeters);
		spb.GrabFocus();
	}

	private void btnSave_Clicked(object o, EventArgs e)
	{
		List<string> existingNames = new List<string>();
		TreeIter parent;
		
		// Existing names are read from the stored-sheets group only, so the dialog checks the new
		// name against those.
		treeSheets.Model.IterNthChild(out parent, treeSheets.Model.IterNChildren() - 1);
		for(int i = 0; i < treeSheets.Model.IterNChildren(parent); i++) {
			TreeIter child;
			treeSheets.Model.IterNthChild(out child, parent, i);
			existingNames.Add((string)treeSheets.Model.GetValue(child, 0));
		}
		
		using(EnterNameDialog name = new EnterNameDialog(this.sheet.Name, existingNames)) {
			if(name.Run() == ResponseType.Ok) {
				// The edited sheet is renamed before copying, so the stored copy carries the new
				// name.
				this.sheet.Name = name.GetEnteredName();
				
				// A separate copy is stored, so later edits to the edited sheet do not change the
				// sheet held in the tree row.
				Sheet copy = new Sheet(true);
				copy.CopyFrom(sheet);
				copy.CommitChanges();
				lblName.SetText(sheet.Name);
				
				// update
				
				TreeIter? iter = default(TreeIter?);
				// A row with the same name has its Sheet replaced; without such a row a new one is
				// appended below.
				for(int i = 0; i < treeSheets.Model.IterNChildren(parent); i++) {
					TreeIter child;
					treeSheets.Model.IterNthChild(out child, parent, i);
					if((string)treeSheets.Model.GetValue(child, 0) == copy.Name) {
						treeSheets.Model.SetValue(child, 0, copy.Name);
						treeSheets.Model.SetValue(child, 1, copy);
						iter = child;
						break;
					}
				}
				
				// or insert new.

				iter = iter ?? ((TreeStore)treeSheets.Model).AppendValues(parent, copy.Name, copy);

				// Selecting the saved row raises Selection_Changed, which copies the stored sheet
				// back into the edited one and reloads the form.
				TreePath path = treeSheets.Model.GetPath(iter.Value);
				treeSheets.ExpandToPath(path);
				treeSheets.Selection.SelectPath(path);
			}
		}
		
	}		
	
	private void btnDelete_Clicked(object o, EventArgs e)
	{
		// Any answer other than Yes leaves the sheet and the tree unchanged.
		if(Message.ShowDialog(Translator.GetString("Do you want to permanently delete the current sheet?"), string.Empty, Translator.GetString("Delete"), "system-delete-symbolic", MessageButtons.YesNo) != ResponseType.Yes) {
			return;
		}
		
		TreeIter iter;
		// Delete is enabled only while a row under the stored-sheets group is selected, so column
		// 1 here holds a stored Sheet.
		treeSheets.Selection.GetSelected(out iter);
		
		((Sheet)treeSheets.Model.GetValue(iter, 1)).Delete();
		((TreeStore)treeSheets.Model).Remove(ref iter);
	}
	
	#endregion
	
	public void SetPaperOrientation(PaperOrientation orientation)
	{
		// The combo's Changed handler then writes the orientation into the sheet.
		cboPaperOrientation.SetSelection((int)orientation);
	}
	
	#endregion
}
