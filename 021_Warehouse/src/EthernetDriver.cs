using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

// Token: 0x020000B7 RID: 183
[Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetDriver : KitchenPrinterDriver<EthernetDeviceConnector>
{
	// Token: 0x060005C0 RID: 1472 RVA: 0x00002CE5 File Offset: 0x00000EE5
	public EthernetDriver()
	{
		// Default line width of 33 characters for this printer.
		this.textCharsPerLine = 33;
	}

	// Token: 0x060005C1 RID: 1473 RVA: 0x000176B0 File Offset: 0x000158B0
	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{
				"CanPrint",
				true
			},
			{
				"CanListNetworkDevices",
				true
			},
			{
				"IpPort",
				23
			},
			{
				"CanPrintText",
				true
			},
			{
				"Codepage",
				1250
			},
			{
				"CanCustomCodepage",
				true
			}
		};
	}

	// Token: 0x060005C2 RID: 1474 RVA: 0x0000E08A File Offset: 0x0000C28A
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo("Ethernet \t198520\0", "com.star.tsp700_ip")
		};
	}

	// Token: 0x170000FA RID: 250
	// (get) Token: 0x060005C3 RID: 1475 RVA: 0x00017700 File Offset: 0x00015900
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The set is built on first access and then cached, so later changes to the base
			// commands are not picked up.
			if (this.commands == null)
			{
				// Copying the base set keeps the base commands and adds cut, cash-drawer and feed
				// commands on top without changing the base instance.
				this.commands = new HashSet<DeviceCommands>(base.SupportedCommands);
				this.commands.Add(DeviceCommands.CutPaperTotal);
				this.commands.Add(DeviceCommands.CutPaperPartially);
				this.commands.Add(DeviceCommands.OpenCashRegister);
				this.commands.Add(DeviceCommands.PrintAndFeedPaper);
				this.commands.Add(DeviceCommands.LineFeedPaper);
			}
			return this.commands;
		}
	}

	// Token: 0x060005C4 RID: 1476 RVA: 0x0000E0B1 File Offset: 0x0000C2B1
	public override void Connect(ConnectParametersCollection parameters)
	{
		// Address, port and encoding are applied only while disconnected; the base connect still
		// runs every time.
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetNetworkAddress(parameters);
			base.Connector.SetNetworkPort(parameters);
			base.SetEncoding(parameters);
		}
		base.Connect(parameters);
	}

	// Token: 0x040001FD RID: 509
	private HashSet<DeviceCommands> commands;
}
