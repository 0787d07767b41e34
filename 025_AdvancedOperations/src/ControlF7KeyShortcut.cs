using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class ControlF7KeyShortcut : ICustomKeyShortcut
{
	public ControlF7KeyShortcut() : base()
	{
	}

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
			return StringResolver.ResolveString(-1290990627);
		}
	}

	public string Type
	{
		get
		{
			return StringResolver.ResolveString(-1290995562);
		}
	}

	public string Label
	{
		get
		{
			return Translator.GetString(StringResolver.ResolveString(-1290979004));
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
			return KeyShortcuts.ControlModifier;
		}
	}

	public int Ordinal
	{
		get
		{
			return -1;
		}
	}
}
