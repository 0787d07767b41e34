using System.Globalization;
using System.Threading;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// Translates the program's texts through the provider given to Init; before Init a text is
	/// returned as it is.
	/// </summary>
	public static class Translator
	{
		private static ITranslationProvider helper;

		public static void Init (ITranslationProvider provider)
		{
			helper = provider;
			helper?.Init (BusinessDomain.AppConfiguration?.LocalePackageFileName ?? DataHelper.ProductName, Thread.CurrentThread, GetCulture ());
		}

		public static ITranslationProvider GetHelper ()
		{
			return helper;
		}

		/// <summary>
		/// The culture of the configured interface language, or the system's when none is set.
		/// </summary>
		private static CultureInfo GetCulture ()
		{
			string localization = BusinessDomain.AppConfiguration?.Localization;
			if (!string.IsNullOrEmpty (localization))
				try {
					return CultureInfo.GetCultureInfo (localization.Replace ('_', '-'));
				} catch (CultureNotFoundException) {
				}

			return CultureInfo.CurrentUICulture;
		}

		public static string GetString (string text, string context = null)
		{
			return helper == null ? text : helper.GetString (text, context);
		}
	}
}
