/*
 * Specialises the generic operation chooser for credit notes. The base class drives the dialog,
 * and these overrides supply its help page, edit permission, icons, title, list columns, cancel
 * prompts and preview settings. GetEntities loads the list through the base filter and records
 * that filter under a key built from the DocumentChoiceType, so each choice type keeps its own
 * stored query.
 */
using System;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Warehouse.Data.Model;
using Warehouse.Presentation.Widgets;
using Warehouse.Presentation.Preview;
using Dialog = Gtk.Dialog;

sealed class CreditNoteChooser : ChooseOperation<CreditNote>
{
    public CreditNoteChooser(DocumentChoiceType documentChoiceType)
        : base(documentChoiceType, OperationType.CreditNote)
    {
    }

    public override string HelpFile
    {
        get { return "advancedops.chm::/03_dokumenty/reklamace.html"; }
    }

    public override string EditPermissionKey
    {
        get { return "AdvancedOperations"; }
    }

    protected override string GetQueryStateKey(DocumentChoiceType choiceType)
    {
        // Each choice type gets its own key, so their stored filters do not mix.
        return $"AdvancedOperations.Actions.CreditNotesDialog.{choiceType}";
    }

    protected override Image GetSmallIcon()
    {
        return FormHelper.LoadLocalImage("credit_notes_16.png");
    }

    protected override Image GetIcon()
    {
        return FormHelper.LoadLocalImage("credit_notes_64.png");
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgChoose.Title = Translator.GetString("Credit note");
    }

    protected override void GetEntities()
    {
        DataQuery query = GetFilter();
        entities = CreditNote.GetAll(query);
        // Text filtering matches number, description and partner name, and the highest numbers are
        // listed first.
        entities.FilterProperties.Add(new[] { CommonColumns.NUMBER, CommonColumns.DESCRIPTION, CommonColumns.PARTNER_NAME });
        entities.Sort(CommonColumns.NUMBER, SortDirection.Desc);
        // Stores the query just used under this chooser's key.
        DocumentQueryState.SetByClass(queryStateKey, query);
    }

    protected override void AddNumberColumn(ColumnController columns)
    {
        // The number is displayed through NUMBER_ORDER, while the column itself is keyed to
        // NUMBER.
        columns.Add(new Column(Translator.GetString("N."),
            new CellTextDocumentNumber(CommonColumns.NUMBER_ORDER),
            0.1, CommonColumns.NUMBER)
        { MinWidth = 90 });
    }

    protected override void AddPartnerColumn(ColumnController columns)
    {
        columns.Add(new Column(Translator.GetString("Partner"),
            CommonColumns.PARTNER_NAME, 0.2, CommonColumns.PARTNER_NAME)
        { MinWidth = 70 });
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        // With nothing selected, OK does nothing and the dialog stays open.
        if (SelectedItem == null) {
            return;
        }

        base.btnOK_Clicked(sender, e);
    }

    protected override string GetAnnulTitle()
    {
        return Translator.GetString("Cancel a credit note");
    }

    protected override string GetAnnulQuestion()
    {
        return Translator.GetString("Are you sure you want to cancel the selected credit note?");
    }

    protected override string GetAnnulMultipleTitle()
    {
        return Translator.GetString("Cancel the selected credit notes");
    }

    protected override string GetAnnulMultipleQuestion(int count)
    {
        // Example: a count of 3 gives "Are you sure you want to cancel 3 selected credit notes?".
        return string.Format(Translator.GetString("Are you sure you want to cancel {0} selected credit notes?"), count);
    }

    #region Preview

    protected override bool GetPreviewVisible()
    {
        // Preview visibility lives in the add-in configuration flag ShowCreditNotesPreview, which
        // SetPreviewVisible writes.
        return Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowCreditNotesPreview;
    }

    protected override void SetPreviewVisible(bool visible)
    {
        Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowCreditNotesPreview = visible;
    }

    protected override PreviewOperation GetPreviewWidget()
    {
        // A new preview widget is created on each call.
        return new CreditNotePreviewOperation();
    }

    #endregion
}
