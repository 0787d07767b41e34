using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Visualization;
using Warehouse.Presentation.Widgets;

/// <summary>
/// Extension: Edit New Item Page: Last Operations on the Item.
/// </summary>
[Mono.Addins.Extension( "/Warehouse/Presentation/EditNewItemPage" )]
sealed class ItemLastOperationsPage : EventBox, IEditNewItemPage
{
	[Widget]
	private Alignment algRoot;

	[Widget]
	private Label lblLastOperations;

	[Widget]
	private Button btnOperationTypes;

	[Widget]
	private Label lblLastOperationsCount;

	[Widget]
	private ComboBox cboLastOperationsCount;

	[Widget]
	private Alignment algLastOperations;

	readonly CheckButton chk;

	private readonly TableVisualizer table;

	private Item item;
	private DataQueryResult result;
	private int index;
	private bool mapped;

	public ItemLastOperationsPage()
	{
		ComponentHelper.LoadLocalGlade( this, StringResolver.ResolveString( -1290964525 ), StringResolver.ResolveString( -1290964136 ) );
		Add( this.algRoot );

		// Checkbox enabling/disabling the visibility of this panel.
		this.chk = new CheckButton( Translator.GetString( "Show this panel for item entry" ) );
		this.chk.Show();
		this.chk.Active = BusinessDomain.AppConfiguration.ShowInItemLastOperations;
		this.chk.Toggled += this.SwitchVisibility;

		// Header for the panel.
		this.lblLastOperations.SetText( Translator.GetString( "Last operations on the item" ) );

		// Configuration of the operation types which are shown.
		this.btnOperationTypes.Clicked += this.UpdateOperationTypes;
		this.UpdateOperationTypesLabel();

		// Configuration of the amount of operations which are shown.
		var operationCounts = new[] {
			new KeyValuePair<int, string>( 5, "5" ),
			new KeyValuePair<int, string>( 10, "10" ),
			new KeyValuePair<int, string>( 20, "20" ),
			new KeyValuePair<int, string>( 30, "30" ),
		};

		this.lblLastOperationsCount.SetText( Translator.GetString( "{0} items", "Count of items" ) );
		this.cboLastOperationsCount.Load( operationCounts, "Key", "Value", BusinessDomain.AppConfiguration.LastOperationsMaxCount );
		this.cboLastOperationsCount.Changed += this.MaxCountChanged;

		// Panel with the operations.
		this.table = new TableVisualizer();
		this.table.Show();
		this.algLastOperations.Add( this.table );

		// Panel visibility.
		this.Visible = BusinessDomain.AppConfiguration.ShowInItemLastOperations;
	}

	public Widget PageLabel => new Label( Translator.GetString( "Last operations on the item" ) );

	public Widget VisibilityWidget => this.chk;

	public int Priority => 11;

	public int Index { get => this.index; set => this.index = value; }

	public bool HandlesEnterKeyPress => false;

	public bool SupportsMultiple => false;

	private void SwitchVisibility( object sender, EventArgs e )
	{
		// The setting is saved in the configuration, so the choice also applies to later item
		// edits.
		BusinessDomain.AppConfiguration.ShowInItemLastOperations = this.chk.Active;
		this.Visible = this.chk.Active;
	}

	public bool SupportsGroupType( GroupType groupType )
	{
		return groupType != GroupType.Services;
	}

	public void Load( Item item )
	{
		this.item = item;
	}

	public void LoadMultiple( Item[] items )
	{
		// Editing of multiple items is not supported.
	}

	public bool Validate()
	{
		return true;
	}

	/// <summary>
	/// Window has been mapped for the first time.
	/// </summary>
	protected override void OnMapped()
	{
		base.OnMapped();

		this.UpdateTable( false );
	}

	/// <summary>
	/// Builds the table at most once per mapping unless forced; settings changes pass force so the
	/// cached result is rebuilt.
	/// </summary>
	private void UpdateTable( bool force )
	{
		if( this.mapped && !force )
			return;

		// Load may not have run yet when the page is mapped, so nothing can be queried without an
		// item.
		if( this.item == null )
			return;

		var operationsQuery = this.BuildDataQuery();
		var operationTypes = GetOperationTypes();
		if( operationTypes.Length == 0 ) {
			// Fallback for empty selection: "do not show any data".
			this.table.Initialize( new DataQueryResult( operationsQuery ), new VisualizerSettingsCollection(), true );

			// Marked as mapped even for the empty result, so a later map does not query again
			// until forced.
			this.mapped = true;
			return;
		}

		// Reuses the cached result on later maps and queries again only when forced or when
		// nothing has been loaded yet.
		this.result = this.result == null || force
			? DataProviderExtender.ReportOperationsSummary( operationsQuery, BusinessDomain.AppConfiguration.LastOperationsMaxCount, operationTypes )
			: this.result;

		this.table.Initialize( this.result, new VisualizerSettingsCollection(), true );
		this.mapped = true;
	}

