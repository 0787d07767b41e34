using Warehouse.Business;

namespace Warehouse.Presentation
{
	/// <summary>The translated text of a string, under the name some parts call it by (<see cref="Translator"/>).</summary>
	public static class GettextCatalog
	{
		public static string GetString (string text)
		{
			return Translator.GetString (text);
		}
	}
}
