using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Hardware.Obrarix.Tanzania;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
sealed class WarehouseDocumentFormTemplate : XmlFormProviderBase
{
	public WarehouseDocumentFormTemplate()
	{
	}

	protected override DocumentBase CreateSampleDocument()
	{
		return new TanzaniaZReport2((RegistrationResponse)null);
	}

	public override SizeI PageSize
	{
		get
		{
			// With a status-reporting receipt printer, the page takes its paper size from that
			// printer, and an unknown dimension becomes 0. Without one, 350 by 1000 is used.
			switch (BusinessDomain.DeviceManager.CustomerOrderPrinter)
			{
				case IStatusProvider statusProvider:
					return new SizeI(statusProvider.GetStatus().ErrorCode() ?? 0, statusProvider.GetStatus().StatusCode() ?? 0);
				default:
					return new SizeI(350, 1000);
			}
		}
	}

	public bool CanBeCustomized
	{
		get { return false; }
	}
}
