/*
 * Shows support contact details (company name, telephone, email, and address or coordinates) taken
 * from the shared sync configuration instance. InitializeForm loads the glade layout, wires the
 * button handlers, sets the translated captions and then fills in the values. A button whose value
 * is blank is hidden. Clicking a visible button hands a tel:, mailto: or map link to the system,
 * and failures to launch the telephone or email link are logged instead of thrown. The Close
 * button takes focus once the dialog is realized.
 */
using System;
using Glade;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System.Diagnostics;
using System.Globalization;

internal sealed class SupportInformationDialog : DialogBase
{
	[Widget]
	private Gtk.Dialog dlgSupportInformation = null;
	[Widget]
	private Gtk.Button btnClose = null;
	[Widget]
	private Gtk.Alignment algCompanyName = null;
	[Widget]
	private Gtk.Label lblTelephone = null;
	[Widget]
	private Gtk.Label lblTelephoneValue = null;
	[Widget]
	private Gtk.Button btnTelephone = null;
	[Widget]
	private Gtk.Label lblEmail = null;
	[Widget]
	private Gtk.Label lblEmailValue = null;
	[Widget]
	private Gtk.Button btnEmail = null;
	[Widget]
	private Gtk.Label lblAddress = null;
	[Widget]
	private Gtk.Alignment algAddressValue = null;
	[Widget]
	private Gtk.Button btnAddress = null;

	/// <summary>
	/// One instance feeds both the labels filled at load and the three click handlers, so what is
	/// shown and what is opened come from the same source.
	/// </summary>
	private readonly SyncConfiguration _icSupportConfigDto = SyncConfiguration.GetInstance();

	public SupportInformationDialog()
	{
		this.Initialize();
	}

	public override Gtk.Dialog DialogControl
	{
		get { return dlgSupportInformation; }
	}

	protected override bool SaveDialogSettings
	{
		get { return false; }
	}

	#region Method Overrides

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "frmSupportInformation.glade");
		this.dlgSupportInformation.Title = Translator.GetString("Support Information");
		btnClose.SetChildImage(FormHelper.LoadImage("close.png"));
		#region Events
		btnTelephone.Clicked += (sender, args) =>
		{
			// This guard still matters even though OnLoadEventHandler hides the button when the
			// telephone is blank.
			if (string.IsNullOrWhiteSpace(_icSupportConfigDto.ICSupportTelephone))
				return;
			try
			{
				var proc = new Process
				{
					StartInfo = new ProcessStartInfo
					{
						FileName = "tel:" + _icSupportConfigDto.ICSupportTelephone.Replace("+", string.Empty)
					}
				};
				proc.Start();
			}
			catch (Exception ex)
			{
				ex.LogException();
			}
		};
		btnEmail.Clicked += btnEmail_OnClicked;
		btnAddress.Clicked += btnAddress_OnClicked;
		#endregion
		base.InitializeForm();
		// Captions are set after base.InitializeForm, so these values are the ones the dialog
		// keeps.
		InitializeFormStrings();
		OnLoadEventHandler();
		this.dlgSupportInformation.Realized += dlgSupportInformation_OnRealized;
	}

	private void btnEmail_OnClicked(object sender, EventArgs e)
	{
		if (string.IsNullOrWhiteSpace(_icSupportConfigDto.ICSupportEmail))
			return;
		try
		{
			var proc = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = "mailto:" + _icSupportConfigDto.ICSupportEmail,
				}
			};
			proc.Start();
		}
		catch (Exception ex)
		{
			ex.LogException();
		}
	}

	private void btnAddress_OnClicked(object sender, EventArgs e)
	{
		// Coordinates take precedence over the address text. Coordinates that are zero on both
		// axes count as unset and fall through to the address.
		if (_icSupportConfigDto.ICSupportCoordsLat != 0 || _icSupportConfigDto.ICSupportCoordsLon != 0)
		{
			// A fixed "." separator and no grouping make 48.5 render as "48.5" in every culture; a
			// comma would split the two values in the query.
			NumberFormatInfo numInfo = new NumberFormatInfo
			{
				NumberDecimalSeparator = ".",
				NumberGroupSeparator = string.Empty
			};
			ComponentHelper.OpenUrlInBrowser(string.Format("EltadexApp://maps.google.com/?q={0},{1}", _icSupportConfigDto.ICSupportCoordsLat.ToString(numInfo), _icSupportConfigDto.ICSupportCoordsLon.ToString(numInfo)));
		}
		else if (!string.IsNullOrWhiteSpace(_icSupportConfigDto.ICSupportAddress))
		{
			ComponentHelper.OpenUrlInBrowser(string.Format("EltadexApp://maps.google.com/?q={0}", _icSupportConfigDto.ICSupportAddress));
		}
	}

	private void OnLoadEventHandler()
	{
		algCompanyName.Add(new WrapLabel
		{
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
			Markup = new PangoStyle
			{
				Text = _icSupportConfigDto.ICSupportCompany,
				Size = PangoStyle.TextSize.XXLarge,
				Bold = true
			}
		});
		algCompanyName.ShowAll();
		// Only the button is hidden, and the value label is then left unset.
		if (string.IsNullOrWhiteSpace(_icSupportConfigDto.ICSupportTelephone))
		{
			this.btnTelephone.Visible = false;
		}
		else
		{
			this.lblTelephoneValue.SetText(_icSupportConfigDto.ICSupportTelephone);
		}
		if (string.IsNullOrWhiteSpace(_icSupportConfigDto.ICSupportEmail))
		{
			this.btnEmail.Visible = false;
		}
		else
		{
			this.lblEmailValue.SetText(_icSupportConfigDto.ICSupportEmail);
		}
		// The label prefers the address, but btnAddress_OnClicked prefers coordinates. When both
		// are set, the dialog shows the address while a click opens the coordinates.
		if (!string.IsNullOrWhiteSpace(_icSupportConfigDto.ICSupportAddress))
		{
			algAddressValue.Add(new WrapLabel
			{
				Markup = new PangoStyle()
				{
					Text = _icSupportConfigDto.ICSupportAddress,
					Color = Colors.Blue,
					Bold = true
				}
			});
			algAddressValue.ShowAll();
		}
		else if (_icSupportConfigDto.ICSupportCoordsLat != 0 || _icSupportConfigDto.ICSupportCoordsLon != 0)
		{
			NumberFormatInfo numInfo = new NumberFormatInfo
			{
				NumberDecimalSeparator = ".",
				NumberGroupSeparator = string.Empty
			};
			algAddressValue.Add(new WrapLabel
			{
				Markup = new PangoStyle
				{
					Text = string.Format("Lat: {0}, Lon: {1}", _icSupportConfigDto.ICSupportCoordsLat.ToString(numInfo), _icSupportConfigDto.ICSupportCoordsLon.ToString(numInfo)),
					Color = Colors.Blue,
					Bold = true
				}
			});
			algAddressValue.ShowAll();
		}
		else
		{
			// With no address and no nonzero coordinates there is nothing to open, so the button
			// is hidden.
			this.btnAddress.Visible = false;
		}
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		btnClose.SetChildLabelText(Translator.GetString("Close"));
		this.lblTelephone.Text = Translator.GetString("Telephone");
		this.lblEmail.Text = Translator.GetString("Email");
		this.lblAddress.Text = Translator.GetString("Address");
	}

	private void dlgSupportInformation_OnRealized(object sender, EventArgs e)
	{
		// This runs on Realized, so focus is set once the dialog's window exists rather than
		// during InitializeForm.
		btnClose.GrabFocus();
	}

	#endregion
}
