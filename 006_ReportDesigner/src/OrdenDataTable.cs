/// <summary>
/// The members of the report designer's combo lists of (key, value) pairs: the one each pair is
/// shown by and the one it stands for, as the static filter dialog's lists name them.
/// </summary>
internal static class OrdenDataTable
{
	public const string VAR_NAME = "Value";
	public const string DISPLAY_NAME = "Key";
}
