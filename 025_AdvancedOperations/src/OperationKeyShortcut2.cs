/*
 * Registers, through the Mono.Addins key-shortcut extension point, a top-level main-menu shortcut
 * for the guest reservation search item, with a translated label, F8 with
 * KeyShortcuts.ControlModifier as its default, and ordinal 10.
 */
using System;

using Warehouse.Business;
using Warehouse.Component;

using Gdk;
using Mono.Addins;
using ModifierType = Gdk.ModifierType;

[Extension( "/Warehouse/Component/KeyShortcuts" )]
internal sealed class OperationKeyShortcut2 : ICustomKeyShortcut
{
	public String Parent => String.Empty;

	public String Path => Accesses.Operations.Documents.PresentationAccesses.GuestReservationSearchMenuItem;

	public String Type => PresentationKeyShortcutTypes.MainMenu;

	public String Label => Translator.GetString( "Guest check-in" );

	public Key DefaultKey => Key.F8;

	public ModifierType DefaultModifier => KeyShortcuts.ControlModifier;

	public int Ordinal => 10;
}
