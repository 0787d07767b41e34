/*
 * Shows a tree of the reports found in the restriction tree and lets the user pick one.
 * InitializeForm loads the Glade layout, wires the buttons, sets the texts and then builds the
 * tree into the layout's algReports container. The tree store holds the display name in column 0
 * and a pair of the report's type and arguments in column 1. GetSelectedNode and GetSelectedName
 * read these back for the selected row. OK and row activation close the dialog with Ok only when
 * the selected row yields a pair with a non-null type.
 */
using System;
using System.Collections.Generic;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Utils;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class ReportChooserDialog : DialogBase
{
	#region Form Controls

#pragma warning disable 649, 169
	[Widget]
	private Gtk.Dialog dlgChooseReport;
	[Widget]
	private Gtk.Button btnOK;
	[Widget]
	private Gtk.Button btnCancel;
	[Widget]
	private Gtk.Alignment algReports;
	[Widget]
	private Gtk.Alignment algDialogIcon;
	[Widget]
	private Gtk.Label lblHelp;
#pragma warning restore 649, 169

	#endregion

	#region Field

	private TreeView tvTree;
	private TreeStore tsTreeStore;
	private ReportEntryNode reportsTree;

	#endregion

	#region Private methods

	private void CreateColumns()
	{
		// Column 0 holds the shown text, and column 1 the report's Type and arguments.
		tsTreeStore = new TreeStore(typeof(string), typeof(KeyValuePair<Type, object>));
		reportsTree = PresentationDomain.ReportsTree;

		// Top-level entries are appended without a parent, so the TreeIter.Zero passed here is not
		// read.
		AddNodesToTree(reportsTree, TreeIter.Zero, true);

		tvTree = new TreeView(tsTreeStore) {
			HeadersVisible = true,
			RulesHint = true,
		};
		// Activating a row, by double-click or Enter, runs the same check as the OK button.
		tvTree.RowActivated += TvTableRowActivated;

		CellRendererText textRenderer = new CellRendererText { Editable = false };

		TreeViewColumn value = new TreeViewColumn();
		value.PackStart(textRenderer, true);
		value.AddAttribute(textRenderer, Columns.Text, 0);
		value.Title = Translator.GetString(Strings.ReportTreeSelect);
		value.Expand = true;
		tvTree.AppendColumn(value);

		// The vertical scrollbar is always shown; the horizontal one appears only when needed.
		ScrolledWindow wReports = new ScrolledWindow { HscrollbarPolicy = PolicyType.Automatic, VscrollbarPolicy = PolicyType.Always, };
		algReports.Add(wReports);
		wReports.Show();

		wReports.Add(tvTree);
		tvTree.Show();
	}

	#endregion

	#region Event handling

	[GLib.ConnectBefore]
	private void TvTableRowActivated(object o, Gtk.RowActivatedArgs args)
	{
		// ConnectBefore runs this ahead of the tree view's own handler for the signal.
		BtnOkClicked(o, args);
	}

	private void AddNodesToTree(ReportEntryNode reportNode, TreeIter parent, bool first)
	{
		// Only children with a matching node in the restriction tree are added, using that node's
		// text; a child without one is skipped together with every entry below it.
		foreach (ReportEntryNode child in reportNode.Children) {

			RestrictionNode node = BusinessDomain.RestrictionTree.FindNode(child.Name);
			if (node != null) {
				var pair = new KeyValuePair<Type, object>(child.Value, child.Args);
				TreeIter childIter = first ? tsTreeStore.AppendValues(node.Text, pair) : tsTreeStore.AppendValues(parent, node.Text, pair);
				AddNodesToTree(child, childIter, false);
			}
		}
	}
	
	private void BtnOkClicked(object sender, EventArgs a)
	{
		// A default pair has a null Key, which GetSelectedNode returns when the row holds no
		// report pair; the dialog then stays open after the warning.
		if (GetSelectedNode().Key == null) {
			MessageError.ShowDialog(Translator.GetString(Strings.SelectOneReport), ErrorSeverity.Warning, null, MessageButtons.Ok);
			return;
		}

		dlgChooseReport.Respond(ResponseType.Ok);
	}

	private void BtnCancelClicked(object sender, EventArgs a)
	{
		dlgChooseReport.Respond(ResponseType.Cancel);
	}

	#endregion

	#region Implementation of DialogBase

	public override Gtk.Dialog DialogControl
	{
		get { return dlgChooseReport; }
	}

	public override string HelpFile
	{
		get { return Constants.HELP_DASHBOARD; }
	}

	protected override void InitializeForm()
	{
		// The layout is loaded first because the [Widget] fields used below are filled from it.
		ComponentHelper.LoadLocalGlade(this, GladeFiles.InterfaceReportChooser, Constants.FORM_NAME);

		Image imgDialogIcon = FormHelper.LoadImage(GladeFiles.ImgReport);
		dlgChooseReport.Icon = imgDialogIcon.Pixbuf;
		algDialogIcon.Add(imgDialogIcon);
		imgDialogIcon.Show();

		btnOK.SetChildImage(FormHelper.LoadImage(GladeFiles.BtnOk));
		btnCancel.SetChildImage(FormHelper.LoadImage(GladeFiles.BtnCancel));

		btnOK.Clicked += BtnOkClicked;
		btnCancel.Clicked += BtnCancelClicked;

		base.InitializeForm();

		InitializeFormStrings();

		// The tree is built last, once algReports exists in the loaded layout.
		CreateColumns();
	}

	protected override void InitializeFormStrings()
	{
		dlgChooseReport.Title = Translator.GetString(Strings.ReportTitle);

		btnOK.SetChildLabelText(Translator.GetString(Strings.OkAction), false);
		btnCancel.SetChildLabelText(Translator.GetString(Strings.CancelAction), false);
		lblHelp.SetText(Translator.GetString(Strings.ReportTreeHelp));

		base.InitializeFormStrings();
	}

	#endregion
	#region Public Methods and Properties

	public ReportChooserDialog()
	{
		Initialize();
	}

	public KeyValuePair<Type, object> GetSelectedNode()
	{
		tvTree.Selection.GetSelected(out TreeIter iter);
		// Any value in column 1 that is not a report pair yields the default pair.
		return tsTreeStore.GetValue(iter, 1) is KeyValuePair<Type, object> pair ? pair : new KeyValuePair<Type, object>();
	}

	public string GetSelectedName()
	{
		tvTree.Selection.GetSelected(out TreeIter iter);
		// Returns the column 0 text, which AddNodesToTree took from the restriction node.
		return (string)tsTreeStore.GetValue(iter, 0);
	}

	#endregion
}

/// <summary>The texts of the report chooser (translation keys).</summary>
internal static partial class Strings
{
	public const string ReportTitle = "Choose a report";
	public const string ReportTreeSelect = "Report";
	public const string ReportTreeHelp = "Choose the report whose results the panel shows.";
	public const string SelectOneReport = "Please select a report.";
	public const string OkAction = "OK";
	public const string CancelAction = "Cancel";
}

/// <summary>The layout and pictures of the report chooser.</summary>
internal static partial class GladeFiles
{
	public const string InterfaceReportChooser = "Warehouse.Dashboard.ReportChooser.glade";
	public const string ImgReport = "Warehouse.Dashboard.Images.report32.png";
	public const string BtnOk = "Icons.Ok24.png";
	public const string BtnCancel = "Icons.Cancel24.png";
}

/// <summary>The cell renderer attributes the chooser's tree column binds.</summary>
internal static class Columns
{
	public const string Text = "text";
}
