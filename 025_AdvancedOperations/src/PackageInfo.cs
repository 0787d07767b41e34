/// <summary>Where the add-in's handbook pages are: a page is named by its path in the handbook.</summary>
static class PackageInfo
{
	public static string HelpLink (string page)
	{
		return page;
	}
}
