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
	public ReportChooseDialog ()
	{
		// Pick mode is set before Initialize so the base form is built as a chooser; setting it
		// afterwards would not affect the already built form.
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

		// Each action is enabled only when the restriction tree grants the matching CustomReport
		// path to the current user.
		this.newAllowed = BusinessDomain.RestrictionTree.HasAccess ("CustomReport/New");
		this.editAllowed = BusinessDomain.RestrictionTree.HasAccess ("CustomReport/Edit");
		this.deleteAllowed = BusinessDomain.RestrictionTree.HasAccess ("CustomReport/Delete");

		// Import, export, groups and location buttons are hidden here; the groups panel is still
		// shown because InitializeGrid switches the toggle on in code.
		this.btnImport.Visible = false;
		this.btnExport.Visible = false;
		this.btnGroups.Visible = false;
		this.btnLocation.Visible = false;

		this.lblGridWidth.WidthRequest = 800;
		this.groupsPanel.HideDeletedGroup = true;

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

		// The toggle is made active and its handler is called directly, with null sender and args,
		// so the groups panel opens without a user click. The handler must accept null arguments.
		this.btnGroups.Active = true;
		this.groupsPanel.GroupsTree.Selection.Changed += this.GroupsTreeSelection_Changed;
		this.btnGroups_Toggled (null, null);
	}

	protected override void LoadGroupsState ()
	{
		long groupId = ReportDesignerConfig.Addin.LastReportGroupId;
		// A negative stored group id means no remembered group. A null selection makes
		// GetAllEntities list every report.
		this.selectedGroupIds = groupId >= 0 ? new[] { groupId } : null;
	}

	/// <summary>
	/// The filter string is not used. Only the first selected group id counts, and only entries of
	/// type Report are kept. With no group selected, GetAll is returned unfiltered, including
	/// entries of other entity types.
	/// </summary>
	protected override void GetAllEntities(string filterString)
	{
		this.entities = new BindingListModel<CustomReport>
			(this.selectedGroupIds != null && this.selectedGroupIds.Length > 0
				? CustomReport.GetAll ().Where (counter => counter.GroupId == this.selectedGroupIds[0] && counter.EntityType == CustomReportEntityType.Report).ToArray()
				: CustomReport.GetAll (), true);

		this.entities.FilterProperties.Add ("Name");
		this.entities.Sort ("Name", SortDirection.Ascending);
	}

	protected override Message GetMovingToGroupMessage (GroupBase dstGroup)
	{
		return new Message (Translator.GetString ("Move report to group"), MessageIcon.None, String.Format (Translator.GetString ("Are you sure you want to move selected report to group \"{0}\"?"), dstGroup.Name), "Move" );
	}

	protected override void SelectFirstRow()
	{
		base.SelectFirstRow();

		// Select is enabled only when the grid has at least one row, so an empty group cannot be
		// confirmed.
		this.btnOK.Sensitive = this.grid.Model.Count > 0;
	}

	#region Groups

	protected override bool CanEditGroups
	{
		get { return true; }
	}

	protected override IEnumerable<GroupBase> GetAllGroups()
	{
		return CustomReportGroup.GetAll ();
	}

	protected override GroupBase CreateNewGroup()
	{
		return new CustomReportGroup ();
	}

	protected override void OnGroupCreated()
	{
		MenuIntegration.ReinitializeReportsStructure();
	}

	protected override void OnGroupRenamed()
	{
		MenuIntegration.ReinitializeReportsStructure();
	}

	/// <summary>
	/// The group with Id 1 is taken as the root. If no group has that id, null is returned.
	/// </summary>
	protected override GroupBase GetAllGroupsRoot( IEnumerable<GroupBase> allGroups )
	{
		foreach ( CustomReportGroup group in allGroups )
			if ( group.Id == 1 )
				return group;

		return null;
	}

	protected override DeletePermission GetDeletePermission(GroupBase group)
	{
		return CustomReportGroup.RequestDelete ( group.Id );
	}

	protected override void DeleteGroup(GroupBase group)
	{
		group.Delete();
	}

	protected override void OnGroupDeleted()
	{
		MenuIntegration.ReinitializeReportsStructure();
	}

	protected override void OnEntitiesMovedToAGroup()
	{
		MenuIntegration.ReinitializeReportsStructure();
	}

	#endregion

	protected override void btnOK_Clicked(object o, EventArgs e)
	{
		base.btnOK_Clicked(o, e);

		// A negative focused row means nothing is focused, so no report is run.
		int focusedRow = grid.FocusedRow;

		if ( focusedRow < 0 )
			return;

		CustomReportQuery query = new CustomReportQuery ( entities[focusedRow] );

		WbpReportResult rr;
		using ( ReportFilter filter = new ReportFilter ( query ) )
		{
			filter.SetDataQuery();

			// The report is built only when the filter dialog returns Ok; any other response ends
			// the method without opening a page.
			ResponseType result = (ResponseType) filter.Run();

			if ( result != ResponseType.Ok )
				return;

			// The result is created while the filter is still alive, because ExecuteReport, Title
			// and the query all come from it before disposal.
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
		// The focused row can be past the end of the model, for example after a delete, so an
		// out-of-range index is treated as no selection.
		try { report = entities[focusedRow]; }
		catch (ArgumentOutOfRangeException) { return; }

		// The chooser is closed first, then the designer page is opened on the main form.
		this.btnCancel_Clicked ( null, null );
		PresentationDomain.MainForm.AddNewPage( new ReportDesignerPage ( report.Id, null ) );
	}

	protected override void btnDelete_Clicked(object o, EventArgs e)
	{
		base.btnDelete_Clicked (o, e);

		// The menu structure is rebuilt after every delete attempt, whatever the base handling
		// did.
		MenuIntegration.ReinitializeReportsStructure();
	}

	protected override bool DeleteEntity(CustomReport report, Dictionary<DeletePermission, bool> additionalDeleteParams)
	{
		// The deleted id is kept in selectedId before the entity is removed.
		this.selectedId = report.Id;
		CustomReport.Delete ( report.Id );
		return true;
	}

	protected override bool AskDeleteSingleEntity(CustomReport report)
	{
		using ( MessageOkCancel d = new MessageOkCancel ( Translator.GetString( "Delete report" ), MessageIcon.None, String.Format( Translator.GetString ( "Are you sure you want to delete report \"{0}\"?" ), report.Name ), "Delete" ) )
			return d.Run() == (int) ResponseType.Ok;
	}

	protected override bool AskDeleteMultipleEntities(int entityCount)
	{
		using ( MessageOkCancel d = new MessageOkCancel ( Translator.GetString( "Delete reports" ), MessageIcon.None, String.Format( Translator.GetString ( "Are you sure you want to delete {0} reports?" ), entityCount ), "Delete" ) )
			return d.Run() == (int) ResponseType.Ok;
	}

	protected override void OnEntitiesChanged(params long[] reportIds)
	{
		base.OnEntitiesChanged(reportIds);

		// The report cache is flushed after the base change handling, so later GetAll calls see
		// the change.
		CustomReport.Flush();
	}
}
