/*
 * Contributes a key shortcut through the key-shortcut extension point: D with
 * KeyShortcuts.ButtonControlModifier plus Shift, labelled "Focus Main Widget", in the
 * RestaurantOrder group at ordinal 1.
 */
using System;

using Gdk;

using Warehouse.Business;
using Warehouse.Component;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class ControlShiftDKeyShortcut : ICustomKeyShortcut
{
	#region Properties

	private const string _parent = "RestaurantOrder";
	public string Parent { get { return _parent; } }
	/// <summary>
	/// Built from Parent, so it reads "RestaurantOrder/FocusWidget"; Type is "FocusWidget" rather
	/// than the group name.
	/// </summary>
	public string Path { get { return String.Format("{0}/FocusWidget", Parent); } }
	public string Type { get { return "FocusWidget"; } }
	public string Label { get { return Translator.GetString("Focus Main Widget"); } }
	public Key DefaultKey { get { return Key.D; } }
	public ModifierType DefaultModifier { get { return KeyShortcuts.ButtonControlModifier | ModifierType.ShiftMask; } }
	public int Ordinal { get { return 1; } }

	#endregion
}
