using System;

namespace Warehouse.Business.Devices
{
	/// <summary>What the device manager connects a device for; a device may serve several purposes.</summary>
	[Flags]
	public enum DevicePurpose
	{
		None = 0,
		CashReceiptPrinter = 1,
		SalesDataController = 2,
		CustomerOrderPrinter = 4,
		KitchenPrinter = 8,
		ExternalDisplay = 16,
		ElectronicScale = 32
	}
}