	private DataQuery BuildDataQuery()
	{
		// Range of the query:
		// Operations which are related to selected item.
		DataQuery query = ReportProvider.CreateDataQuery( Array.Empty<DataFilter>() );
		query.Filters.Add( new DataFilter( DataField.OperationDetailItemId ) { Logic = DataFilterLogic.Equals, Values = new object[] { this.item.Id } } );
		query.Filters.Add( new DataFilter( DataField.ItemName ) { ShowColumns = false } );

		// Range: Show operations from the location the user is locked to, or from the only available location.
		long locationId = 0L;
		// A user locked to a location always sees only that location's operations.
		if( BusinessDomain.LoggedInUser.LockedLocationId > 0L )
			locationId = BusinessDomain.LoggedInUser.LockedLocationId;
		else {
			var availableLocations = Location.GetAll();
			if( availableLocations.Count == 1 ) {
				// Though this may not make sense, we auto-filter on the locations in case we have only one location.
				locationId = availableLocations[0].Id;
			}
		}

		// Zero means no location filter, so all locations are shown.
		if( locationId > 0L ) {
			query.Filters.Add( new DataFilter( DataField.SaleLocationId ) { Values = new object[] { locationId } } );
			query.Filters.Add( new DataFilter( DataField.SaleLocation ) { ShowColumns = false } );
		}

		if( !BusinessDomain.AppConfiguration.EnablePercentDiscounts &&
			!BusinessDomain.AppConfiguration.EnableValueDiscounts ) {
			// Hide the discount column as it is not relevant.
			query.Filters.Add( new DataFilter( DataField.OperationDetailDiscountedUnitPrice ) { ShowColumns = false } );
		}

		return query;
	}

	public void CommitChanges( Item item )
	{
		// Nothing to do.
	}

	public void CommitMultiple( Item[] items )
	{
		// Editing of multiple items is not supported.
	}

	private void UpdateOperationTypes( object sender, EventArgs e )
	{
		using var dialog = new ChooseOperationTypes( GetOperationTypes() );
		if( dialog.Run() != ResponseType.Ok )
			return;

		// Stored as numeric ids joined by commas, the format GetOperationTypes parses back.
		string newValue = string.Join( ",", dialog.Selected.Select( id => ((int)id).ToString() ) );
		BusinessDomain.AppConfiguration.LastOperationsTypes = newValue;

		// The label is updated before the table so the button shows the new selection even if the
		// query is slow.
		this.UpdateOperationTypesLabel();
		this.UpdateTable( true );
	}

	private void UpdateOperationTypesLabel()
	{
		var selected = GetOperationTypes();
		if( selected.Length == 0 ) {
			this.btnOperationTypes.Label = Translator.GetString( "<nothing>", "noun" );
			return;
		}

		string types = string.Join( ", ", selected.Select( Translator.GetOperationTypeGlobalName ) );
		// Long lists of type names are shortened to 15 characters for the button.
		this.btnOperationTypes.Label = Str.Trim( types, 15, true );
	}

	/// <summary>
	/// Parses the stored comma-separated ids, for example "2, 1" gives two types; blank,
	/// non-numeric or undefined ids are skipped.
	/// </summary>
	private static OperationType[] GetOperationTypes()
	{
		string selected = BusinessDomain.AppConfiguration.LastOperationsTypes;
		if( string.IsNullOrWhiteSpace( selected ) ) {
			// Fallback: If no operation types are selected, use these.
			return new[] { OperationType.Sale, OperationType.Purchase };
		}

		var types = new List<OperationType>();
		foreach( string part in selected.Split( ',' ) ) {
			if( int.TryParse( part.Trim(), out int id ) &&
				Enum.IsDefined( typeof( OperationType ), id ) ) {
				types.Add( (OperationType)id );
			}
		}

		// When no stored id is usable, the result falls back to sales and purchases, so the
		// empty-selection branch in UpdateTable is never reached through this method.
		if( types.Count <= 0 ) {
			// Fallback: If no operation types are selected, use these.
			return new[] { OperationType.Sale, OperationType.Purchase };
		}

		return types.ToArray();
	}

	private void MaxCountChanged( object sender, EventArgs e )
	{
		// The combo holds the integer keys 5, 10, 20 or 30, so the cast matches the loaded values.
		BusinessDomain.AppConfiguration.LastOperationsMaxCount = (int)this.cboLastOperationsCount.GetSelectedValue();
		this.UpdateTable( true );
	}
}
