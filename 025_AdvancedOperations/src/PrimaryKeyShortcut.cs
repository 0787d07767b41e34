using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class PrimaryKeyShortcut : ICustomKeyShortcut
{
  #region Instance Properties

  public string Parent
  {
    get
    {
      return string.Empty;
    }
  }

  public string Path
  {
    get
    {
      return "/Data/Accommodation/TripView/ToggleNavigationBar";
    }
  }

  public string Type
  {
    get
    {
      // Type mirrors Parent, so this shortcut is registered with an empty type as well as an empty
      // parent.
      return Parent;
    }
  }

  public string Label
  {
    get
    {
      return Translator.GetString("Toggle navigation bar");
    }
  }

  public Gdk.Key DefaultKey
  {
    get
    {
      return Gdk.Key.F12;
    }
  }

  public Gdk.ModifierType DefaultModifier
  {
    get
    {
      // On Windows the default adds Mod5Mask to F12; on every other platform F12 alone triggers
      // the shortcut.
      return PlatformHelper.Platform == PlatformTypes.Windows
               ? Gdk.ModifierType.Mod5Mask
               : Gdk.ModifierType.None;
    }
  }

  public int Ordinal
  {
    get
    {
      // Ordinal 3 sets this shortcut's position relative to the other registered shortcuts.
      return 3;
    }
  }

  #endregion
}
