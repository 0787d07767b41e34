/*
 * Drives a network customer display through a licensed printer base and exposes it as an external
 * display controller. Its command set is the base set plus the display commands, built once and
 * cached. Connect sets address, port and password only while disconnected, and it always uses code
 * page 1251 whatever the parameters say.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
sealed class ExternalDisplayDriver: LicensedPrinterDriver3<EthernetDeviceConnector>, IExternalDisplayController {
	HashSet<DeviceCommands> supportedCommands;


	#region Properties
	public override SerializableDictionary<string, object> GetAttributes() {
		var atts = new SerializableDictionary<string, object>();

		atts.Add("InternalEncoding", true);
		atts.Add("ConnParamPortNumber", true);
		atts.Add("ConnParamPortNumberDefVal", 1023);
		atts.Add("ConnParamPassword", true);
		atts.Add("ConnParamPasswordDefVal", "000000");
		atts.Add("PrintBarcode", true);
		atts.Add("NonfiscalAndKpWriteBeforeEnd", true);

		return atts;
	}

	public override DeviceInfo[] GetSupportedDevices() {
		var info = new DeviceInfo("Mrokint 01", "EthernetScreen");

		return new DeviceInfo[] { info };
	}

	public override HashSet<DeviceCommands> SupportedCommands {
		get {
			// The set is built on first read and reused afterwards, so later changes to
			// base.SupportedCommands are not picked up.
			if(supportedCommands == null) {
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);

				supportedCommands.Add(DeviceCommands.DisplayTextBellowOrder);
				supportedCommands.Add(DeviceCommands.DisplayFlushAllText);
				supportedCommands.Add(DeviceCommands.Linefeed);
				supportedCommands.Add(DeviceCommands.SetTopLineTimeout);
				supportedCommands.Add(DeviceCommands.SetBottomLine);
				supportedCommands.Add(DeviceCommands.SetTopLine);
				supportedCommands.Add(DeviceCommands.DisplayClearOrder);
				supportedCommands.Add(DeviceCommands.ClearTopLine);
				supportedCommands.Add(DeviceCommands.ClearScreen);
			}

			return supportedCommands;
		}
	}
	#endregion


	public override void Initialize() {
		base.Initialize();

		// All three widths are fixed at 44 characters, after base.Initialize has run, so these
		// values are the ones that stand.
		nonFiscalTextCharsPerLine = 44;
		fiscalTextCharsPerLine = 44;
		itemNameCharsPerLine = 44;

		Connector.ReadTimeout = 10000;
	}


	public override void Connect(ConnectParametersCollection parameters) {
		if(!Connector.IsConnected) {
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);

			SetPassword(parameters);
			SetEncoding(1251);
		}

		base.Connect(parameters);
	}


	/// <summary>
	/// This explicit interface member forwards to the class's own DisplayCharsPerLine.
	/// </summary>
	int IExternalDisplayController.DisplayCharsPerLine => DisplayCharsPerLine;
}
