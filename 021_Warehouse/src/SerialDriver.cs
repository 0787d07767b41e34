using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

// Token: 0x02000040 RID: 64
[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialDriver : FiscalPrinterBase<SerialDeviceConnector>, IAddinDriver
{
	// Token: 0x06000247 RID: 583 RVA: 0x0000F4BC File Offset: 0x0000D6BC
	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{
				"CanListAvailableDevices",
				true
			},
			{
				"CanListNetworkDevices",
				true
			},
			{
				"CanPrintText",
				true
			},
			{
				"Codepage",
				1251
			},
			{
				"CanCustomCodepage",
				true
			}
		};
	}

	// Token: 0x06000248 RID: 584 RVA: 0x0000579D File Offset: 0x0000399D
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo("Text File \t196804\0", "com.ascend.mlocator")
		};
	}

	// Token: 0x06000249 RID: 585 RVA: 0x0000F540 File Offset: 0x0000D740
	public override void Connect(ConnectParametersCollection parameters)
	{
		// Port, baud rate, password and encoding are set only while disconnected, so calling
		// Connect again on an open link leaves its settings unchanged.
		if (!this.Connector.IsConnected)
		{
			this.Connector.SetPortName(parameters);
			// The baud rate is fixed at 9600 and is not taken from the parameters.
			this.Connector.BaudRate = 9600;
			this.LoadPasswordParameter(parameters);
			base.SetEncoding(parameters);
		}
		// The base connect runs on every call, whether or not the settings above were applied.
		base.Connect(parameters);
	}
}
