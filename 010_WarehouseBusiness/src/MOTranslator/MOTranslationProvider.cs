using System.Globalization;
using System.IO;
using System.Threading;
using NGettext;
using Warehouse.Data;

namespace Warehouse.Business.MOTranslator
{
	/// <summary>
	/// Reads the compiled .mo catalog of the interface language: the user's own catalog under
	/// StoragePaths.UserLocaleFolder first, then the program's under StoragePaths.LocaleFolder,
	/// each for the full locale ("pt_br") and then its language ("pt").
	/// </summary>
	public class MOTranslationProvider : ITranslationProvider
	{
		private string packageName;
		private CultureInfo culture;
		private Catalog catalog;

		public void Init (string packageName, Thread thread, CultureInfo culture)
		{
			this.packageName = packageName;
			this.culture = culture ?? CultureInfo.CurrentUICulture;
			if (thread != null)
				thread.CurrentUICulture = this.culture;
			Reload ();
		}

		public void Reload ()
		{
			catalog = null;
			string locale = culture.Name.Replace ('-', '_').ToLowerInvariant ();
			string language = culture.TwoLetterISOLanguageName;
			foreach (string folder in new [] { StoragePaths.UserLocaleFolder, StoragePaths.LocaleFolder })
				foreach (string name in new [] { locale, language }) {
					if (string.IsNullOrEmpty (folder) || string.IsNullOrEmpty (name))
						continue;

					string file = Path.Combine (folder, name, "LC_MESSAGES", packageName + ".mo");
					if (!File.Exists (file))
						continue;

					using (var stream = File.OpenRead (file))
						catalog = new Catalog (stream, culture);
					return;
				}
		}

		public string GetString (string message, string context = null)
		{
			if (catalog == null || string.IsNullOrEmpty (message))
				return message;

			return context == null ? catalog.GetString (message) : catalog.GetParticularString (context, message);
		}

		public string GetPluralString (string singleMsg, string pluralMsg, int number)
		{
			if (catalog == null)
				return number == 1 ? singleMsg : pluralMsg;

			return catalog.GetPluralString (singleMsg, pluralMsg, number);
		}
	}
}
