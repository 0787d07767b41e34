/*
 * Contributes an F3 shortcut with no modifier, labelled "Button Focus Down", to the
 * RestaurantOrder group through the key-shortcut extension point, at ordinal 8.
 */
using System;

using Gdk;

using Warehouse.Business;
using Warehouse.Component;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class FunctionThreeKeyShortcut : ICustomKeyShortcut
{
	public string Parent { get { return "RestaurantOrder"; } }
	/// <summary>
	/// A literal, so it does not follow Parent if that value changes.
	/// </summary>
	public string Path { get { return "RestaurantOrder/DecrementFocus"; } }
	public string Type { get { return Parent; } }
	public string Label { get { return Translator.GetString("Button Focus Down"); } }
	public Key DefaultKey { get { return Key.F3; } }
	public ModifierType DefaultModifier { get { return default(ModifierType); } }
	public int Ordinal { get { return 8; } }
}
