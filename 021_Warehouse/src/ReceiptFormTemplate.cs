/*
 * Registers a form template whose sample document is a TanzaniaZReport created with null, and
 * whose page size comes from the customer order printer's status when that printer is an
 * IStatusProvider, otherwise 350 by 1000.
 */
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;
using Warehouse.Hardware.Obrarix.Receipts;

[Mono.Addins.Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class ReceiptFormTemplate : XmlFormProviderBase
{
	public ReceiptFormTemplate()
	{

	}

	protected override DocumentBase CreateSampleDocument()
	{
		return new TanzaniaZReport(null);
	}

	public override SizeI PageSize
	{
		get
		{
			var statusProvider = BusinessDomain.DeviceManager.CustomerOrderPrinter as IStatusProvider;
			if (null == statusProvider)
			{
				return new SizeI(350, 1000);
			}
			// Width comes from ErrorCode and height from StatusCode, each 0 when null.
			return new SizeI(statusProvider.GetStatus().ErrorCode() ?? 0, statusProvider.GetStatus().StatusCode() ?? 0);
		}
	}

	public bool CanBeCustomized
	{
		get
		{
			return false;
		}
	}
}
