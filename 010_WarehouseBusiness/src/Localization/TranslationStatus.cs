/*
 * Translation states; Untranslated is 0 and is therefore the default.
 */
namespace Warehouse.Business.Localization
{
    public enum TranslationStatus
    {
        Untranslated = 0,
        Translated = 1,
        Inherited = 2,
        Overridden = 3,
        Obsolete = 4
    }
}
