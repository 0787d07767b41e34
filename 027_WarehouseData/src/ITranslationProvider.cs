using System.Globalization;

namespace Warehouse.Data;

/// <summary>
/// Translates the program's messages; the data layer is handed one when a provider is created.
/// </summary>
public interface ITranslationProvider
{
    void Init(string packageName, Thread thread, CultureInfo culture);
    string GetString(string message, string context = null);
    string GetPluralString(string singleMsg, string pluralMsg, int number);
    void Reload();
}
