/*
 * Registers, through the Mono.Addins key-shortcut extension point, a General-path shortcut entry
 * of type DashboardChart that opens a new data visualizer. By default it is bound to D with the
 * shared control modifier plus Shift.
 */
using System;
using System.Text;
using System.IO;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.Presentation.Visualization;

using Gtk;
using Gdk;
using Mono.Addins;

[Extension("/Warehouse/Component/KeyShortcuts")]
sealed class DashboardKeyShortcut : Warehouse.Component.ICustomKeyShortcut 
{
	public DashboardKeyShortcut() { }

	public string Parent { get { return string.Empty; } }
	public string Path { get { return "General"; } }
	public string Type { get { return "DashboardChart"; } }
	/// <summary>
	/// The label passes through Translator on every read, so it follows the current UI language.
	/// </summary>
	public string Label { get { return Translator.GetString ("Open new data visualizer"); } }
	public Gdk.Key DefaultKey { get { return Gdk.Key.D; } }
	public ModifierType DefaultModifier { get { return Warehouse.Component.KeyShortcuts.ControlModifier | ModifierType.ShiftMask; } }
	public int Ordinal { get { return -1; } }
}
