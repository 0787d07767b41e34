/*
 * Registers an add-in key shortcut for the "/Operation/Service" path, labelled Service, with no
 * parent, ordinal -1 and a default of F7 with Shift and the control modifier.
 */
using System;
using Warehouse.Business;
using Warehouse.Component;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class OperationKeyShortcut : ICustomKeyShortcut
{
	public string Parent => string.Empty;

	public string Path => "/Operation/Service";

	public string Type => "Add-in";

	public string Label => Translator.GetString("Service");
	public  Gdk.Key DefaultKey => Gdk.Key.F7;

	public Gdk.ModifierType DefaultModifier => Gdk.ModifierType.ShiftMask | KeyShortcuts.ControlModifier;

	public int Ordinal => -1;
}
