using System;
using System.Threading;
using System.Xml.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.BarcodePrinter;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using System.Linq;
using Warehouse.Component.Documenting;
using System.Collections.Generic;

/// <summary>
/// Widget of list of available to use barcodes with their images and 
/// barcode designer, deleting predefined barcode settings buttons.
/// </summary>
sealed class LabelSelectionForm
{
	/// <summary>
	/// Handlers called when user wants to design barcode.
	/// </summary>
	EventHandler designRequested;

	/// <summary>
	/// The barcode label to return.
	/// </summary>
	readonly BarcodeLabel label;

	/// <summary>
	/// Root widget that is inserted into printer dialog.
	/// </summary>
	[Widget] Widget algRoot;

	/// <summary>
	/// Barcode list.
	/// </summary>
	[Widget] TreeView treeLabels;

	/// <summary>
	/// Design barcode button.
	/// </summary>
	[Widget] Button btnDesign;

	/// <summary>
	/// Delete barcode settings button.
	/// </summary>
	[Widget] Button btnDelete;

	/// <summary>
	/// Available barcodes list.
	/// </summary>
	readonly List<KeyValuePair<string, BarcodeLabel>> barCodes = new List<KeyValuePair<string, BarcodeLabel>>();

	/// <summary>
	/// Initializes a new instance of the <see cref="LabelSelectionForm"/> class.
	/// </summary>
	/// <param name="label">Barcode selected earlier in it's printer dialog.</param>
	public LabelSelectionForm(BarcodeLabel label)
	{
		this.label = label;
		
		ComponentHelper.LoadLocalGlade(this, LocalConstants.TREEVIEW_GLADE, LocalConstants.ALIGNMENT_NAME);

		btnDesign.Visible = BusinessDomain.RestrictionTree.HasAccess(RestrictionIds.PRINCIPAL_FORM_BARCODES_DESIGN);
		btnDelete.Visible = BusinessDomain.RestrictionTree.HasAccess(RestrictionIds.PRINCIPAL_FORM_BARCODES_PRINTDELETE);
		
		btnDesign.SetChildImage(FormHelper.LoadImage(LocalConstants.DESIGN_IMAGE));
		btnDelete.SetChildImage(FormHelper.LoadImage(LocalConstants.DELETE_IMAGE));
		
		LoadLocalization();

		treeLabels.AppendColumn(string.Empty, new CellRendererText(), "text", 0);

		treeLabels.Selection.Changed += TreeLabelsSelection_Changed;
		// The list is loaded only after the selection handler is attached, so selecting the
		// previously chosen label also copies its template and attachments into label.
		LoadLabels(label.Name);
	}
	
	/// <summary>
	/// Add delegate to handle on design requested.
	/// </summary>
	/// <param name="value">The delegate to be added.</param>
	public void AddLabelSelected (EventHandler value)
	{
		// Lock-free add: retries the combine until no other thread replaced the delegate between
		// the read and the swap.
		EventHandler handler = designRequested;
		EventHandler oldHandler;
		do {
			oldHandler = handler;
			EventHandler newHandler = (EventHandler) Delegate.Combine(oldHandler, value);
			handler = Interlocked.CompareExchange(ref designRequested, newHandler, oldHandler);
		} while (handler != oldHandler);
	}
	
	/// <summary>
	/// Remove delegate to handle on design requested.
	/// </summary>
	/// <param name="value">The delegate to be removed.</param>
	public void RemoveLabelSelected (EventHandler value)
	{
		// Lock-free remove with the same retry loop as AddLabelSelected; removing a delegate that
		// was never added leaves the list unchanged.
		EventHandler handler = designRequested;
		EventHandler oldHandler;
		do
		{
			oldHandler = handler;
			EventHandler newHandler = (EventHandler) Delegate.Remove (oldHandler, value);
			handler = Interlocked.CompareExchange (ref designRequested, newHandler, oldHandler);
		} while (handler != oldHandler);
	}
	
	/// <summary>
	/// Gets the barcode label designer root widget.
	/// </summary>
	/// <returns>The widget.</returns>
	public Widget GetRootWidget()
	{
		return algRoot;
	}
	
	/// <summary>
	/// Widget localization
	/// </summary>
	void LoadLocalization()
	{
		btnDesign.SetChildLabelText(Translator.GetString("DESIGN"));
		btnDelete.SetChildLabelText(Translator.GetString("DELETE"));
	}

