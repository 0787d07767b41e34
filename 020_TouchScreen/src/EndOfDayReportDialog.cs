/*
 * Edits one end-of-day button: its label and the list of report type ids it prints or runs. The
 * constructor keeps the starting label and ids. InitializeForm loads the layout, ticks each fixed
 * check box whose id is in the list (or in a default list), and adds a check box for each custom
 * action allowed in manager or operator mode. OK validates, writes the new label and ids back into
 * the same fields and answers Ok, so GetButtonText and GetSelectedActions return the edited values
 * afterwards. Cancel answers Cancel and leaves the starting values in place.
 */
using System;
using Warehouse.Business;
using Warehouse.Component;
using Gtk;
using Glade;
using Warehouse.Data;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed partial class EndOfDayReportDialog : DialogBase, ITouchFriendlyCustomizable
{
	/// <summary>
	/// With no trailing arguments, params passes an empty array, which InitializeForm treats like
	/// null and replaces with its default selection. The ids may mix ReportTypes values with custom
	/// action Type values.
	/// </summary>
	public EndOfDayReportDialog(bool isForManager, string buttonLabel, params int[] actions)
	{
		m_isForManager = isForManager;
		m_buttonLabel = buttonLabel;
		m_actions = actions;
		Initialize();
	}

	/// <summary>
	/// Returns the dialog field bound from the layout, so it is null until InitializeForm has
	/// loaded the layout.
	/// </summary>
	public override Gtk.Dialog DialogControl
	{
		get
		{
			return dlgEditNewEndOfDayReport;
		}
	}

	public override string HelpFile
	{
		get
		{
			return "K_12__Akcija.htm";
		}
	}

	/// <summary>
	/// Both getters return the constructor values until OK succeeds, and the values accepted by
	/// btnOK_Clicked after that.
	/// </summary>
	public string GetButtonText()
	{
		return m_buttonLabel;
	}

	public int[] GetSelectedActions()
	{
		return m_actions;
	}

	protected override void InitializeForm()
	{
		// The [Widget] fields are bound from the embedded layout here, so this call must come
		// before any line below that touches a widget.
		ComponentHelper.LoadLocalGlade(this, m_assembly, m_widgetTree);
		dlgEditNewEndOfDayReport.Icon = FormHelper.LoadImage("x16.8bit.graphics.dialog_info.gif").Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage("x16.8bit.graphics.dialog_ok.gif"));
		btnCancel.SetChildImage(FormHelper.LoadImage("x16.8bit.graphics.dialog_cancel.gif"));
		
		base.InitializeForm();
		InitializeFormStrings();
		
		txtButton.Text = m_buttonLabel;
        // A null or empty list falls back to three ids. For example, a dialog made with no actions
        // opens with the payment type, end of shift and Z report boxes ticked and every other
        // fixed box clear.
        int[] actions = m_actions != null && m_actions.Length > 0 ?
            m_actions :
            new[]
                {
                    (int)ReportTypes.PrintSalesByCustomPaymentType, 
                    (int)ReportTypes.EndShift, 
                    (int)ReportTypes.ZReport,
				};

        // Each fixed box is ticked only when its id is in the list; the first box,
        // chkPrintAllSales, stands for SalesBySalesOperators.
        chkPrintAllSales.Active = actions.Contains((int)ReportTypes.SalesBySalesOperators);
        chkPrintSalesByPaymentType.Active = actions.Contains((int)ReportTypes.PrintSalesByCustomPaymentType);
        chkPrintSalesByOperatorAndPaymentType.Active = actions.Contains((int)ReportTypes.PrintSalesByOperatorAndPaymentType);
        chkPrintSalesByLocation.Active = actions.Contains((int)ReportTypes.PrintSalesByLocation);
        chkPrintSalesByItem.Active = actions.Contains((int)ReportTypes.PrintSalesByItem);
        chkPrintSalesByItemGroup.Active = actions.Contains((int)ReportTypes.PrintSalesByItemGroup);
        chkPrintSalesByMainItemGroup.Active = actions.Contains((int)ReportTypes.PrintSalesByMainItemGroup);
        chkPrintCorrections.Active = actions.Contains((int)ReportTypes.PrintCorrections);
        chkPrintDiscounts.Active = actions.Contains((int)ReportTypes.PrintDiscounts);
        chkEndShift.Active = actions.Contains((int)ReportTypes.EndShift);
        chkPrintXReport.Active = actions.Contains((int)ReportTypes.XReport);
        chkPrintZReport.Active = actions.Contains((int)ReportTypes.ZReport);

		// Custom actions come in ascending Order and get a box only if Available and allowed in
		// this mode: the operator dialog needs AvailableForOperatorReport and the manager dialog
		// needs AvailableForManagerReport. An action allowed only for managers thus appears in the
		// manager dialog and not in the operator one.
		foreach(ICustomEndOfDayAction action in EndOfDayReports.GetCustomActions().OrderBy(id=>id.Order))
        {
			if (action.Available)
				if (m_isForManager || action.AvailableForOperatorReport)
				if (!m_isForManager || action.AvailableForManagerReport)
                {	
					CheckButton reportButton = new CheckButton(action.ActionLabel);
					reportButton.Active = actions.Contains(action.Type);
					reportButton.Show();
					vboActions.PackStart(reportButton, false, true, 0);
					// Keeping each action paired with its box lets btnOK_Clicked turn a ticked box
					// back into the action's Type.
					m_reportChButtons.Add(new KeyValuePair<ICustomEndOfDayAction, CheckButton>(action, reportButton));	
				}	
        }
		
		// Hidden boxes are skipped on OK, so the operator dialog drops
		// PrintSalesByOperatorAndPaymentType even when the starting list contained it and the box
		// was ticked.
		if (!m_isForManager)
			chkPrintSalesByOperatorAndPaymentType.Visible = false;

		dlgEditNewEndOfDayReport.Shown += delegate
		{
			txtButton.GrabFocus();
		};
		
		btnOK.Clicked += new System.EventHandler(btnOK_Clicked);
		btnCancel.Clicked += new System.EventHandler(btnCancel_Clicked);
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		
		// The title is the only text here that depends on the mode.
		dlgEditNewEndOfDayReport.Title = m_isForManager ?
			Translator.GetString("EditNewManagerEndOfDayReportActionTitle") :
			Translator.GetString("EditNewOperatorEndOfDayReportActionTitle");
		lblButton.SetText(Translator.GetString("Button"));
		lblActions.SetText(Translator.GetString("ReportsPrintedOnEndOfDay"));			
		
		this.chkPrintAllSales.Label = Translator.GetString("SalesByOperators");
		this.chkPrintSalesByPaymentType.Label = Translator.GetString("SalesByPaymentType");
		this.chkPrintSalesByOperatorAndPaymentType.Label = Translator.GetString("SalesByOperatorAndPaymentType");
		this.chkPrintSalesByLocation.Label = Translator.GetString("ReportSalesByLocation");
		this.chkPrintSalesByItem.Label = Translator.GetString("ReportSalesByItem");
		this.chkPrintSalesByItemGroup.Label = Translator.GetString("SalesByItemCategory");
		this.chkPrintSalesByMainItemGroup.Label = Translator.GetString("SalesByItemGroup");
		this.chkPrintCorrections.Label = Translator.GetString("Corrections");
		this.chkPrintDiscounts.Label = Translator.GetString("Discounts");
		this.chkEndShift.Label = Translator.GetString("EndOfShift");
		this.chkPrintXReport.Label = Translator.GetString("PrintXifteReport");
		this.chkPrintZReport.Label = Translator.GetString("PrintZifteReport");

		btnOK.SetChildLabelText(Translator.GetString("MakeButton"));
		btnCancel.SetChildLabelText(Translator.GetString("DontMakeButton"));
	}

	/// <summary>
	/// A blank or whitespace-only label is rejected first, and an empty selection second. On either
	/// failure the method returns without Respond, so the dialog stays open and the stored label
	/// and ids are unchanged.
	/// </summary>
	private void btnOK_Clicked(object sender, System.EventArgs e)
	{
		if (string.IsNullOrWhiteSpace(txtButton.Text))
		{
			MessageError.ShowDialog(Translator.GetString("InvalidButtonActionDescription"), ErrorSeverity.Important);
			txtButton.GrabFocus();
			return;
		}

		var selectedReportTypes = new List<int>();

		// Ids are collected in box order, not in the starting list's order, and a fixed box counts
		// only when it is both visible and ticked.
		if (chkPrintAllSales.Visible && chkPrintAllSales.Active)
			selectedReportTypes.Add((int)ReportTypes.SalesBySalesOperators);
        if (chkPrintSalesByPaymentType.Visible && chkPrintSalesByPaymentType.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintSalesByCustomPaymentType);
        if (chkPrintSalesByOperatorAndPaymentType.Visible && chkPrintSalesByOperatorAndPaymentType.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintSalesByOperatorAndPaymentType);
        if (chkPrintSalesByLocation.Visible && chkPrintSalesByLocation.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintSalesByLocation);
        if (chkPrintSalesByItem.Visible && chkPrintSalesByItem.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintSalesByItem);
        if (chkPrintSalesByItemGroup.Visible && chkPrintSalesByItemGroup.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintSalesByItemGroup);
        if (chkPrintSalesByMainItemGroup.Visible && chkPrintSalesByMainItemGroup.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintSalesByMainItemGroup);
        if (chkPrintCorrections.Visible && chkPrintCorrections.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintCorrections);
        if (chkPrintDiscounts.Visible && chkPrintDiscounts.Active)
            selectedReportTypes.Add((int)ReportTypes.PrintDiscounts);
        if (chkEndShift.Visible && chkEndShift.Active)
            selectedReportTypes.Add((int)ReportTypes.EndShift);
        if (chkPrintXReport.Visible && chkPrintXReport.Active)
            selectedReportTypes.Add((int)ReportTypes.XReport);
        if (chkPrintZReport.Visible && chkPrintZReport.Active)
            selectedReportTypes.Add((int)ReportTypes.ZReport);

		// Custom boxes are appended after all fixed ones and are tested only for Active.
		selectedReportTypes.AddRange(m_reportChButtons.Where(id => id.Value.Active).Select(id => id.Key.Type));

		if (selectedReportTypes.Count == 0)
		{
			MessageError.ShowDialog(Translator.GetString("YouMustSelectAtLeastOneReport"), ErrorSeverity.Important);
			return;
		}

		// The fields are overwritten only here, before Respond, so the getters already return the
		// new values when the caller sees Ok.
		m_actions = selectedReportTypes.ToArray();
		m_buttonLabel = txtButton.Text;
		dlgEditNewEndOfDayReport.Respond(ResponseType.Ok);
	}

	/// <summary>
	/// Enlarges only the OK and Cancel buttons; the check boxes and the entry keep their size.
	/// </summary>
	public void MakeForTouchFriendly()
	{
		FormHelper.MakeButtonBigger(btnOK);
		FormHelper.MakeButtonBigger(btnCancel);
	}

	private void btnCancel_Clicked(object sender, System.EventArgs e)
	{
		dlgEditNewEndOfDayReport.Respond(ResponseType.Cancel);
	}

	// The layout is the embedded EndOfDayReportDialog.glade; the assembly is named first.
	private const string m_assembly = "Warehouse.TouchScreen";
	private const string m_widgetTree = "Warehouse.TouchScreen.EndOfDayReportDialog.glade";

	/// <summary>
	/// m_buttonLabel and m_actions hold the constructor values and are replaced together on a
	/// successful OK. m_isForManager stays fixed for the dialog's life.
	/// </summary>
	private readonly bool m_isForManager;
	private string m_buttonLabel;
	private int[] m_actions;

	#pragma warning disable 649
	#pragma warning disable 169

	[Widget]
	private Gtk.Dialog dlgEditNewEndOfDayReport;
	[Widget]
	private Gtk.Button btnOK;
	[Widget]
	private Gtk.Button btnCancel;
	[Widget]
	private Gtk.Label lblButton;
	[Widget]
	private Gtk.Entry txtButton;
	[Widget]
	private Gtk.Label lblActions;
	[Widget]
	private Gtk.VBox vboActions;
	[Widget]
	private Gtk.CheckButton chkPrintAllSales;
	[Widget]
	private Gtk.CheckButton chkPrintSalesByPaymentType;
	[Widget]
	private Gtk.CheckButton chkPrintSalesByOperatorAndPaymentType;
	[Widget]
	private Gtk.CheckButton chkPrintSalesByLocation;
	[Widget]
	private Gtk.CheckButton chkPrintSalesByItem;
	[Widget]
	private Gtk.CheckButton chkPrintSalesByItemGroup;
	[Widget]
	private Gtk.CheckButton chkPrintSalesByMainItemGroup;
	[Widget]
	private Gtk.CheckButton chkPrintCorrections;
	[Widget]
	private Gtk.CheckButton chkPrintDiscounts;
	[Widget]
	private Gtk.CheckButton chkEndShift;
	[Widget]
	private Gtk.CheckButton chkPrintXReport;
	[Widget]
	private Gtk.CheckButton chkPrintZReport;

	/// <summary>
	/// Filled once in InitializeForm with one entry per custom box added there; it stays empty if
	/// no custom action passes the filters.
	/// </summary>
	private readonly List<KeyValuePair<ICustomEndOfDayAction, CheckButton>> m_reportChButtons = new List<KeyValuePair<ICustomEndOfDayAction, CheckButton>>();
}
