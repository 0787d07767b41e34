/*
 * Drives a USB customer display with 20 characters per line, offered only on Unix. Connect sets a
 * fixed vendor id, product id and product name. Every output in this class goes through the
 * private SendMessage, which frames each payload and retries sends that fail.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class UsbDisplayDriver: DisplayBase<UsbDeviceConnector>, IAddinDriver {
	public override int DisplayCharsPerLine => 20;

	HashSet<DeviceCommands> supportedCommands;
	/// <summary>
	/// The set is built once with only these three commands; nothing is taken from
	/// base.SupportedCommands.
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands => supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>() {
		DeviceCommands.Linefeed,
		DeviceCommands.SetTopLine,
		DeviceCommands.SetBottomLine
	});

	public override bool IsAvailable => PlatformHelper.Platform == PlatformTypes.Unix;


	public override DeviceInfo[] GetSupportedDevices() {
		var parameters = new DeviceInfo("Display", "OBRARIX");

		return new DeviceInfo[] { parameters };
	}


	public override SerializableDictionary<string, object> GetAttributes() {
		var atts = new SerializableDictionary<string, object>();

		atts.Add("InternalEncoding", true);
		atts.Add("ConnParamPortNameVisible", true);

		return atts;
	}

	public override void Initialize() {
		base.Initialize();

		DisplayClear();
		SendMessage(new byte[] { 27, 82, 41 });
	}

	public override void Connect(ConnectParametersCollection parameters) {
		if(!Connector.IsConnected) {
			Connector.SetVendorId(0x0AA7);
			Connector.SetProductId(0x0200);
			Connector.SetProductName("OBRARIX");

			SetEncoding(866111);
		}

		base.Connect(parameters);
	}


	public override void DisplayClear() {
		SendMessage(new byte[] { 27, 91, 50, 74 });
	}

	public override void DisplayLowerText(string value) {
		// Text is padded or cut to exactly 20 characters, and the cursor sequence and the text go
		// out as two separately framed messages.
		value = Str.PadOrTrimRight(value, DisplayCharsPerLine, ' ');

		SendMessage(new byte[] { 27, 91, 50, 59, 49, 72 });
		SendMessage(GetTextBytes(value));
	}

	public override void DisplayUpperText(string value) {
		value = Str.PadOrTrimRight(value, DisplayCharsPerLine, ' ');

		SendMessage(new byte[] { 27, 91, 49, 59, 49, 72 });
		SendMessage(GetTextBytes(value));
	}


	void SendMessage(byte[] msg) {
		// A frame is 0x02, 0x00, the payload length, the payload and then 0x00; e.g. the 4-byte
		// clear sequence becomes an 8-byte frame.
		var fulMsg = new List<byte> {
			0x02,
			0x00,
			(byte)msg.Length
		};

		fulMsg.AddRange(msg);
		fulMsg.Add(0x00);

		// Reconnects if needed and tries up to MaxSendRetries times, sleeping SendRetryWait
		// between tries; if every try fails, the message is dropped without an error.
		for(var i = 0; i < Connector.MaxSendRetries; i++) {
			if(!Connector.IsConnected) Connector.Connect();
			if(Connector.SendMessage(fulMsg.ToArray())) break;

			System.Threading.Thread.Sleep(Connector.SendRetryWait);
		}
	}
}
