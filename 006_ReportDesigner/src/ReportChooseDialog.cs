/*
 * A pick-mode chooser for custom reports, with a groups panel beside the grid. selectedGroupIds
 * holds the chosen group id, restored from the last saved group or taken from the panel selection.
 * GetAllEntities uses it to load the grid, and btnNew_Clicked passes it to a new designer page.
 * Select runs the report's filter dialog and opens the result as a page, while New and Edit close
 * the chooser and open the designer instead. Deleting rebuilds the reports menu structure, and
 * OnEntitiesChanged flushes CustomReport after the base handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.ReportDesigner;

internal sealed class ReportChooseDialog : ChooseEdit<CustomReport>
{
	CustomReportGroupsPanel groupsPanel;
	/// <summary>
	/// Holds at most one group id. Null means no group filter, and only index 0 is ever read.
	/// </summary>
	long[] selectedGroupIds;

	public ReportChooseDialog ()
	{
		this.pickMode = true;
		this.Initialize ();
	}

	public override string[] SelectedEntitiesText
	{
		get
		{
			return SelectedItems.Select (item => item.Name).ToArray ();
		}
	}

	public override string HelpFile
	{
		get { return "CustomReports.html"; }
	}

	protected override void InitializeForm()
	{
		base.InitializeForm ();

		Image formIcon = FormHelper.LoadLocalImage ("warehouse-report");
		this.dlgChooseEdit.Icon = formIcon.Pixbuf;
		formIcon.Show ();

		formIcon = FormHelper.LoadLocalImage ("warehouse-report-group");
		this.algDialogIcon.Add (formIcon);
		formIcon.Show ();

		// Permissions for new, edit and delete come from the restriction tree keys under
		// CustomReport.
		this.newAllowed = BusinessDomain.RestrictionTree.HasAccess ("CustomReport/New");
		this.editAllowed = BusinessDomain.RestrictionTree.HasAccess ("CustomReport/Edit");
		this.deleteAllowed = BusinessDomain.RestrictionTree.HasAccess ("CustomReport/Delete");

		// Import, export and the groups toggle are hidden, and the groups panel is added to its
		// own container instead.
		this.btnImport.Visible = false;
		this.btnExport.Visible = false;
		this.btnGroups.Visible = false;

		this.grid.WidthRequest = 800;
		this.groupsPanel = new CustomReportGroupsPanel { WidthRequest = 180 };
		this.algGridGroups.Add (this.groupsPanel);
		this.groupsPanel.Show ();

		this.InitializeFormStrings ();
		this.InitializeGrid ();
	}

	protected override string KeyForKeyboardBindings
	{
		get { return "CustomReport"; }
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings ();

		this.dlgChooseEdit.Title = Translator.GetString ("Custom reports");

		this.btnOK.SetChildLabelText (Translator.GetString ("_Select"));
		this.btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
		this.btnNew.SetChildLabelText (Translator.GetString ("New report...", "Name"));
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid ();

		grid.ColumnController = new ColumnController
		{
			new Column (Translator.GetString ("Name"), "Name", 1.0, "Name") { MinWidth = 70 }
		};

		// The saved group is restored before the selection handler is attached, so a selection
		// change caused by the restore does not reload the grid through it. The groups button is
		// then set active and its toggle handler is called directly.
		this.LoadGroupsState ();
		this.btnGroups.Active = true;
		this.groupsPanel.GroupsTree.Selection.Changed += this.GroupsTreeSelection_Changed;
		this.btnGroups_Toggled (null, null);
	}

	void LoadGroupsState ()
	{
		// A negative saved id means no group: selectedGroupIds stays null and GetAllEntities lists
		// every report. Example: -1 gives null, while 7 gives { 7 } and selects group 7 in the
		// panel.
		long groupId = ReportDesignerConfig.Addin.LastReportGroupId;
		this.selectedGroupIds = groupId >= 0 ? new[] { groupId } : null;
		if (this.selectedGroupIds != null)
			this.groupsPanel.SelectGroupId (groupId);
	}

	/// <summary>The reports of the group picked in the groups panel fill the grid.</summary>
	void GroupsTreeSelection_Changed (object sender, EventArgs e)
	{
		this.selectedGroupIds = new[] { this.groupsPanel.GetSelectedGroupId () };
		this.ReinitializeGrid (false, null);
	}

	/// <summary>
	/// The filter string is not used. Only the first selected group id counts, and only entries of
	/// type Report are kept. With no group selected, all entries of type Report are returned.
	/// </summary>
	protected override void GetAllEntities(string filterString)
	{
		bool anyGroup = this.selectedGroupIds == null || this.selectedGroupIds.Length == 0;
		this.entities = new BindingListModel<CustomReport>
			(CustomReport.GetAll ().Where (counter => (anyGroup || counter.GroupId == this.selectedGroupIds[0]) && counter.EntityType == CustomReportEntityType.Report).ToArray(), true);

		// The grid filters on Name and lists reports sorted by Name, ascending.
		this.entities.FilterProperties.Add ("Name");
		this.entities.Sort ("Name", SortDirection.Ascending);
	}

	protected override void btnNew_Clicked(object o, EventArgs e)
	{
		// As Edit does: the chooser closes, then a new report opens in the designer.
		this.dlgChooseEdit.Respond (ResponseType.Cancel);
		// With no group selected, ?[0] yields null, so the new report gets no group id.
		PresentationDomain.MainForm.AddNewPage( new ReportDesignerPage ( null, this.selectedGroupIds?[0] ) );
	}

	protected override void btnOK_Clicked(object o, EventArgs e)
	{
		base.btnOK_Clicked(o, e);

		// A negative focused row means nothing is focused, so no report runs.
		int focusedRow = grid.FocusedRow;

		if ( focusedRow < 0 )
			return;

		CustomReportQuery query = new CustomReportQuery ( entities[focusedRow] );

		WbpReportResult rr;
		// The filter dialog is disposed once the result is built. If the user closes it with
		// anything but OK, no page opens.
		using ( ReportFilter filter = new ReportFilter ( query ) )
		{
			filter.SetDataQuery();

			ResponseType result = (ResponseType) filter.Run();

			if ( result != ResponseType.Ok )
				return;

			rr = new WbpReportResult ( filter.ExecuteReport(true), query ) { Title = filter.Title, ReportTypeName = query.ReportTypeName };
		}

		PresentationDomain.MainForm.AddNewPage ( rr );
	}

	protected override void btnEdit_Clicked(object o, EventArgs e)
	{
		int focusedRow = grid.FocusedRow;

		if ( focusedRow < 0 )
			return;

		CustomReport report;
		// A focused row past the end of the entity list ends the method quietly instead of
		// throwing.
		try { report = entities[focusedRow]; }
		catch (ArgumentOutOfRangeException) { return; }

		// The chooser closes before the designer page opens for the report's id.
		this.dlgChooseEdit.Respond (ResponseType.Cancel);
		PresentationDomain.MainForm.AddNewPage( new ReportDesignerPage ( report.Id, null ) );
	}

	protected override void btnDelete_Clicked(object o, EventArgs e)
	{
		base.btnDelete_Clicked (o, e);

		// Runs after the base delete flow, so the menu structure reflects the removed reports.
		MenuIntegration.ReinitializeReportsStructure();
	}

	protected override bool DeleteEntity(CustomReport report, Dictionary<DeletePermission, bool> additionalDeleteParams)
	{
		// selectedId is set to the deleted report's id before the delete, and the method always
		// reports success.
		this.selectedId = report.Id;
		CustomReport.Delete ( report.Id );
		return true;
	}

	protected override bool AskDeleteSingleEntity(CustomReport report)
	{
		using ( MessageOkCancel d = new MessageOkCancel ( Translator.GetString( "Delete report" ), null, String.Format( Translator.GetString ( "Are you sure you want to delete report \"{0}\"?" ), report.Name ), "Delete" ) )
			return d.Run() == ResponseType.Ok;
	}

	protected override bool AskDeleteMultipleEntities(int entityCount)
	{
		using ( MessageOkCancel d = new MessageOkCancel ( Translator.GetString( "Delete reports" ), null, String.Format( Translator.GetString ( "Are you sure you want to delete {0} reports?" ), entityCount ), "Delete" ) )
			return d.Run() == ResponseType.Ok;
	}

	protected override void OnEntitiesChanged(int? groupId = null)
	{
		base.OnEntitiesChanged(groupId);

		CustomReport.Flush();
	}
}
