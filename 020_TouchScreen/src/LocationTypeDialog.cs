/*
 * Provides a Glade-based modal dialog in which the user picks a location, a locations group or a
 * warehouse. Each of the three choice buttons stores its LocationChoice and then responds Ok.
 * Cancel responds Cancel and leaves the stored choice unchanged, so callers should check the
 * response before they call GetSelectedChoice. The warehouse button is hidden unless the
 * constructor flag allows it.
 */
using Glade;

using Gtk;

using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class LocationTypeDialog : DialogBase
{
	public enum LocationChoice
	{
		Location,
		LocationsGroup,
		Warehouse
	}

	[Widget]
	Dialog dlgLocationTypeChoose = null;
	
	[Widget]
	Button btnCancel = null;
	[Widget]
	Button btnLocation = null, btnLocationsGroup = null, btnWarehouse = null;
	[Widget]
	Alignment algLocation = null, algLocationsGroup = null, algWarehouse = null;

	readonly bool warehouseEnabled;
	/// <summary>
	/// Starts as LocationChoice.Location, the enum's first value, until a button or
	/// SetSelectedChoice changes it.
	/// </summary>
	LocationChoice selectedChoice;

	public LocationTypeDialog( bool warehouseEnabled )
	{
		// Set before Initialize so that form setup, which reads warehouseEnabled at its end, sees
		// the constructor value.
		this.warehouseEnabled = warehouseEnabled;
		Initialize();
	}

	public override Dialog DialogControl => dlgLocationTypeChoose;
	public override string HelpFile => "TouchScreen/Loyalty/LocationTypeChooseWindow";

	public LocationChoice GetSelectedChoice()
	{
		return selectedChoice;
	}

	public void SetSelectedChoice( LocationChoice choice )
	{
		selectedChoice = choice;
	}

	protected override void InitializeForm()
	{
		// The widget fields stay null until the Glade file is loaded, so the images, handlers and
		// strings below must come after this call.
		ComponentHelper.LoadLocalGlade( this, "LocationTypeChooseWindow.glade", "dlgLocationTypeChoose" );
		btnLocation.SetChildImage( FormHelper.LoadImage( "location-small.png" ) );
		btnLocationsGroup.SetChildImage( FormHelper.LoadImage( "location-groups.png" ) );
		btnWarehouse.SetChildImage( FormHelper.LoadImage( "location-small.png" ) );
		btnCancel.SetChildImage( FormHelper.LoadImage( "button-cancel.png" ) );

		base.InitializeForm();
		InitializeFormStrings();

		// The choice is stored before Respond, so it is already set when the caller's run of the
		// dialog returns Ok.
		btnLocation.Clicked += ( sender, e ) =>
		{
			SetSelectedChoice( LocationChoice.Location );
			dlgLocationTypeChoose.Respond( ResponseType.Ok );
		};

		btnLocationsGroup.Clicked += ( sender, e ) =>
		{
			SetSelectedChoice( LocationChoice.LocationsGroup );
			dlgLocationTypeChoose.Respond( ResponseType.Ok );
		};

		btnWarehouse.Clicked += ( sender, e ) =>
		{
			SetSelectedChoice( LocationChoice.Warehouse );
			dlgLocationTypeChoose.Respond( ResponseType.Ok );
		};

		btnCancel.Clicked += ( sender, e ) =>
		{
			dlgLocationTypeChoose.Respond( ResponseType.Cancel );
		};
		
		// This is applied after the handlers are wired. Passing false hides the warehouse option
		// entirely rather than disabling it.
		btnWarehouse.Visible = warehouseEnabled;
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgLocationTypeChoose.Title = Translator.GetString( "TOUCH_SCREEN_CONFIRMATION_DIALOG_NAME", "Confirmation" );
		dlgLocationTypeChoose.Icon = FormHelper.LoadImage( "i.ico" ).Pixbuf;
		
		// One bold, large style is shared by all three centred button captions, and each caption
		// is added into its button's alignment.
		var style = new PangoStyle { Bold = true, Size = PangoStyle.TextSize.Large };
		algLocation.Add( CreateLabel( style, Translator.GetString( "TOUCH_SCREEN_LOYALTY_LOCATION" ) ) );
		algLocationsGroup.Add( CreateLabel( style, Translator.GetString( "TOUCH_SCREEN_LOYALTY_LOCATIONS_GROUP" ) ) );
		algWarehouse.Add( CreateLabel( style, Translator.GetString( "TOUCH_SCREEN_LOYALTY_WAREHOUSE" ) ) );
		
		btnCancel.SetChildLabelText( Translator.GetString( "COMMON_CANCEL_BUTTON" ) );
	}

	/// <summary>
	/// Shows the label here so that it appears once it is placed into an alignment.
	/// </summary>
	static WrapLabel CreateLabel( PangoStyle style, string text )
	{
		var label = new WrapLabel { Markup = style.GetMarkup( text ), HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Center, VerticalAlignment = Warehouse.Component.Documenting.VerticalAlignment.Center };
		label.Show();
		return label;
	}
}
