/// <summary>
/// The hidden-string decoder under the name the Generic* drivers use; it hands on to ResourceStrings.
/// </summary>
internal static class StringTable
{
	internal static string Get(int id) => ResourceStrings.GetString(id);
}
