using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class F8KeyShortcut : ICustomKeyShortcut
{
	public F8KeyShortcut() : base()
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
			return StringResolver.ResolveString(-1291007935);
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
			return Translator.GetString(StringResolver.ResolveString(-1291008231));
		}
	}

	public Gdk.Key DefaultKey
	{
		get
		{
			return Gdk.Key.F8;
		}
	}

	public Gdk.ModifierType DefaultModifier
	{
		get
		{
			// No modifier, so F8 alone triggers this shortcut.
			return 0;
		}
	}

	public int Ordinal
	{
		get
		{
			return 10;
		}
	}
}
