namespace Warehouse.Data.Cultural;

/// <summary>
/// The two-letter language codes of the cultures the program's web pages and cloud screens come in.
/// </summary>
public static class SyderiaCultures
{
    public const string Bulgarian = "bg";
    public const string English = "en";
    public const string Russian = "ru";
    public const string Turkish = "tr";
    public const string Romanian = "ro";
    public const string German = "de";
}
