using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>The chooser of the saved wastes: to edit one again or to reprint them.</summary>
sealed class WasteChoiceDialog : ChooseOperation<Waste>
{
    public WasteChoiceDialog(DocumentChoiceType choiceType)
        : base(choiceType, OperationType.Waste)
    {
    }

    public override string EditPermissionKey => OperationType.Waste.GetKeyword();

    protected override string GetQueryStateKey(DocumentChoiceType choiceType) => $"Dialog_ChooseWaste_{choiceType}";

    protected override Image GetSmallIcon() => FormHelper.LoadImage("Icons.Waste16.png");

    protected override Image GetIcon() => FormHelper.LoadImage("Icons.Waste32.png");

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgChoose.Title = Translator.GetString("Wastes");
    }

    protected override void GetEntities()
    {
        entities = Waste.GetAll(GetFilter());
        base.GetEntities();
    }
}
