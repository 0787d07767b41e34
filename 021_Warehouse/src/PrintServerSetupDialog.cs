/*
 * Dialog for enabling print-server polling and choosing its logical address and scan interval.
 * InitializeForm loads the layout, sets the strings, loads the saved settings and wires up the
 * events; the enable checkbox controls whether the other fields can be edited. OK validates the
 * address, writes all three values to the add-in configuration, starts or stops polling in the
 * controller, then closes the dialog. Cancel only closes it. A license-limitation warning is shown
 * at most once, and only when polling is enabled without a valid license consumer.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Hardware.Obrarix;
using Warehouse.Hardware.Obrarix.PrintServer;

using Gtk;
using System.Linq;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;

internal sealed class PrintServerSetupDialog: DialogBase
{
	/// <summary>
	/// Glade binds these widget fields when InitializeForm loads the layout; they stay null until
	/// then.
	/// </summary>
	[Glade.Widget]
	private Gtk.Dialog dlgPrintServerSetup = null;
	[Glade.Widget]
	private Gtk.Button btnOK = null;
	[Glade.Widget]
	private Gtk.Button btnCancel = null;

	[Glade.Widget]
	private Gtk.CheckButton chkEnable = null;
	[Glade.Widget]
	private Gtk.Label lblLogicalAddress = null;
	[Glade.Widget]
	private Gtk.Label lblScanInterval = null;

	[Glade.Widget]
	private Gtk.Entry txtLogicalAddress = null;
	[Glade.Widget]
	private Gtk.ComboBox cboScanInterval = null;

	/// <summary>
	/// Инициализира нова инстанция на <see cref="PrintServerSetupDialog"/> class.
	/// </summary>
	public PrintServerSetupDialog( )
	{
		this.Initialize();
	}

	public override string HelpFile { get { return "MPHYBAAAACYAAACyW29nxnhqEwEAAAAAAAAAAAAAAAAAAAAAAAA="; } }

	/// <summary>
	/// Gets the dialog control.
	/// </summary>
	/// <value>The dialog control.</value>
	public override Gtk.Dialog DialogControl { get { return this.dlgPrintServerSetup; } }

	#region Methods

	protected override void InitializeForm( )
	{
		// The layout must load first, because every following line uses the widgets it binds.
		ComponentHelper.LoadLocalGlade( this, "MPHYBAAAACYAAACzjVdJBFsvAScAAAAAAAAAAAAAAAAAAAAAAAA=", "MPHYBAAAACYAAABLKFuBFpIMAQkAAAAAAAAAAAAAAAAAAAAAAAA=" );
		this.btnOK.SetChildImage( FormHelper.LoadImage( "MPHYBAAAACYAAAA6GP7zltOMEQQAAAAAAAAAAAAAAAAAAAAAAAA=" ) );
		this.btnCancel.SetChildImage( FormHelper.LoadImage( "MPHYBAAAACYAAACp31Q1eHKwEQwAAAAAAAAAAAAAAAAAAAAAAAA=" ) );

		base.InitializeForm();
		this.InitializeFormStrings();
		// LoadSettings attaches its own Toggled handler only after setting Active, so loading the
		// initial value does not fire it.
		this.LoadSettings();

		this.dlgPrintServerSetup.Shown += new EventHandler( this.DialogShown );
		this.btnOK.Clicked += new EventHandler( this.btnOK_Clicked );
		this.btnCancel.Clicked += new EventHandler( this.btnCancel_Clicked );
	}
	/// <summary>
	/// Initializes the form strings.
	/// </summary>
	protected override void InitializeFormStrings( )
	{
		base.InitializeFormStrings();
		this.dlgPrintServerSetup.Title = Translator.GetString( "MPHYBAAAACYAAAAg4obhDcpBBQUAAAAAAAAAAAAAAAAAAAAAAAA=" );
		this.chkEnable.Label = Translator.GetString( "MPHYBAAAACYAAAD4DvpKrOh3Aw8AAAAAAAAAAAAAAAAAAAAAAAA=" );
		this.lblLogicalAddress.SetText( Translator.GetString( "MPHYBAAAACYAAABPTmo3Ztf3Aw8AAAAAAAAAAAAAAAAAAAAAAAA=" ) );
		this.lblScanInterval.SetText( Translator.GetString( "MPHYBAAAACYAAAD0noO5nZehAw0AAAAAAAAAAAAAAAAAAAAAAAA=" ) );
		this.btnOK.SetChildLabelText( Translator.GetString( "MPHYBAAAACYAAACxwC3FxMVSEQIAAAAAAAAAAAAAAAAAAAAAAAA=" ) );
		this.btnCancel.SetChildLabelText( Translator.GetString( "MPHYBAAAACYAAACRHRo4BcErEQUAAAAAAAAAAAAAAAAAAAAAAAA=" ) );
	}

	protected void LoadSettings( )
	{
		this.chkEnable.Active = PrintServerConfiguration.Addin.PrintServerEnabled;
		this.chkEnable.Toggled += chkEnable_Toggled;

		this.txtLogicalAddress.Text = PrintServerConfiguration.Addin.PrintServerLogicalAddress;

		// Offers intervals from 2 to 30 using one format string and selects the saved poll
		// interval. The int keys are what OK later reads back as the interval.
		this.cboScanInterval.Load( new Dictionary<int, string>
		{
			{ 2, String.Format( Translator.GetString( "MPHYBAAAACYAAAAsKssuhqRhEQMAAAAAAAAAAAAAAAAAAAAAAAA=" ), 2 ) },
			{ 3, String.Format( Translator.GetString( "MPHYBAAAACYAAAAsKssuhqRhEQMAAAAAAAAAAAAAAAAAAAAAAAA=" ), 3 ) },
			{ 5, String.Format( Translator.GetString( "MPHYBAAAACYAAAAsKssuhqRhEQMAAAAAAAAAAAAAAAAAAAAAAAA=" ), 5 ) },
			{ 10, String.Format( Translator.GetString( "MPHYBAAAACYAAAAsKssuhqRhEQMAAAAAAAAAAAAAAAAAAAAAAAA=" ), 10 ) },
			{ 15, String.Format( Translator.GetString( "MPHYBAAAACYAAAAsKssuhqRhEQMAAAAAAAAAAAAAAAAAAAAAAAA=" ), 15 ) },
			{ 20, String.Format( Translator.GetString( "MPHYBAAAACYAAAAsKssuhqRhEQMAAAAAAAAAAAAAAAAAAAAAAAA=" ), 20 ) },
			{ 30, String.Format( Translator.GetString( "MPHYBAAAACYAAAAsKssuhqRhEQMAAAAAAAAAAAAAAAAAAAAAAAA=" ), 30 ) },
		}, "MPHYBAAAACYAAABaiYJnZDCuCgIAAAAAAAAAAAAAAAAAAAAAAAA=", "MPHYBAAAACYAAACqNdlzUI1OCwUAAAAAAAAAAAAAAAAAAAAAAAA=", PrintServerConfiguration.Addin.PrintServerPollInterval );

		// Applies the initial enabled state to the fields, because the Toggled handler was
		// attached after Active was already set.
		this.chkEnable_Toggled( null, null );
	}

	/// <summary>
	/// Label and input for both address and interval follow the checkbox together, so a disabled
	/// server shows them greyed out.
	/// </summary>
	void chkEnable_Toggled( object sender, EventArgs e )
	{
		Boolean enabled = this.chkEnable.Active;
		this.lblLogicalAddress.Sensitive = enabled;
		this.txtLogicalAddress.Sensitive = enabled;
		this.lblScanInterval.Sensitive = enabled;
		this.cboScanInterval.Sensitive = enabled;
	}
	private void DialogShown( object sender, EventArgs e )
	{
		this.chkEnable.GrabFocus();
	}
	private Boolean ValidateForm( )
	{
		// Checked only when enabled, so a disabled server may keep an empty address.
		if( this.chkEnable.Active && String.IsNullOrWhiteSpace( this.txtLogicalAddress.Text ) )
		{
			MessageError.ShowDialog( Translator.GetString( "MPHYBAAAACYAAAALl7cxWaNbBAkAAAAAAAAAAAAAAAAAAAAAAAA=" ), ErrorSeverity.Warning );
			this.txtLogicalAddress.GrabFocus();
			return false;
		}
		// Rejects an address already used by an enabled device of the print-server driver type,
		// using exact text comparison. Example: an enabled device of that type at address 3 blocks
		// entering 3, but a disabled one does not.
		if(
			this.chkEnable.Active
			&& Device.GetAll().Any( d =>
				d.Enabled
				&& d.LogicalAddress == txtLogicalAddress.Text
				&& d.DriverInfo.DriverType == typeof( ObrarixPrintServerDriver )
			)
		)
		{
			MessageError.ShowDialog( Translator.GetString( "MPHYBAAAACYAAADZXuUls93lAgIAAAAAAAAAAAAAAAAAAAAAAAA=" ), ErrorSeverity.Warning );
			this.txtLogicalAddress.GrabFocus();
			return false;
		}

		return true;
	}
	private void btnOK_Clicked( object sender, EventArgs e )
	{
		// When validation fails, nothing is saved and the dialog stays open with focus on the
		// address.
		if( !this.ValidateForm() ) return;

		PrintServerConfiguration.Addin.PrintServerEnabled = this.chkEnable.Active;
		PrintServerConfiguration.Addin.PrintServerLogicalAddress = this.txtLogicalAddress.Text;
		// The selected value is one of the int keys loaded in LoadSettings.
		PrintServerConfiguration.Addin.PrintServerPollInterval = ( Int32 )this.cboScanInterval.GetSelectedValue();

		if( PrintServerConfiguration.Addin.PrintServerEnabled )
		{
			// The license warning is checked only on this enable path, after polling has been
			// started.
			PrintServerController.StartPolling( false );
			ShowLicenseLimitationWarning( );
		}
		else
			PrintServerController.StopPolling( );

		this.dlgPrintServerSetup.Respond( ResponseType.Ok );
	}
	private static void ShowLicenseLimitationWarning()
	{
		// The static flag limits the warning to a single showing. A valid consumer returns without
		// setting the flag, so the warning can still appear on a later OK if the status is no
		// longer Valid.
		if( PrintServerConfiguration.LicenseLimitationWarningDisplayed ) return;
		if( ( PrintServerConfiguration.GetLicenseConsumer()?.Status == LicenseConsumerStatus.Valid ) ) return;

		MessageError.ShowDialog( Translator.GetString( "MPHYBAAAACYAAAD5/iAQDPjUAgUAAAAAAAAAAAAAAAAAAAAAAAA=" ), ErrorSeverity.Warning );
		PrintServerConfiguration.LicenseLimitationWarningDisplayed = true;
	}
	private void btnCancel_Clicked( object sender, EventArgs e )
	{
		this.dlgPrintServerSetup.Respond( ResponseType.Cancel );
	}
	#endregion
}
