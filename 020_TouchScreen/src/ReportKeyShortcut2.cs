/*
 * Add-in key shortcut that places an entry under the parent path from Parent, bound by default to
 * R with the button-control modifier.
 */
using System;
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class ReportKeyShortcut2 : ICustomKeyShortcut
{
	public ReportKeyShortcut2()
	{
	}

	public string Parent => StringDecoder.Decode(-56751326);

	/// <summary>
	/// Built by inserting Parent into a format string, so the path always changes together with
	/// Parent.
	/// </summary>
	public string Path => string.Format(StringDecoder.Decode(-56739389), Parent);

	public string Type => StringDecoder.Decode(-56739615);

	public string Label => Translator.GetString(StringDecoder.Decode(-56753965));

	public Key DefaultKey => Key.R;

	public ModifierType DefaultModifier => KeyShortcuts.ButtonControlModifier;

	/// <summary>
	/// Sets this shortcut's position among the shortcuts of the same parent.
	/// </summary>
	public int Ordinal => 6;
}
