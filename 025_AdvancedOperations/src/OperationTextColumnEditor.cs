/*
 * Adds a right-aligned column headed N. to operation grids for the Parent property, listed as
 * Parent credit note with order 8. The column gets its text and cell style from
 * CellText_ObjectToStringRequest and CellStyleCallback. This sealed class does not declare either,
 * so both come from OperationColumnEditorBase. Initialize runs the base setup first and then
 * registers a search provider.
 */
using System.Collections.Generic;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.Widgets;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class OperationTextColumnEditor : OperationColumnEditorBase
{
    #region Public

    public OperationTextColumnEditor()
    {
    }

    public override string Key
    {
        get { return "Parent"; }
    }

    public override string Name
    {
        get { return Translator.GetString("Parent credit note"); }
    }

    public override int Order
    {
        get { return 8; }
    }

    public override void Initialize(WbpOperationBase operation, List<Button> topButtons)
    {
        base.Initialize(operation, topButtons);

        RegisterSearchProvider();
    }

    public override Column GetColumn(GridNavigator gridNavigator)
    {
        // Tvorba ListView
        CellText cellText = new CellText(string.Empty)
        {
            Alignment = Pango.Alignment.Right
        };
        cellText.ObjectToStringRequest += new System.EventHandler<TextRequestEventArgs>(CellText_ObjectToStringRequest);
        cellText.CellStyleProvider = new CellStyleProvider(CellStyleCallback);
        return new Column(Translator.GetString("N."), cellText, 0.1)
        { MinWidth = 70 };
    }

    #endregion
}
