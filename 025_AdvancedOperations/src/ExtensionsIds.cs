/// <summary>
/// The name the order statuses settings dialog finds its layout under (nameof); no member is read.
/// </summary>
internal static class ExtensionsIds
{
}
