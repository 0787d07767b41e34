/*
 * Registers a key shortcut for the exchange-table operation through the add-in extension point,
 * with F6 plus ControlModifier as its default and a translated label.
 */
using System;
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
sealed class ControlKeyShortcut : ICustomKeyShortcut
{
	public string Parent { get { return string.Empty; } }
	/// <summary>
	/// Path and Type name the same operation, one joined with a slash and the other with a dot.
	/// </summary>
	public string Path { get { return "StandardOperations/ExchangeTable"; } }
	public string Type { get { return "StandardOperations.ExchangeTable"; } }
	public string Label { get { return Translator.GetString("Exchange table"); } }

	public Key DefaultKey { get { return Key.F6; } }
	public ModifierType DefaultModifier { get { return KeyShortcuts.ControlModifier; } }

	public int Ordinal { get { return 1; } }
}
