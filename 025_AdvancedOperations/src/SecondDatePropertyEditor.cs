/*
 * Adds a "Description" date column to operation detail grids for every operation type except
 * deliveries. Both text handlers make sure the detail row carries an OperationProperty under Key,
 * adding an empty one the first time the row is shown. They then format its date through the base
 * FormatDate. Edits are parsed by ParseCellDate and stored by SetDateValue. SetDateValue finds the
 * row's detail through the Navigator saved in GetColumn and creates the property if it is missing.
 */
using System;
using System.Linq;
using System.Text;
using Mono.Addins;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;

/// <summary>
/// Mono.Addins registers this editor at the operation property editor extension path.
/// </summary>
[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class SecondDatePropertyEditor : DateOperationPropertyEditor
{
	public override string Key
	{
        get { return "ItemDescriptionProperty"; }
	}

	public override string Name
	{
        get { return Translator.GetString ("Description"); }
	}

	public override int Order
	{
		get { return 23; }
	}

    public override bool CheckAvailableFor(OperationType o)
    {
        if (o == OperationType.Delivery)
            return false;
       return true;
    }

	public override Warehouse.Component.ListView.Column GetColumn (GridNavigator o)
	{
	    // Must be set before SetDateValue runs, since that method indexes Navigator.Grid.Model.
	    Navigator = o;
        
		var cell = new CellText(string.Empty) { IsEditable = true };
		// Just displaying a row adds the property, so every rendered detail ends up holding an
		// entry with this key.
		cell.ObjectToStringRequest += (a,b) => {
            // set general props to be added in operation 
			var opDetail = (OperationDetail)b.Obj;
			var prop = opDetail.Properties.FirstOrDefault(m => m.Key == this.Key);
            if (prop == null)
            {
                prop = new OperationProperty { Key = this.Key };
                opDetail.Properties.Add(prop);
            }
            b.Text = this.FormatDate (prop);
		};
        // Uses the same lookup-or-create step as the display handler, so starting an edit on a row
        // never yet painted still finds a property.
        cell.ObjectToEditStringRequest += (a,b) =>
        {
            // set general props to be added in operation 
            var opDetail = (OperationDetail)b.Obj;
            var prop = opDetail.Properties.FirstOrDefault(m => m.Key == this.Key);
            if (prop == null)
            {
                prop = new OperationProperty { Key = this.Key };
                opDetail.Properties.Add(prop);
            }
            b.Text = this.FormatDate(prop);
        };

		var col = new Warehouse.Component.ListView.Column(Translator.GetString ("Description"), cell, 0.1) { MinWidth = 70 };
		col.KeyPressEvent += OnCellKeyPressed;
        col.ButtonPressEvent += OnCellButtonClicked;
        col.CellEditEnd += (a, b) =>
        {
            // A null NewValue becomes an empty string before parsing, and the parse result becomes
            // the edit's result.
            b.Result = ParseCellDate(b.Cell,((object)b.NewValue ?? string.Empty).ToString());
        };

		return col;
	}

    protected override bool UsesDateTime()
    {
        // The expiry editor returns false here.
        return true;
    }

	protected override void SetDateValue(int row, DateTime date)
	{
        // The row index selects the OperationDetail directly from the grid model.
        var cModel = (OperationDetail)Navigator.Grid.Model [row];
        var prop = cModel.Properties.FirstOrDefault(m => m.Key == this.Key);
        if (prop == null)
        {
            prop = new OperationProperty { Key = this.Key };
            cModel.Properties.Add(prop);
        }
        // Only DateValue is set; other fields of an existing property are left unchanged.
        prop.DateValue = date;
	}

	/// <summary>
	/// Is not editable when the grid is set to read-only.
	/// </summary>
	public override void OnSetReadOnly (Warehouse.Component.ListView.Column o)
	{
		o.ListCell.IsEditable = false;
	}
}
