/*
 * Implements ITranslationProvider without translating: messages come back unchanged, and plurals
 * pick the singular only for number 1, so 0 gets the plural.
 */
using System.Globalization;
using System.Threading;
using Warehouse.Data;

namespace Warehouse.Business
{
    public sealed class PassthroughTranslationProvider : ITranslationProvider
    {
        public void Init(string packageName, Thread thread, CultureInfo culture) { }
        public string GetString(string message, string context = null) => message;
        public string GetPluralString(string singleMsg, string pluralMsg, int number) => number == 1 ? singleMsg : pluralMsg;
        public void Reload() { }
    }
}
