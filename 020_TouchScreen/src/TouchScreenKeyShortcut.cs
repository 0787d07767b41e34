/*
 * Declares the global "action" shortcut with path Global-touchScreen and the translated
 * TouchScreen label. It defaults to F9 alone on every platform but macOS, where F9 is combined
 * with Mod1; Ordinal is 3.
 */
using System;
using Gdk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Mono.Addins;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class TouchScreenKeyShortcut : ICustomKeyShortcut
{
	public string Parent
	{
		get
		{
			return "Global";
		}
	}
	
	public string Path
	{
		get
		{
			return string.Format("{0}-touchScreen", Parent);
		}
	}
	
	public string Type
	{
		get
		{
			return "action";
		}
	}

	public string Label
	{
		get
		{
			return Translator.GetString("TouchScreen");
		}
	}
	
	public Key DefaultKey
	{
		get
		{
			return Key.F9;
		}
	}
	
	public ModifierType DefaultModifier
	{
		get
		{
            if (PlatformHelper.Platform != PlatformTypes.MacOSX)
                return ModifierType.None;
            else
                return ModifierType.Mod1Mask;
		}
	}
	
	public int Ordinal
	{
		get
		{
			return 3;
		}
	}
}
