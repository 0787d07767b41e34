/*
 * Units for barcode sizes; Pixel is unscaled, the others assume 96 DPI.
 */
namespace Warehouse.Component
{
	public enum BarCodeUnit
	{
		Centimeter,
		Millimeter,
		Inch,
		Pixel
	}
}
