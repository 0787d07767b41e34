/*
 * Registers a Mono.Addins driver extension built on UsnFiscalPrinterDriver over an
 * EmptyDeviceConnector. GetAttributes returns a new settings dictionary and GetSupportedDevices
 * reports a single device. On first use, Connect builds the service URL from the TCP host and port
 * and sets the operator, cashier, device id, encoding and line widths, then hands over to the base
 * Connect.
 */
using System;
using System.IO.Ports;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class EmptyConnectorDriver: UsnFiscalPrinterDriver<EmptyDeviceConnector>, IAddinDriver
{

	/// <summary>
	/// Builds a new dictionary on every call, so a caller that edits the result does not change
	/// what later calls return.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var attr = new SerializableDictionary<string, object>();
		attr.Add(StringDecoder.GetString(442647688), true);
		attr.Add(StringDecoder.GetString(442647715), StringDecoder.GetString(442631372));
		attr.Add(StringDecoder.GetString(442647081), true);
		attr.Add(StringDecoder.GetString(442647233), 4444);
		attr.Add(StringDecoder.GetString(442648955), true);
		attr.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
		attr.Add(StringDecoder.GetString(442637340), true);
		attr.Add(StringDecoder.GetString(442683097), StringDecoder.GetString(442649237));

		attr.Add(StringDecoder.GetString(442681380), true);
		attr.Add(StringDecoder.GetString(442681560), String.Empty);

		attr.Add(StringDecoder.GetString(442647933), true);
		attr.Add(StringDecoder.GetString(442647913), 1251);
		attr.Add(StringDecoder.GetString(442648881), true);
		attr.Add(StringDecoder.GetString(442651936), true);
		attr.Add(StringDecoder.GetString(442649046), true);

		attr.Add(StringDecoder.GetString(442652503), 2);
		return attr;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442682928), StringDecoder.GetString(442681599)) };
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Setup runs only while ServiceUrl is still null, so a repeated Connect keeps the values
		// from the first call.
		if (ServiceUrl == null)
		{
			// The direct casts expect the host as a string and the port as an int.
			string serverName = (string)parameters[ConnectParameters.TcpHost];
			int portInProp = (int)parameters[ConnectParameters.TcpPort];

			this.ServiceUrl = string.Format(StringDecoder.GetString(442681496), serverName, portInProp);

			ApplyOperatorIdParameter(parameters);

			this.CashierNumber = (string)parameters[ConnectParameters.PayPointPassword];
			// A missing license number becomes an empty string instead of null.
			this.DeviceId = (string)parameters[ConnectParameters.DeviceLicenseNumber] ?? String.Empty;
			this.SetEncoding(parameters);

			this.nonFiscalTextCharsPerLine = 30;
			this.fiscalTextCharsPerLine = 30;
		}

		// The base Connect runs on every call, including calls where setup was skipped.
		base.Connect(parameters);
	}
}
