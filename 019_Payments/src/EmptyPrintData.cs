/*
 * Device command whose payload is always empty.
 */
using Warehouse.Business.Entities;

#pragma warning disable 1591

internal sealed class EmptyPrintData : DeviceCommand
{
	public EmptyPrintData()
	{
	}
	protected override byte[] GetPayloadBytes()
	{
		return new byte[0];
	}

	public override string ToString()
	{
		return "FinTransaction";
	}
}
