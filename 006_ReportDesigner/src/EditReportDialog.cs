/*
 * Runs the dialog that creates or edits a custom report's name and group. The constructor stores
 * the report and an optional group id. InitializeForm then loads the Glade layout, sets the
 * strings and embeds a CustomReportGroupsPanel with a group preselected. Save calls BuildReport,
 * which writes the trimmed name and the selected group id into the report, and closes the dialog
 * with Ok only when validation passes.
 */
using System;

using Glade;
using Gtk;

using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.ReportDesigner;

internal sealed class EditReportDialog : DialogBase
{
	CustomReport report;
	CustomReportGroupsPanel reportGroups;
	long? reportGroupId;

	[Widget]
	Dialog dlgEditNewReport;
	[Widget]
	Button btnOK;
	[Widget]
	Button btnCancel;
	[Widget]
	Label lblBasicInfoTab;
	[Widget]
	Label lblName;
	[Widget]
	Entry txtName;
	[Widget]
	Label lblGroupsTab;
	[Widget]
	Alignment algGroups;

	/// <summary>
	/// A null report means a new one is being created; reportGroupId is used only to choose the
	/// preselected group.
	/// </summary>
	public EditReportDialog (CustomReport report, long? reportGroupId)
	{
		this.report = report;
		this.reportGroupId = reportGroupId;
		Initialize ();
	}

	public override Dialog DialogControl {
		get { return dlgEditNewReport; }
	}

	public override string HelpFile {
		get { return "CustomReportEdit.html"; }
	}

	protected override void InitializeForm ()
	{
		this.LoadLocalGlade ("ReportDialogs", "dlgEditNewReport");
		dlgEditNewReport.Icon = FormHelper.LoadLocalImage ("Warehouse.glade.icons.reports.png").Pixbuf;
		btnOK.SetChildImage (FormHelper.LoadImage (Stock.Ok));
		btnCancel.SetChildImage (FormHelper.LoadImage (Stock.Cancel));
		base.InitializeForm ();
		InitializeFormStrings ();
		InitializeGroups ();
		dlgEditNewReport.Shown += DlgEditNewReport_Shown;
		btnOK.Clicked += OnBtnOkClicked;
		// Cancel closes without calling BuildReport, so the report object is left unchanged.
		btnCancel.Clicked += delegate { dlgEditNewReport.Respond (ResponseType.Cancel); };
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		// This null check must run before InitializeGroups, which replaces a null report with a
		// new CustomReport and would turn the title into "Edit Report".
		dlgEditNewReport.Title = report != null
			? Translator.GetString ("Edit Report")
			: Translator.GetString ("Create New Report");
		lblBasicInfoTab.SetText (Translator.GetString ("Basic Information"));
		lblName.SetText (Translator.GetString ("_Name"));
		lblGroupsTab.SetText (Translator.GetString ("_Groups Structure"));
		btnOK.SetChildLabelText (Translator.GetString ("_Save"));
		btnCancel.SetChildLabelText (Translator.GetString ("_Cancel"));
	}

	protected void InitializeGroups ()
	{
		reportGroups = new CustomReportGroupsPanel (false);
		algGroups.Add (reportGroups);
		reportGroups.Show ();
		if (report == null) {
			report = new CustomReport ();
			if (reportGroupId.HasValue) {
				reportGroups.SelectGroupId (reportGroupId.Value);
			}
		} else {
			txtName.Text = report.Name ?? string.Empty;
			// Falls back when the report has no positive GroupId. For example, GroupId 0 with
			// reportGroupId 7 selects 7, and GroupId 0 with a null reportGroupId selects group 1.
			var groupId = report.GroupId > 0 ? report.GroupId : reportGroupId.GetValueOrDefault (1L);
			reportGroups.SelectGroupId (groupId);
		}
	}

	void DlgEditNewReport_Shown (object sender, EventArgs e)
	{
		txtName.GrabFocus ();
	}

	public CustomReport BuildReport ()
	{
		// Edits the same report instance in place, so the new values stay on it even when
		// validation then fails.
		report.Name = txtName.Text.Trim ();
		report.GroupId = reportGroups.GetSelectedGroupId ();
		return report;
	}

	bool Validate ()
	{
		return BuildReport ().Validate (FormHelper.SimpleValidationCallback, null);
	}

	void OnBtnOkClicked (object sender, EventArgs e)
	{
		// When validation fails the dialog stays open for correction.
		if (!Validate ()) {
			return;
		}
		dlgEditNewReport.Respond (ResponseType.Ok);
	}
}
