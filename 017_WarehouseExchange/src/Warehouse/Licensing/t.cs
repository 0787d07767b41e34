/// <summary>
/// The hidden-string decoder under the name the licence helper and the ECOD exporter use; it hands on to ResourceStrings.
/// </summary>
internal static class t
{
	internal static string eo (int id) => ResourceStrings.GetString (id);
}
