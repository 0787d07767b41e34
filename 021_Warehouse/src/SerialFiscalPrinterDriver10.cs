/*
 * Registers a serial fiscal printer driver as an add-in extension that reuses
 * SerialFiscalPrinterDriver7 and changes only its attribute set, its one supported device and its
 * line widths.
 */
using Warehouse.Data;
using Warehouse.Business.Devices;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
sealed class SerialFiscalPrinterDriver10 : SerialFiscalPrinterDriver7
{
	public SerialFiscalPrinterDriver10() { }

	public override SerializableDictionary<string, object> GetAttributes()
	{
		// A new dictionary is built on each call, so callers never share one instance.
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();

		attributes.Add(StringDecoder.GetString(442650061), true);

		attributes.Add(StringDecoder.GetString(442648955), true);

		attributes.Add(StringDecoder.GetString(442648855), StringDecoder.GetString(442648846));

		attributes.Add(StringDecoder.GetString(442650084), true);

		attributes.Add(StringDecoder.GetString(442650001), 115200);

		attributes.Add(StringDecoder.GetString(442647933), true);

		attributes.Add(StringDecoder.GetString(442647913), 1251);

		attributes.Add(StringDecoder.GetString(442648881), true);

		attributes.Add(StringDecoder.GetString(442649046), true);

		return attributes;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		// Exactly one device entry is reported.
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442656387))
		};
	}

	public override void Initialize()
	{
		// The base setup runs first, so the 38-character widths below replace whatever it assigns.
		base.Initialize();

		fiscalTextCharsPerLine = 38;
		nonFiscalTextCharsPerLine = 38;
	}
}
