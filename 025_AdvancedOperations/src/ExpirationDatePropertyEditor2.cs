/*
 * Adds an editable production-date column to operation detail grids, registered as an operation
 * property editor extension. The column is offered for every operation type except warehouse value
 * adjusting, and only while the app configuration does not allow item expiration dates. When a
 * cell asks for its text, the detail's ProductionDate property is looked up. If OperationRules
 * reports the detail as filtered out, the property is created when missing and filled from the
 * detail's lot, whose id is kept in lastLotId for the next check. Edited text goes through
 * ParseCellDate, and SetDateValue writes a date into the detail at a grid row.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Mono.Addins;
using Warehouse.Component.ListView;
using Warehouse.Data;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class ExpirationDatePropertyEditor2 : DateOperationPropertyEditor
{
    /// <summary>
    /// Lot id from the most recent lot lookup, fed back into IsDetailFilteredOut; the constructor
    /// starts it at -1.
    /// </summary>
    long lastLotId;

    public ExpirationDatePropertyEditor2()
    {
        lastLotId = -1;
    }

    public override string Key
    {
        get { return DefinedCommandArgumentKey.ProductionDate; }
    }

    public override string Name
    {
        get { return Translator.GetString("Production Date"); }
    }

    public override int Order
    {
        get { return 19; }
    }

    public override bool CheckAvailableFor(OperationType op)
    {
        if (op == OperationType.WarehouseValueAdjusting)
            return false;

        // Available only while item expiration dates are switched off in the configuration.
        return !BusinessDomain.AppConfiguration.AllowItemExpirationDate;
    }

    public override Column GetColumn(GridNavigator navigator)
    {
        // Kept so SetDateValue can turn a row index back into the detail.
        Navigator = navigator;
        var dueDateCell = new CellText(string.Empty) { IsEditable = true };
        dueDateCell.ObjectToStringRequest += HandleDueDateToStringRequest;
        // The same handler serves display and edit text, so editing starts from the formatted date
        // that is shown.
        dueDateCell.ObjectToEditStringRequest += HandleDueDateToStringRequest;
        var col = new Column(Translator.GetString("Production Date"), dueDateCell, 0.1) { MinWidth = 70 };
        col.KeyPressEvent += OnCellKeyPressed;
        col.ButtonPressEvent += OnCellButtonClicked;
        col.CellEditEnd += col_CellEditEnd;
        return col;
    }

    void HandleDueDateToStringRequest(object sender, TextRequestEventArgs e)
    {
        var detail = (OperationDetail)e.Obj;
        // prop is null when the detail has no production date property yet.
        var prop = detail.Properties.FirstOrDefault(p => p.Key == DefinedCommandArgumentKey.ProductionDate);

        if (OperationRules.IsDetailFilteredOut(detail, prop, GetOperation(), lastLotId))
        {
            // The property is added to the detail here, so later requests find it instead of
            // creating another.
            if (prop == null)
            {
                prop = new OperationProperty { Key = DefinedCommandArgumentKey.ProductionDate };
                detail.Properties.Add(prop);
            }
            AssignProperties(detail, prop);
        }

        e.Text = FormatDate(prop);
    }

    void AssignProperties(OperationDetail detail, OperationProperty prop)
    {
        Lot lot;
        long lotId;
        // When GetOperation() returns null, the ?. operator passes a null operation to GetLot.
        lot = OperationRules.GetLot(detail, GetOperation()?.Operation, out lotId);
        prop.IntValue = detail.ItemId;
        // Updated on every lookup, even when no lot is found.
        lastLotId = lotId;

        // Without a lot, or when the lot has no production date, the property keeps its previous
        // date and only its IntValue is set.
        if (lot != null)
        {
            if (lot.ProductionDate.HasValue)
                prop.DateValue = lot.ProductionDate;
        }
    }

    protected override bool UsesDateTime ()
    {
        return false;
    }

    protected override void SetDateValue(int objectIndex, DateTime value)
    {
        // objectIndex is a row of the grid model, whose rows are operation details.
        var detail = (OperationDetail)Navigator.Grid.Model[objectIndex];
        detail.SetPropertyValue(DefinedCommandArgumentKey.ProductionDate, (DateTime?)value);
    }

    public override void OnSetReadOnly(Column col)
    {
        // The column is not editable when the grid is set read-only.
        col.ListCell.IsEditable = false;
    }

    void col_CellEditEnd(object sender, CellEditEndEventArgs e)
    {
        // A null edit value becomes an empty string before parsing.
        e.Result = ParseCellDate(e.Cell, (e.NewValue ?? string.Empty).ToString());
    }
}
