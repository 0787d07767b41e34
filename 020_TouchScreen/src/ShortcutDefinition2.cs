/*
 * Registers a "Refresh" key shortcut extension under the "Form" parent, with F11 as its default
 * key.
 */
using System;
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Widgets.CustomDraw;
using Warehouse.Data;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class ShortcutDefinition2 : ICustomKeyShortcut
{
	public ShortcutDefinition2 ()
	{
	}

	#region ICustomKeyShortcut implementation

	public string Parent {
		get {
			return "Form";
		}
	}

	public string Path {
		get {
			// The path is built from Parent, giving "/Form/Refresh".
			return string.Format ("/{0}/Refresh", Parent);
		}
	}

	public string Type {
		get {
			return "CustomKeyShortcutRefreshAction";
		}
	}

	public string Label {
		get {
			return Translator.GetString ("Refresh");
		}
	}

	public Key DefaultKey {
		get {
			return Key.F11;
		}
	}

	public ModifierType DefaultModifier {
		get {
			// On Windows the default combines the Mod1 and Mod5 modifier masks with F11; on other
			// platforms F11 needs no modifier.
			return PlatformHelper.Platform == PlatformTypes.Windows ? ModifierType.Mod1Mask | ModifierType.Mod5Mask : ModifierType.None;
		}
	}

	public int Ordinal { get { return 0; } }

	#endregion
}
