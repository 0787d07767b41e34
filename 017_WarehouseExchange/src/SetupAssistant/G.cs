/// <summary>
/// The hidden-string decoder under the name the setup assistant's import pages use; it hands on to ResourceStrings.
/// </summary>
internal static class G
{
	internal static string no (int id) => ResourceStrings.GetString (id);
}
