using System.Globalization;
using System.Threading;

namespace Warehouse.Business
{
	/// <summary>
	/// A source of translated texts: the program hands one to Translator.Init.
	/// </summary>
	public interface ITranslationProvider
	{
		void Init (string packageName, Thread thread, CultureInfo culture);

		string GetString (string message, string context = null);

		string GetPluralString (string singleMsg, string pluralMsg, int number);

		void Reload ();
	}
}
