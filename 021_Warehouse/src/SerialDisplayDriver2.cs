/*
 * Registers a Mono.Addins driver extension on top of SerialFiscalPrinter that also implements
 * IExternalDisplayController. GetAttributes returns a new settings dictionary and
 * GetSupportedDevices reports a single device. Connect configures the serial connector, protocol
 * values and retry policy only when the connector is not yet connected, then always calls the base
 * Connect.
 */
using System.IO.Ports;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
class SerialDisplayDriver2 : SerialFiscalPrinter, IAddinDriver, IExternalDisplayController
{
	public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes()
	{
		var attr = new Warehouse.Data.SerializableDictionary<string, object>();
		attr.Add(StringDecoder.GetString(442650061), true);
		attr.Add(StringDecoder.GetString(442650084), true);
		attr.Add(StringDecoder.GetString(442650001), 115200);
		attr.Add(StringDecoder.GetString(442648955), true);
		attr.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442647029));
		attr.Add(StringDecoder.GetString(442637340), true);
		attr.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442685442));
		attr.Add(StringDecoder.GetString(442648881), true);
		attr.Add(StringDecoder.GetString(442649046), true);
		return attr;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442685494)) };
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Skipping setup on a live connection keeps a reconnect from resetting the port, the
		// sequence number and the retry settings.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);
			LoadOperatorId(parameters);
			VatRegistrationCode = (string)parameters[ConnectParameters.PayPointPassword];
			SetEncoding(1251);
			// The sequence number starts at 32 on each fresh connection.
			this.SequenceNumber = 32;
			this.nonFiscalTextCharsPerLine = 30;
			this.fiscalTextCharsPerLine = 30;
			this.PollTimeoutMs = 100;
			// Sends are retried up to 20 times, with SendRetryWait set to 200 between attempts.
			Connector.MaxSendRetries = 20;
			Connector.SendRetryWait = 200;
		}
		base.Connect(parameters);
	}
}
