/*
 * Registers, as a Mono.Addins extension under the key shortcuts path, a rebindable shortcut in the
 * Dialogs group for opening the selected record in edit mode, with F11 as its default key.
 */
using Warehouse.Component;
using Warehouse.Data;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class FilterShortcut : ICustomKeyShortcut
{
  public string Parent {
    get { return "Dialogs"; }
  }

  public string Path {
    get { return "Dialogs"; }
  }

  /// <summary>
  /// Type returns Parent, so both always give "Dialogs".
  /// </summary>
  public string Type {
    get { return Parent; }
  }

  public string Label {
    get { return Warehouse.Business.Translator.GetString("Open selected record in edit mode"); }
  }

  public Gdk.Key DefaultKey {
    get { return Gdk.Key.F11; }
  }

  public Gdk.ModifierType DefaultModifier {
    // On Mac the default combination adds Mod5Mask; on other platforms F11 alone is the default.
    get { return PlatformHelper.Platform == PlatformTypes.Mac ? Gdk.ModifierType.Mod5Mask : Gdk.ModifierType.None; }
  }

  public int Ordinal {
    get { return 2; }
  }
}
