/*
 * Chooser dialog for sales return documents, built on the generic ChooseOperation base. The
 * overrides supply return-specific titles, icons, help page, permission keyword, query-state key,
 * annul prompts and preview widget. They also add a client-name column that is included in
 * filtering.
 */
using Warehouse.Business;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

using System;
using Gtk;

sealed class ReturnChoiceDialog : ChooseOperation<Return>
{
    public ReturnChoiceDialog(DocumentChoiceType choiceType)
        : base(choiceType, OperationType.SalesReturn)
    {
    }

    public override string HelpFile => "Warehouse.AdvancedOperations.Resources.res.Help.SalesReturnList.htm";

    public override string EditPermissionKey => OperationType.SalesReturn.GetKeyword();

    /// <summary>
    /// Gives each choice type its own key. For example, one choice type yields
    /// Dialog_ChooseSalesReturn_ followed by that type's name.
    /// </summary>
    protected override string GetQueryStateKey(DocumentChoiceType choiceType)
    {
        return $"Dialog_ChooseSalesReturn_{choiceType}";
    }

    protected override Image GetSmallIcon()
    {
        return FormHelper.LoadImage("Shortcut.SalesReturn.png");
    }

    protected override Image GetIcon()
    {
        return FormHelper.LoadImage("Button.SalesReturn.png");
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgChoose.Title = Translator.GetString("ChooseSalesReturnTitle");
    }

    /// <summary>
    /// The entity list must be assigned before base.GetEntities runs. SourcePartnerName is then
    /// added to the properties used for filtering.
    /// </summary>
    protected override void GetEntities()
    {
        entities = Return.GetAll(GetFilter());
        base.GetEntities();
        entities.FilterProperties.Add("SourcePartnerName");
    }

    /// <summary>
    /// The client-name column takes a 0.2 width share, never narrower than 70, and is bound to
    /// SourcePartnerName.
    /// </summary>
    protected override void AddPartnerColumn(ColumnController currentCtl)
    {
        currentCtl.Add(new Column(Translator.GetString("ClientName"), "SourcePartnerName", 0.2, "SourcePartnerName") { MinWidth = 70 });
    }

    /// <summary>
    /// With nothing selected the click does nothing, and the base handler is not reached.
    /// </summary>
    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        if (SelectedItem == null)
            return;
        base.btnOK_Clicked(sender, e);
    }

    protected override string GetAnnulTitle()
    {
        return Translator.GetString("AnnulSalesReturn");
    }

    protected override string GetAnnulQuestion()
    {
        return Translator.GetString("DoYouWantToAnnulSalesReturn");
    }

    protected override string GetAnnulMultipleTitle()
    {
        return Translator.GetString("AnnulSalesReturns");
    }

    /// <summary>
    /// The count fills the placeholder. For example, three selected returns put 3 into the
    /// question.
    /// </summary>
    protected override string GetAnnulMultipleQuestion(int count)
    {
        return string.Format(Translator.GetString("DoYouWantToAnnulSelectedXSalesReturns"), count);
    }

    protected override bool GetPreviewVisible()
    {
        return Configuration.Addin.ShowReturnsPreview;
    }

    /// <summary>
    /// The preview visibility is stored in the add-in configuration, so GetPreviewVisible reads
    /// back the last value set.
    /// </summary>
    protected override void SetPreviewVisible(bool visible)
    {
        Configuration.Addin.ShowReturnsPreview = visible;
    }

    protected override PreviewOperation GetPreviewWidget()
    {
        return new ReturnPreviewOperation();
    }
}
