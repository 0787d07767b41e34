/*
 * Drives a serial external display through the serial fiscal printer protocol it inherits.
 * GetAttributes and GetSupportedDevices describe the driver to device setup, and Connect fills in
 * the port, speed, operator, VAT code, encoding and protocol settings before handing over to the
 * inherited connect logic.
 */
using System;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Driver of an external display connected over a serial port.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
sealed class ExternalDisplayDriver2 : SerialFiscalPrinter, IAddinDriver, IExternalDisplayController, IConnectableDevice, IDisposable
{
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var retVal = new SerializableDictionary<string, object>();
		retVal.Add("UseByteReadWrite", true);
		retVal.Add(StringDecoder.GetString(442650084), true);
		// The 9600 here matches the default that Connect passes to SetBaudRate, so keep the two in
		// step.
		retVal.Add(StringDecoder.GetString(442650001), 9600);
		retVal.Add(StringDecoder.GetString(442648955), true);
		retVal.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442647029));
		retVal.Add(StringDecoder.GetString(442637340), true);
		retVal.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442649237));
		retVal.Add(StringDecoder.GetString(442647933), true);
		retVal.Add(StringDecoder.GetString(442647913), 866);
		retVal.Add(StringDecoder.GetString(442648881), true);
		retVal.Add(StringDecoder.GetString(442649046), true);

		return retVal;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[]
		{
			new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442681452)),
			new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442681367))
		};
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		// Setup runs only while the connector is closed; on an open connector the settings stay as
		// they are, and only base.Connect runs again.
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(cp);
			Connector.SetBaudRate(cp, 9600);
			LoadOperatorId(cp);
			VatRegistrationCode = (string) cp[ConnectParameters.VatRegistrationCode];
			SetEncoding(cp);
			// These protocol values are fixed rather than read from cp: the sequence starts at 32,
			// polls time out after 100 ms, sends retry up to 20 times, and both kinds of text wrap
			// at 30 characters.
			SequenceNumber = 32;
			PollTimeoutMs = 100;
			Connector.MaxSendRetries = 20;
			nonFiscalTextCharsPerLine = 30;
			fiscalTextCharsPerLine = 30;
		}

		base.Connect(cp);
	}
}
