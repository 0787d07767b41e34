/*
 * Registers a serial fiscal printer driver that adds GetItemNames to the base commands. On connect
 * it sets port, baud rate, password, encoding and text widths. Before passing payments to
 * LicensedPrinterDriver2, it remaps certain payment types.
 */
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialPaymentDriver : LicensedPrinterDriver2<SerialDeviceConnector>
{
	private HashSet<DeviceCommands> supportedCommands;

	/// <summary>
	/// Built fresh on every call. The numeric values are 38400 and 1251, and every other value is
	/// true except one string.
	/// </summary>
	public override SerializableDictionary<string, object> GetAttributes()
	{
		var result = new SerializableDictionary<string, object>();

		result.Add(StringDecoder.GetString(442650061), true);
		result.Add(StringDecoder.GetString(442648955), true);
		result.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442649926));
		result.Add(StringDecoder.GetString(442650084), true);
		result.Add(StringDecoder.GetString(442650001), 38400);
		result.Add(StringDecoder.GetString(442647933), true);
		result.Add(StringDecoder.GetString(442647913), 1251);
		result.Add(StringDecoder.GetString(442648881), true);
		result.Add(StringDecoder.GetString(442649046), true);

		return result;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654689)) };
	}

	/// <summary>
	/// A copy of the base set plus GetItemNames, cached in supportedCommands on first read.
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands => supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands)
	{
		DeviceCommands.GetItemNames
	});

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(parameters);
			Connector.SetBaudRate(parameters, 9600);

			SetPassword(parameters);
			SetEncoding(parameters);

			// Widths are 22 characters for item names and 36 for fiscal and non-fiscal text.
			itemNameCharsPerLine = 22;
			fiscalTextCharsPerLine = 36;
			nonFiscalTextCharsPerLine = 36;
		}
		base.Connect(parameters);
	}

	public override void Payment(double sum, BasePaymentType type, long referenceNumber = 0L)
	{
		// Card and ElectronicPaymentType are swapped, and Advance is also sent as Card, so the
		// base cannot tell Advance from an electronic payment. A card payment of 10 reaches
		// base.Payment as ElectronicPaymentType with sum 10. Other types pass through unchanged.
		switch (type)
		{
			case BasePaymentType.Advance:
			case BasePaymentType.ElectronicPaymentType:
				type = BasePaymentType.Card;
				break;
			case BasePaymentType.Card:
				type = BasePaymentType.ElectronicPaymentType;
				break;
		}
		base.Payment(sum, type, referenceNumber);
	}
}
