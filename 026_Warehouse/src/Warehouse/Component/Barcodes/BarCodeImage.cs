using Cairo;

namespace Warehouse.Component
{
	/// <summary>
	/// A barcode, ready to be shown.
	/// </summary>
	public class BarCodeImage
	{
		/// <summary>
		/// The caller owns this surface and is the one to dispose it.
		/// </summary>
		public Surface Surface
		{
			get; set;
		}

		public int Width
		{
			get; set;
		}

		public int Height
		{
			get; set;
		}
	}
}
