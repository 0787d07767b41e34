/*
 * Two add-in extensions for warehouse operations. WastePreviewOperation is a preview for waste
 * operations that reuses the generic operation preview but leaves out both discount columns.
 * OperationNoteEditor2 adds an editable Note column to operation detail grids for every operation
 * type except Proforma. Both the column's display text and its edit text come from
 * OperationDetail.Note. Edits are written back through the grid navigator that GetColumn stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Widgets;

// ------------------------------------------------------------
// WastePreviewOperation
// Preview (impresión) específica de operaciones de pérdida.
// ------------------------------------------------------------
[Extension("/Warehouse/Presentation/PreviewOperation")]
internal sealed class WastePreviewOperation : PreviewOperation<Waste, Warehouse.Business.Operations.WasteDetail>, IAdditionalPreviewOperation
{
    public WastePreviewOperation()
    {
        // The constructor loads a null operation, so the preview starts with no waste assigned
        // until LoadOperation is called again.
        Initialize();
    }

    private void Initialize()
    {
        LoadOperation(null);
    }

    public override void LoadOperation(object operation)
    {
        // Casting null to Waste succeeds, so LoadOperation(null) is valid. Any other type that is
        // not a Waste throws InvalidCastException.
        SetOperation((Waste)operation);
    }

    private void SetOperation(Waste operation)
    {
        // The field is assigned before the setup steps run. These steps fill location, user,
        // totals and edit mode, then build the grid and only then bind it.
        this.operation = operation;
        SetLocation();
        SetUser();
        SetOperationTotalAndEditMode();
        InitializeGrid();
        BindGrid();
    }

    protected override void InitializeDiscountColumn(ColumnController columnController)
    {
        // Intencionalmente vacío: el preview de pérdidas no muestra descuentos.
    }

    protected override void InitializeDiscountValueColumn(ColumnController columnController)
    {
        // Intencionalmente vacío: el preview de pérdidas no muestra descuentos.
    }

    public OperationType OperationType => OperationType.Waste;
}

// ------------------------------------------------------------
// OperationNoteEditor2
// Editor del campo de nota de línea extra mostrado en la grilla.
// ------------------------------------------------------------
[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class OperationNoteEditor2 : OperationPropertyEditor
{
    private WbpOperationBase  operationWbp;
    /// <summary>
    /// This is set only in GetColumn. SetNoteValue reads it, so editing a note requires GetColumn
    /// to have run first.
    /// </summary>
    private GridNavigator _nav;

    public override bool AppliesToDetailsGrid => true;

    public override string Key => "OperationNote";

    public override string Name => Translator.GetString("Note");

    public override int Order => 25;

    public override bool CheckAvailableFor(OperationType type)
    {
        // Every operation type except Proforma gets the note column.
        return type != OperationType.Proforma;
    }

    public override void Initialize(WbpOperationBase operationWbp, List<Button> buttonButtons)
    {
        this.operationWbp = operationWbp;
    }

    public override Column GetColumn(GridNavigator gridNavigator)
    {
        _nav = gridNavigator;

        CellText cell = new CellText(string.Empty) { IsEditable = true };
        cell.ObjectToStringRequest     += OnObjectToString;
        // The same handler serves display and editing, so the editor opens with the raw Note text.
        cell.ObjectToEditStringRequest += OnObjectToString;   // formatted string when editing

        var col = new Column(Translator.GetString("Note"), cell, 0.1) { MinWidth = 70 };
        col.KeyPressEvent  += Column_KeyPressEvent;
        col.ButtonPressEvent += (sender, args) =>
        {
            // The current column is evaluated before editing starts on the clicked cell.
            operationWbp.CurrentColumnEvaluate();
            operationWbp.EditGridCell(args.Cell.Row, args.Cell.Column);
        };
        col.CellEditEnd    += Column_CellEditEnd;   // commit edited text

        return col;
    }

    // Formatter called whenever the grid needs to display/edit a row's note
    private void OnObjectToString(object sender, TextRequestEventArgs args)
    {
        OperationDetail odetail = (OperationDetail)args.Obj;
        args.Text = odetail.Note;
    }

    // Commit a new note value to the model row
    private bool SetNoteValue(CellPosition position, string value)
    {
        ((OperationDetail)_nav.Grid.Model[position.Row]).Note = value;
        // This always reports success to the grid, whatever text was entered.
        return true;
    }

    private void Column_KeyPressEvent(object sender, CellKeyPressEventArgs args)
    {
        // Key presses are passed to the navigator, which uses SetNoteValue to commit. No second
        // callback is supplied.
        _nav.ColumnKeyPress(args, SetNoteValue, null);
    }

    public override void OnSetReadOnly(Column column)
    {
        // The note column stays editable even when the grid is switched to read-only.
        column.ListCell.IsEditable = true;
    }

    private void Column_CellEditEnd(object sender, CellEditEndEventArgs args)
    {
        // A null edit value is stored as an empty string, so Note is never set to null here.
        args.Result = SetNoteValue(args.Cell, (args.NewValue ?? string.Empty).ToString());
    }
}
