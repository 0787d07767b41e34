namespace Warehouse.Component
{
	public static class NumberExtensions
	{
		/// <summary>
		/// The value with its four bytes in reverse order, so 0xRRGGBB00 becomes 0x00BBGGRR.
		/// </summary>
		public static uint ReversedBytesOrder (this uint value)
		{
			return (value >> 24) | ((value >> 8) & 0xff00) | ((value << 8) & 0xff0000) | (value << 24);
		}
	}
}
