/*
 * Contributes an F2 shortcut with no modifier, labelled "Product Window", with path
 * RestaurantOrder/Add, through the key-shortcut extension point at ordinal 7, one below the F3
 * shortcut.
 */
using System;

using Gdk;

using Warehouse.Business;
using Warehouse.Component;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class FunctionTwoKeyShortcut : ICustomKeyShortcut
{
	#region Properties

	public string Parent { get { return "RestaurantOrder"; } }
	public string Path { get { return "RestaurantOrder/Add"; } }
	/// <summary>
	/// Type reuses Parent, so it reads "RestaurantOrder".
	/// </summary>
	public string Type { get { return Parent; } }
	public string Label { get { return Translator.GetString("Product Window"); } }
	public Key DefaultKey { get { return Key.F2; } }
	public ModifierType DefaultModifier { get { return default(ModifierType); } }
	public int Ordinal { get { return 7; } }
	#endregion
}