	/// <summary>
	/// Loads list of available barcodes.
	/// </summary>
	public void LoadLabels(string select)
	{
		// Reuses the existing store when the list is reloaded, so the view keeps its model and
		// only the rows are rebuilt.
		TreeStore store = (TreeStore)treeLabels.Model ?? new TreeStore(typeof(string), typeof(XElement));
		store.Clear();
		barCodes.Clear();

		TreePath postpath = null;
		// Group rows sit at depth 1 and label rows at depth 2; the selection handler relies on
		// this two-level layout.
		foreach (KeyValuePair<string, List<BarcodeLabel>> group in BarcodeLabel.PredefinedLabels)
		{
			TreeIter prevlabels = store.AppendValues(group.Key);
			
			foreach (BarcodeLabel def in group.Value)
			{
				barCodes.Add (new KeyValuePair<string, BarcodeLabel> (def.Name, def));
				
				TreeIter it = store.AppendValues(prevlabels, def.Name);
				// A predefined label with the requested name wins over a saved label with the same
				// name.
				if(def.Name == select)
				{
					postpath = store.GetPath(it);
				}
			}
		}

		// The saved labels group is always appended last, which is how the selection handler tells
		// deletable rows apart.
		TreeIter labels = store.AppendValues("<b>" + Translator.GetString("SAVED_LABELS") + "</b>");
		TreePath path = null;
		foreach (BarcodeLabel def in BarcodeLabel.GetAll())
		{
			// Attachments are loaded here so the selection handler can copy them without another
			// lookup.
			def.LoadAttachments();
			barCodes.Add(new KeyValuePair<string, BarcodeLabel> (def.Name, def));

			TreeIter it = store.AppendValues(labels, def.Name);
			if (def.Name == select) {
				path = store.GetPath(it);
			}
		}
		treeLabels.Model = store;

		if (postpath != null || path != null)
		{
			treeLabels.ExpandToPath (postpath ?? path);
			treeLabels.Selection.SelectPath (postpath ?? path);
		}
	}

	/// <summary>
	/// Handles barcode selection in list.
	/// </summary>
	void TreeLabelsSelection_Changed(object sender, EventArgs e)
	{
		// Nothing selected or a group header selected: there is no label to apply or delete.
		if (!treeLabels.Selection.GetSelected(out TreeIter selected) || treeLabels.Model.GetPath(selected).Depth == 1)
		{
			btnDelete.Sensitive = false;
			return;
		}

		// Deletion is allowed only when the selected row's parent is the last top-level row, the
		// saved labels group.
		treeLabels.Model.IterNthChild(out TreeIter last, treeLabels.Model.IterNChildren() - 1);
		TreePath path = treeLabels.Model.GetPath(selected);
		path.Up();
		btnDelete.Sensitive = path.Equals(treeLabels.Model.GetPath(last));

		label.Name = treeLabels.Model.GetValue(selected, 0) as string;
		// First finds the first entry with this name, so when a predefined and a saved label share
		// a name the predefined one is used.
		var labelByName = barCodes.First(x => x.Key == label.Name).Value;
		
		// A fresh list is used so that later changes to label do not alter the cached entry in
		// barCodes.
		label.Attachments = new List<FormAttachment> ();
		if (labelByName.Attachments != null)
			label.Attachments.AddRange (labelByName.Attachments);
		label.Template = labelByName.Template;
	}

	/// <summary>
	/// Design selected barcode.
	/// </summary>
	void btnDesign_Clicked(object sender, EventArgs e)
	{
		BarcodePrinterConfig.Addin.LastLabel = label.Name;
		designRequested?.Invoke(this, e);
	}

	/// <summary>
	/// Delete selected barcode settings.
	/// </summary>
	void btnDelete_Clicked(object sender, EventArgs e)
	{
		ResponseType responce = Message.ShowDialog(Translator.GetString("DELETE_BARCODE_QUESTION"), string.Empty,
			Translator.GetString("DELETE_BARCODE_CONFIRMATION"), "gtk-cancel", MessageButtons.CancelDelete);
		if (responce != ResponseType.Yes)
		{
			return;
		}

		// The iterator is read before Remove, which moves it to the next sibling or invalidates it
		// when no sibling follows.
		treeLabels.Selection.GetSelected(out TreeIter selected);
		label.Delete();
		((TreeStore)treeLabels.Model).Remove(ref selected);
		barCodes.RemoveAll(x => x.Key == label.Name);

		// After removing the last row of a group the iterator is zero, so selection falls back to
		// the first label of the first group.
		if (selected.Equals(TreeIter.Zero))
		{
			TreePath start = new TreePath("0:0");
			treeLabels.ExpandToPath(start);
			treeLabels.Selection.SelectPath(start);
		}
		else
		{
			treeLabels.Selection.SelectIter(selected);
		}
	}
}
