/// <summary>
/// The hidden-string decoder under the name 003's callers use; it hands on to ResourceStrings.
/// (003's own StringResources.cs is half a decoder: DecryptString, its cache and ResourceMode are
/// in no file, so it stays out.)
/// </summary>
internal static class StringResources
{
	internal static string GetString(int id) => ResourceStrings.GetString(id);
}
