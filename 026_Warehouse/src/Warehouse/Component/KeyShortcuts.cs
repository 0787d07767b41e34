using Gdk;
using Gtk;
using Mono.Addins;
using Warehouse.Business;

namespace Warehouse.Component
{
	/// <summary>
	/// The modifiers and keys of the program's shortcuts.
	/// </summary>
	public static class KeyShortcuts
	{
		public const ModifierType ControlModifier = ModifierType.ControlMask;
		public const ModifierType AltModifier = ModifierType.Mod1Mask;
		/// <summary>
		/// The modifier of the shortcuts of buttons and menu items.
		/// </summary>
		public const ModifierType ButtonControlModifier = ModifierType.ControlMask;
		public const string ControlModifierString = "Ctrl";

		/// <summary>
		/// Removes the current row with the control modifier.
		/// </summary>
		public static readonly AccelKey DeleteKey = new AccelKey (Gdk.Key.Delete, ModifierType.None, AccelFlags.Visible);

		/// <summary>
		/// Opens the list to choose the value of a field from.
		/// </summary>
		public static readonly AccelKey ChooseKey = new AccelKey (Gdk.Key.F2, ModifierType.None, AccelFlags.Visible);

		private const ModifierType Modifiers = ModifierType.ControlMask | ModifierType.ShiftMask | ModifierType.Mod1Mask;

		public static bool IsScreenModifierControl (this ModifierType state)
		{
			return (state & ControlModifier) != 0;
		}

		/// <summary>
		/// Whether the pressed key with its control, shift and alt modifiers is <paramref name="key"/>.
		/// </summary>
		public static bool Equal (EventKey evnt, AccelKey key)
		{
			return Keyval.ToLower (evnt.KeyValue) == Keyval.ToLower ((uint) key.Key) && (evnt.State & Modifiers) == (key.AccelMods & Modifiers);
		}

		/// <summary>
		/// The pressed key with its control, shift and alt modifiers in Gtk's accelerator form, such
		/// as "&lt;Control&gt;F1".
		/// </summary>
		public static string KeyToString (EventKey evnt)
		{
			return Accelerator.Name (Keyval.ToLower (evnt.KeyValue), evnt.State & Modifiers);
		}

		/// <summary>
		/// Gives <paramref name="widget"/> the accelerator path named after <paramref name="name"/>, so
		/// its shortcut can be changed in the accelerator map.
		/// </summary>
		public static void SetAccelPath (Widget widget, AccelGroup accelGroup, string name)
		{
			widget.SetAccelPath ("<Warehouse>/" + name, accelGroup);
		}

		/// <summary>
		/// Enters the shortcuts that the add-ins add (at /Warehouse/Component/KeyShortcuts) in the
		/// accelerator map under their path with their default key. One that fails is logged and the
		/// others go on.
		/// </summary>
		public static void LoadCustomShortcuts ()
		{
			foreach (TypeExtensionNode node in AddinManager.GetExtensionNodes ("/Warehouse/Component/KeyShortcuts")) {
				try {
					var shortcut = (ICustomKeyShortcut) node.CreateInstance ();
					AccelMap.AddEntry ("<Warehouse>/" + shortcut.Path.TrimStart ('/'), (uint) shortcut.DefaultKey, shortcut.DefaultModifier);
				} catch (System.Exception ex) {
					ErrorHandling.LogException (ex);
				}
			}
		}
	}
}
