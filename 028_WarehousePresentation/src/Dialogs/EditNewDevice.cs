using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Makes or edits a device: its name, the driver (one of /Warehouse/Business/Drivers), the model
	/// the driver lists, the purposes the driver serves and the settings its connector is connected
	/// with (a serial port and baud rate, or a network address and port; a password where the driver
	/// uses one; the settings it declares with their defaults).
	/// </summary>
	public class EditNewDevice : EditNew
	{
		static readonly Dictionary<DevicePurpose, Func<string>> purposeNames = new Dictionary<DevicePurpose, Func<string>> {
			{ DevicePurpose.CashReceiptPrinter, () => Translator.GetString ("Cash receipt printer") },
			{ DevicePurpose.SalesDataController, () => Translator.GetString ("Sales data controller") },
			{ DevicePurpose.CustomerOrderPrinter, () => Translator.GetString ("Customer orders printer") },
			{ DevicePurpose.KitchenPrinter, () => Translator.GetString ("Kitchen printer") },
			{ DevicePurpose.ExternalDisplay, () => Translator.GetString ("External display") },
			{ DevicePurpose.ElectronicScale, () => Translator.GetString ("Electronic scale") }
		};
		static readonly Dictionary<ConnectParameters, Func<string>> parameterNames = new Dictionary<ConnectParameters, Func<string>> {
			{ ConnectParameters.Port, () => Translator.GetString ("Port:") },
			{ ConnectParameters.BaudRate, () => Translator.GetString ("Baud rate:") },
			{ ConnectParameters.NetworkAddress, () => Translator.GetString ("Network address:") },
			{ ConnectParameters.NetworkPort, () => Translator.GetString ("Network port:") },
			{ ConnectParameters.Password, () => Translator.GetString ("Password:") },
			{ ConnectParameters.OpenCashDrawer, () => Translator.GetString ("Open the cash drawer:") },
			{ ConnectParameters.OpenCashDrawerCommand, () => Translator.GetString ("Cash drawer command:") },
			{ ConnectParameters.InitCommands, () => Translator.GetString ("Commands before a document:") },
			{ ConnectParameters.CloseCommands, () => Translator.GetString ("Commands after a document:") },
			{ ConnectParameters.PrintTotalOnly, () => Translator.GetString ("Print the total only:") },
			{ ConnectParameters.CharsInLine, () => Translator.GetString ("Characters in a line:") },
			{ ConnectParameters.LinesToFeedBeforeCut, () => Translator.GetString ("Lines fed before the cut:") },
			{ ConnectParameters.ExternalDisplayType, () => Translator.GetString ("External display type:") },
			{ ConnectParameters.ItemTextCharsPerLine, () => Translator.GetString ("Characters in a line of the item's text:") },
			{ ConnectParameters.ItemTextLines, () => Translator.GetString ("Text font:") },
			{ ConnectParameters.EncodingCodePage, () => Translator.GetString ("Code page:") },
			{ ConnectParameters.DeviceSerial, () => Translator.GetString ("Certificate thumbprint:") },
			{ ConnectParameters.ManufacturerPSSerial, () => Translator.GetString ("Manufacturer serial:") },
			{ ConnectParameters.ProviderPSSerial, () => Translator.GetString ("Provider serial:") }
		};

		readonly Device device;
		readonly Entry txtName = new Entry { Name = "txtName" };
		readonly ComboBox cboDriver = new ComboBox { Name = "cboDriver" };
		readonly ComboBox cboModel = new ComboBox { Name = "cboModel" };
		readonly CheckButton chkEnabled = new CheckButton { Name = "chkEnabled" };
		readonly VBox vboPurposes = new VBox ();
		readonly Table tblSettings = new Table (1, 2, false) { ColumnSpacing = 6, RowSpacing = 4 };
		readonly Dictionary<DevicePurpose, CheckButton> purposes = new Dictionary<DevicePurpose, CheckButton> ();
		readonly Dictionary<ConnectParameters, Entry> settings = new Dictionary<ConnectParameters, Entry> ();
		/// <summary>The settings the chosen driver declares with their defaults, as ConnParam&lt;setting&gt;DefVal attributes.</summary>
		readonly Dictionary<ConnectParameters, object> declared = new Dictionary<ConnectParameters, object> ();

		public EditNewDevice (Device device)
		{
			this.device = device ?? new Device ();
			dlgEditNew.Title = device != null ? Translator.GetString ("Edit device") : Translator.GetString ("New device");
			var table = new Table (4, 2, false) { ColumnSpacing = 6, RowSpacing = 4 };
			AddRow (table, 0, Translator.GetString ("Name:"), txtName);
			AddRow (table, 1, Translator.GetString ("Driver:"), cboDriver);
			AddRow (table, 2, Translator.GetString ("Model:"), cboModel);
			chkEnabled.Label = Translator.GetString ("Enabled");
			table.Attach (chkEnabled, 1, 2, 3, 4);
			var vbox = new VBox (false, 6);
			vbox.PackStart (table, false, true, 0);
			vbox.PackStart (vboPurposes, false, true, 0);
			vbox.PackStart (tblSettings, false, true, 0);
			vbox.ShowAll ();
			algContents.Add (vbox);

			txtName.Text = this.device.Name;
			chkEnabled.Active = this.device.Enabled;
			cboDriver.Load (DriverInfo.GetAll ().Select (d => new KeyValuePair<string, string> (d.DriverType.FullName,
				string.Join (", ", d.SupportedDevices.Select (i => i.Manufacturer).Distinct ()) + " (" + d.Name + ")")), "Key", "Value", this.device.Driver);
			cboDriver.Changed += (o, args) => LoadDriver ();
			LoadDriver ();
		}

		static void AddRow (Table table, uint row, string label, Widget widget)
		{
			table.Attach (new Label (label) { Xalign = 0 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			table.Attach (widget, 1, 2, row, row + 1);
		}

		DriverInfo SelectedDriver => DriverInfo.GetByType (cboDriver.GetSelectedValue () as string);

		/// <summary>Lists the chosen driver's models, purposes and settings, filled from the device where it uses that driver.</summary>
		void LoadDriver ()
		{
			DriverInfo driver = SelectedDriver;
			bool same = driver != null && driver.DriverType.FullName == device.Driver;
			DeviceInfo [] models = driver?.SupportedDevices ?? new DeviceInfo [0];
			int model = same ? Array.FindIndex (models, m => m.Manufacturer == device.Manufacturer && m.Model == device.Model) : 0;
			cboModel.Load (models.Select ((m, i) => new KeyValuePair<int, string> (i, m.ToString ())), "Key", "Value", Math.Max (model, 0));

			foreach (Widget child in vboPurposes.Children.Concat (tblSettings.Children))
				child.Destroy ();
			purposes.Clear ();
			settings.Clear ();
			declared.Clear ();
			if (driver == null)
				return;

			foreach (var purpose in purposeNames.Where (p => (driver.Purposes & p.Key) != 0)) {
				var check = new CheckButton (purpose.Value ()) { Name = "chk" + purpose.Key, Active = same && (device.Purpose & purpose.Key) != 0 };
				purposes.Add (purpose.Key, check);
				vboPurposes.PackStart (check, false, false, 0);
			}

			var shown = new List<ConnectParameters> ();
			if (typeof (SerialDeviceConnector).IsAssignableFrom (driver.ConnectorType))
				shown.AddRange (new [] { ConnectParameters.Port, ConnectParameters.BaudRate });
			if (typeof (EthernetDeviceConnector).IsAssignableFrom (driver.ConnectorType))
				shown.AddRange (new [] { ConnectParameters.NetworkAddress, ConnectParameters.NetworkPort });
			if (Attribute (driver, "PasswordUsed", "ConnParamPassword") is true)
				shown.Add (ConnectParameters.Password);
			if (Attribute (driver, "InternalEncoding") is true)
				shown.Add (ConnectParameters.EncodingCodePage);
			// an online fiscal device of a tax service provider is known by its certificate and serials
			if (Attribute (driver, "$Driver.ProviderSerial") != null)
				shown.AddRange (new [] { ConnectParameters.DeviceSerial, ConnectParameters.ManufacturerPSSerial, ConnectParameters.ProviderPSSerial });
			foreach (string name in Enum.GetNames (typeof (ConnectParameters)))
				if (driver.Attributes.TryGetValue ("ConnParam" + name + "DefVal", out object declaredValue) ||
					Attribute (driver, "ConnParam" + name + "Visible") is true && driver.Attributes.TryGetValue ("ConnParam" + name, out declaredValue))
					declared [(ConnectParameters) Enum.Parse (typeof (ConnectParameters), name)] = declaredValue;
			shown.AddRange (declared.Keys.Except (shown).Where (parameterNames.ContainsKey));
			uint row = 0;
			foreach (ConnectParameters parameter in shown) {
				object value = same && device.Parameters.TryGetValue (parameter, out object set) ? set :
					declared.TryGetValue (parameter, out object declaredValue) ? declaredValue : DefaultValue (driver, parameter);
				var entry = new Entry { Name = "txt" + parameter, Text = value?.ToString () ?? string.Empty };
				settings.Add (parameter, entry);
				AddRow (tblSettings, row++, parameterNames [parameter] (), entry);
			}
			vboPurposes.ShowAll ();
			tblSettings.ShowAll ();
		}

		/// <summary>The first of the attributes (the drivers name one setting differently) that the driver lists.</summary>
		static object Attribute (DriverInfo driver, params string [] keys)
		{
			return keys.Where (driver.Attributes.ContainsKey).Select (key => driver.Attributes [key]).FirstOrDefault ();
		}

		static object DefaultValue (DriverInfo driver, ConnectParameters parameter)
		{
			switch (parameter) {
			case ConnectParameters.BaudRate:
				return Attribute (driver, "BaudRate", "Default baud rate", "ConnParamBaudRateDefVal") ?? 9600;
			case ConnectParameters.NetworkPort:
				return Attribute (driver, "ConnParamPortNumberDefVal");
			case ConnectParameters.EncodingCodePage:
				return Attribute (driver, "ConnParamInternalEncoding");
			case ConnectParameters.Password:
				return Attribute (driver, "Password", "ConnParamPasswordDefVal");
			default:
				return null;
			}
		}

		protected override void btnOK_Clicked (object o, EventArgs args)
		{
			string error = txtName.Text.Trim ().Length == 0 ? Translator.GetString ("Device name cannot be empty!") :
				SelectedDriver == null ? Translator.GetString ("Please select a driver!") : null;
			if (error != null) {
				MessageError.ShowDialog (error, ErrorSeverity.Warning, null, MessageButtons.OK);
				return;
			}
			base.btnOK_Clicked (o, args);
		}

		/// <summary>The device with the values entered; nothing is saved until the caller commits it.</summary>
		public Device GetDevice ()
		{
			DriverInfo driver = SelectedDriver;
			device.Name = txtName.Text.Trim ();
			device.Enabled = chkEnabled.Active;
			device.Driver = driver?.DriverType.FullName;
			DeviceInfo model = driver?.SupportedDevices.ElementAtOrDefault (cboModel.GetSelectedValue () as int? ?? 0);
			device.Manufacturer = model?.Manufacturer;
			device.Model = model?.Model;
			device.Purpose = purposes.Where (p => p.Value.Active).Aggregate (DevicePurpose.None, (all, p) => all | p.Key);
			string address = device.LogicalAddress;
			device.Parameters = new Dictionary<ConnectParameters, object> ();
			if (address != null)
				device.LogicalAddress = address;
			foreach (var setting in settings.Where (s => s.Value.Text.Trim ().Length > 0 || declared.ContainsKey (s.Key)))
				device.Parameters [setting.Key] = Typed (setting.Key, setting.Value.Text.Trim ());
			return device;
		}

		/// <summary>A setting's text as the driver reads it: a flag or text where the driver declares one, else a number where it is one.</summary>
		object Typed (ConnectParameters parameter, string text)
		{
			declared.TryGetValue (parameter, out object declaredValue);
			if (declaredValue is bool)
				return bool.TryParse (text, out bool flag) && flag;
			return int.TryParse (text, out int number) && parameter != ConnectParameters.Password && !(declaredValue is string) ? (object) number : text;
		}
	}
}
