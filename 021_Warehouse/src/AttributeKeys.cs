/// <summary>
/// The keys of the settings that drivers list in GetAttributes.
/// </summary>
internal static class AttributeKeys
{
    public const string IsPrinter = "Is printer";
}
