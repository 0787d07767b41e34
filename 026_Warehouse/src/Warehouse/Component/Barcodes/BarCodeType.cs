/*
 * Barcode symbologies; the generator rejects Standard25 and PostNet as unsupported.
 */
namespace Warehouse.Component
{
	public enum BarCodeType
	{
		Standard25,
		Interleaved25,
		Code39,
		Code128,
		Ean8,
		Ean13,
		Upca,
		Upce,
		PostNet,
		QrCode,
		DataMatrix
	}
}
