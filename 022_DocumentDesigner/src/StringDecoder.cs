/// <summary>
/// The hidden-string decoder under the name this part's callers use; it hands on to ResourceStrings.
/// </summary>
internal static class StringDecoder
{
	internal static string Decode(int id) => ResourceStrings.GetString(id);
}
