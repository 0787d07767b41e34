using Warehouse.Business;
using Warehouse.Component;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class SecondaryKeyShortcut : ICustomKeyShortcut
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
      return "/Data/Bookings/ExpandMessageToCode";
    }
  }

  public string Type
  {
    get
    {
      return "Data/Bookings";
    }
  }

  public string Label
  {
    get
    {
      return Translator.GetString("Expand message to code");
    }
  }

  public Gdk.Key DefaultKey
  {
    get
    {
      return Gdk.Key.F7;
    }
  }

  public Gdk.ModifierType DefaultModifier
  {
    get
    {
      return Gdk.ModifierType.None;
    }
  }

  public int Ordinal
  {
    get
    {
      // An ordinal of -1 sets this shortcut apart from the ones that use positive ordinals.
      return -1;
    }
  }

  #endregion
}
