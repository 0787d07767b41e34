/// <summary>
/// The hidden-string decoder under the name the callers of 020, 021 and 022 use; it hands on to ResourceStrings.
/// </summary>
internal static class StringDecoder
{
	internal static string Decode(int id) => ResourceStrings.GetString(id);

	internal static string GetString(int id) => ResourceStrings.GetString(id);

	internal static string GetText(int id) => ResourceStrings.GetString(id);
}
