/// <summary>The kinds of place a custom key shortcut (ICustomKeyShortcut.Type) belongs to.</summary>
internal static class PresentationKeyShortcutTypes
{
	/// <summary>An item of the main window's menu.</summary>
	public const string MainMenu = "MainMenu";
}
