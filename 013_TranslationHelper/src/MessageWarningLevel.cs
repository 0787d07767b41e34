/*
 * Grades a translation as None, Warning or Error, as computed by MessageValue.WarningStatus.
 */
namespace TranslationHelper
{
    public enum MessageWarningLevel
    {
        None,
        Warning,
        Error
    }
}
