/*
 * Adds an editable Location column to the operation details grid. It is offered for every
 * operation type except bills of material, and only while AllowItemLocation is off. Each detail
 * keeps its location in an OperationProperty with key Location, created on demand. When a row is
 * displayed, OperationRules decides whether the value is refreshed from the detail's lot. Typing,
 * autocomplete picks and finished edits all write through EditLocation. The batchId field carries
 * the last lot batch from one displayed row into the next OperationRules check.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class LotLocationEditor : OperationPropertyEditor
{
    private WbpOperationBase wpf;
    private GridNavigator gridNavigator;
    /// <summary>
    /// -1 until a lot lookup has run; after that, the batch of the last detail looked up.
    /// </summary>
    private long batchId = -1;

    #region Public

    public override bool AppliesToDetailsGrid
    {
        get { return true; }
    }

    public override string Key
    {
        get { return "Location"; }
    }

    public override string Name
    {
        get { return Translator.GetString("Storage location"); }
    }

    public override int Order
    {
        get { return 20; }
    }

    public override bool CheckAvailableFor(OperationType operationType)
    {
        if (operationType == OperationType.BillOfMaterial) {
            return false;
        }
        return !BusinessDomain.AppConfiguration.AllowItemLocation;
    }

    public override void Initialize(WbpOperationBase operation, List<Button> topButtons)
    {
        wpf = operation;
    }

    public override Column GetColumn(GridNavigator gridNavigator)
    {
        // Tvorba ListView
        this.gridNavigator = gridNavigator;

        // Suggestions are the stored Location strings for this operation type.
        EntryAutoComplete<string> entryAutoComplete = new EntryAutoComplete<string>(string.Empty)
        {
            SourceModel = OperationProperty.GetStringSuggestions(wpf.Operation.OperationType, "Location", null)
        };
        entryAutoComplete.Selected += new System.EventHandler<EntryAutoCompleteSelectedEventArgs<string>>(EntryAutoComplete_Selected);

        CellText cellText = new CellText(string.Empty)
        {
            IsEditable = true,
            AutoComplete = entryAutoComplete
        };
        // Display and edit text come from the same handler, so editing starts from the shown
        // value.
        cellText.ObjectToStringRequest += new System.EventHandler<TextRequestEventArgs>(CellText_ObjectToStringRequest);
        cellText.ObjectToEditStringRequest += new System.EventHandler<TextRequestEventArgs>(CellText_ObjectToStringRequest);

        Column column = new Column(Translator.GetString("Location"), cellText, 0.1)
        { MinWidth = 70 };

        column.KeyPressEvent += new CellKeyPressEventHandler(column_KeyPressEvent);
        // A click first calls CurrentColumnEvaluate, then opens the clicked cell for editing.
        column.ButtonPressEvent += delegate (object sender, CellButtonPressEventArgs e)
        {
            wpf.CurrentColumnEvaluate();
            wpf.EditGridCell(e.Cell.Row, e.Cell.Column);
        };
        column.CellEditEnd += Column_CellEditEnd;
        return column;
    }

    private void CellText_ObjectToStringRequest(object sender, TextRequestEventArgs e)
    {
        OperationDetail detail = (OperationDetail)e.Obj;
        OperationProperty property = detail.Properties.FirstOrDefault(o => o.Key == "Location");
        // When OperationRules picks this detail, its location is taken from the lot, and the
        // property is created if missing; otherwise any existing value is shown as is.
        if (OperationRules.IsDetailFilteredOut(detail, property, wpf, batchId)) {

            if (property == null) { // Pokud nebylo pro zbozi zjisteno umisteni -> kajte aktualni nastaveni nebo vytvorte nove umisteni
                property = new OperationProperty { Key = "Location" };
                detail.Properties.Add(property);
            }

            SetZboziDetailLocation(detail, property);
        }

        // With no property, the cell shows an empty string.
        e.Text = property?.StringValue ?? string.Empty;
    }

    private void SetZboziDetailLocation(OperationDetail detail, OperationProperty property)
    {
        // The batch is kept for the next IsDetailFilteredOut call, and the item id goes into
        // IntValue.
        Lot lot = OperationRules.GetLot(detail, wpf?.Operation, out long batch);
        property.IntValue = detail.ItemId;
        batchId = batch;
        // A lot without a location keeps the property's current text, so a typed value is not
        // cleared.
        if (!string.IsNullOrEmpty(lot?.Location)) {
            property.StringValue = lot.Location;
        }
    }

    private bool EditLocation(CellPosition position, string value)
    {
        // The row comes from the grid model, so position must point to an existing row.
        OperationDetail detail = (OperationDetail)gridNavigator.Grid.Model[position.Row];
        OperationProperty property = detail.Properties.FirstOrDefault(o => o.Key == "Location");
        if (property == null) {                                   // Pokud nebylo pro zbozi zjisteno umisteni -> kajte aktualni nastaveni nebo vytvorte nove umisteni
            property = new OperationProperty { Key = "Location" };
            detail.Properties.Add(property);
        }
        property.StringValue = value ?? string.Empty;
        // Always accepts the edit; a null value becomes an empty string.
        return true;
    }

    private void column_KeyPressEvent(object sender, CellKeyPressEventArgs e)
    {
        // GridNavigator handles the key and calls EditLocation with the value entered.
        gridNavigator.ColumnKeyPress(e, EditLocation);
    }

    /// <summary>
    /// The column is not editable when the document is read-only.
    /// </summary>
    public override void OnSetReadOnly(Column column)
    {
        column.ListCell.IsEditable = false;
    }

    private void EntryAutoComplete_Selected(object sender, EntryAutoCompleteSelectedEventArgs<string> e)
    {
        // Writes the chosen suggestion into the cell currently being edited.
        EditLocation(gridNavigator.Grid.EditedCell, e.SelectedEntity);
    }

    private void Column_CellEditEnd(object sender, CellEditEndEventArgs e)
    {
        // A null new value is stored as empty text, and the result tells the grid the edit was
        // accepted.
        e.Result = EditLocation(e.Cell, e.NewValue?.ToString() ?? string.Empty);
    }
    #endregion
}
