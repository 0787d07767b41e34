using Mono.Addins;

namespace Warehouse.Component
{
	/// <summary>
	/// A key shortcut that an add-in adds to the program: where it is listed (Parent, Path, Type,
	/// Label, Ordinal) and the key it has until the user changes it.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Component/KeyShortcuts")]
	public interface ICustomKeyShortcut
	{
		string Parent { get; }
		string Path { get; }
		string Type { get; }
		string Label { get; }
		Gdk.Key DefaultKey { get; }
		Gdk.ModifierType DefaultModifier { get; }
		int Ordinal { get; }
	}
}
