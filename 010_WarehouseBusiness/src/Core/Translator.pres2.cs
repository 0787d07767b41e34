namespace Warehouse.Business
{
	public static partial class Translator
	{
		/// <summary>
		/// Reads the translation catalogs again, so that translations saved since the start are
		/// used from now on.
		/// </summary>
		public static void ReloadCatalogs ()
		{
			helper?.Reload ();
		}
	}
}
