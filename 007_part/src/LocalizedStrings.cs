/// <summary>
/// The hidden-string decoder under the name 007's callers use; it hands on to ResourceStrings.
/// </summary>
internal static class LocalizedStrings
{
	internal static string Get(int id) => ResourceStrings.GetString(id);

	internal static string od(int id) => ResourceStrings.GetString(id);
}
