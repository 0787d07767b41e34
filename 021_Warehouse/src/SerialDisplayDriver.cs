/*
 * A serial driver built on UsnFiscalPrinter2 and registered as a Mono.Addins driver extension,
 * also exposed as an IExternalDisplayController. It advertises eleven attributes and one device
 * entry. When the connector is not yet connected, Connect sets the port, baud rate, operator id,
 * VAT registration code, code page 1251, starting sequence number, retry and poll limits and
 * 46-character lines, then calls the base Connect.
 */
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialDisplayDriver : UsnFiscalPrinter2<SerialDeviceConnector>, IAddinDriver, IExternalDisplayController
{
	public SerialDisplayDriver()
	{
	}

	/// <summary>
	/// Each call returns a new dictionary of eleven entries under decoded keys, including the
	/// integers 115200 and 2 and two decoded string values.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442650061), true);
		serializableDictionary.Add(StringDecoder.GetString(442650084), true);
		serializableDictionary.Add(StringDecoder.GetString(442650001), 115200);
		serializableDictionary.Add(StringDecoder.GetString(442648955), true);
		serializableDictionary.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));
		serializableDictionary.Add(StringDecoder.GetString(442637340), true);
		serializableDictionary.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442649237));
		serializableDictionary.Add(StringDecoder.GetString(442648881), true);
		serializableDictionary.Add(StringDecoder.GetString(442651936), true);
		serializableDictionary.Add(StringDecoder.GetString(442649046), true);
		serializableDictionary.Add(StringDecoder.GetString(442652503), 2);
		return serializableDictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442683013))
		};
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			this.LoadOperatorId(parameters);
			// The VAT registration code is read from the Password parameter slot with a direct
			// string cast. A null value passes through, and a non-string value throws
			// InvalidCastException.
			base.VatRegistrationCode = (string)parameters[ConnectParameters.Password];
			base.SetEncoding(1251);
			// The sequence number restarts at 0x20 (32) on each fresh connection.
			base.SequenceNumber = 0x20u;
			// Up to 20 send retries and a 100 ms poll timeout are both set before base.Connect
			// runs.
			base.Connector.MaxSendRetries = 20;
			base.PollTimeoutMs = 100;
			base.nonFiscalTextCharsPerLine = 46;
			base.fiscalTextCharsPerLine = 46;
		}
		base.Connect(parameters);
	}
}
