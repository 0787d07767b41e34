/*
 * Adds an editable free-text grid column to operation detail rows, storing each row's text as an
 * operation property under one fixed key. Initialize must run before GetColumn, because the
 * column's suggestions and its display default read the stored page's operation. GetColumn in turn
 * stores the navigator that Evaluate uses to find the edited row. Display, key presses,
 * autocomplete picks and finished edits all look up the same key, reuse an existing property, and
 * add one only when none is found. So this code never adds a second one to a row.
 */
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

/// <summary>
/// A free-text 'partner' operation property editor.
/// </summary>
[Mono.Addins.Extension( "/Warehouse/Presentation/OperationPropertyEditor" )]
internal sealed class PartnerNameOperationPropertyEditor : OperationPropertyEditor
{
	private WbpOperationBase page;
	private GridNavigator navigator;

	/// <summary>True if the property can be entered in an operation item.</summary>
	public override bool AppliesToDetailsGrid => true;

	// Static data which are identical for all editors of this type.
	public override string Key => StringResolver.ResolveString( -1290989760 );

	public override string Name => Translator.GetString( StringResolver.ResolveString( -1290989760 ) );

	public override int Order => 22;

	/// <summary>
	/// Hidden for request operations, and for every other operation type whenever per-item
	/// locations are enabled in the configuration.
	/// </summary>
	public override bool CheckAvailableFor( OperationType operationType )
	{
		if( operationType == OperationType.Request )
			return false;

		return !BusinessDomain.AppConfiguration.AllowItemLocation;
	}

	public override void Initialize( WbpOperationBase page, System.Collections.Generic.List<Button> extraButtons )
	{
		this.page = page;
	}

	/// <summary>
	/// Keeps the navigator for later Evaluate calls; calling this again replaces it, so the editor
	/// follows only the most recent column.
	/// </summary>
	public override Column GetColumn( GridNavigator navigator )
	{
		this.navigator = navigator;

		// Suggestions are strings stored earlier under this key for the page's current operation
		// type.
		var autoComplete = new EntryAutoComplete<string>( string.Empty ) {
			SourceModel = OperationProperty.GetStringSuggestions( this.page.Operation.OperationType, StringResolver.ResolveString( -1290989760 ) ),
		};
		autoComplete.Selected += this.AutoCompleteSelected;

		var cell = new CellText( string.Empty ) {
			IsEditable = true,
			AutoComplete = autoComplete,
		};
		// Display and edit text share one handler, so editing starts from the shown value, which
		// may be the seeded partner-name default.
		cell.ObjectToStringRequest += this.ObjectToStringRequest;
		cell.ObjectToEditStringRequest += this.ObjectToStringRequest;

		var column = new Column( Translator.GetString( StringResolver.ResolveString( -1290989760 ) ), cell, 0.1 ) {
			MinWidth = 70,
		};
		column.KeyPressEvent += this.CellKeyPress;
		// The page's current column is evaluated before editing switches to the clicked cell.
		column.ButtonPressEvent += ( _, e ) => {
			this.page.CurrentColumnEvaluate();
			this.page.EditGridCell( e.Cell.Row, e.Cell.Column );
		};
		column.CellEditEnd += this.CellEditEnd;

		return column;
	}

	private void ObjectToStringRequest( object sender, TextRequestEventArgs e )
	{
		var operation = (OperationDetail)e.Obj;
		var property = operation.Properties.FirstOrDefault( prop => prop.Key == StringResolver.ResolveString( -1290989760 ) );
		// Reading a row's text has a side effect. A row with no such property and an item id of
		// zero or more gets one added, seeded with the operation's partner name, so the default
		// becomes a stored value once the row is shown. Rows with a negative item id show empty
		// text and get nothing added.
		if( property == null && operation.ItemId >= 0L ) {
			property = new OperationProperty {
				Key = StringResolver.ResolveString( -1290989760 ),
				StringValue = this.page.Operation.PartnerName,
			};

			operation.Properties.Add( property );
		}

		e.Text = property?.StringValue ?? string.Empty;
	}

	/// <summary>
	/// Shared commit path for key presses, autocomplete picks and edit ends. It always returns
	/// true, so no input is rejected, and null input is stored as an empty string.
	/// </summary>
	private bool Evaluate( CellPosition cell, string input )
	{
		var operation = (OperationDetail)this.navigator.Grid.Model[cell.Row];
		var property = operation.Properties.FirstOrDefault( prop => prop.Key == StringResolver.ResolveString( -1290989760 ) );
		if( property == null ) {
			property = new OperationProperty { Key = StringResolver.ResolveString( -1290989760 ) };
			operation.Properties.Add( property );
		}

		property.StringValue = input ?? string.Empty;
		return true;
	}

	private void CellKeyPress( object sender, CellKeyPressEventArgs e )
	{
		// Evaluate is passed as the callback that commits the typed text for the cell.
		this.navigator.ColumnKeyPress( e, this.Evaluate );
	}

	public override void OnSetReadOnly( Column column )
	{
		// Always keep this property editable.
		column.ListCell.IsEditable = true;
	}

	/// <summary>
	/// Applies the picked suggestion to the cell being edited at that moment, not to a position
	/// saved earlier.
	/// </summary>
	private void AutoCompleteSelected( object sender, EntryAutoCompleteSelectedEventArgs<string> e )
	{
		this.Evaluate( this.navigator.Grid.EditedCell, e.SelectedEntity );
	}

	private void CellEditEnd( object sender, CellEditEndEventArgs e )
	{
		// A null new value is stored as empty text; any other value is stored through its ToString
		// result.
		e.Result = this.Evaluate( e.Cell, (e.NewValue ?? string.Empty).ToString() );
	}
}
