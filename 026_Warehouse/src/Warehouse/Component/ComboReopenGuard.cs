using System;
using System.Runtime.CompilerServices;
using Gtk;
using GLib;

namespace Warehouse.Component
{
	/// <summary>
	/// Invoca <see cref="HideOrphanPopups"/> al abrirse el popup de un combo
	/// (en el acto y en idle) y al cerrarse (en idle y a los 150 y 400 ms).
	/// </summary>
	public static class ComboReopenGuard
	{
		// Acción que oculta los popups huérfanos; sin ella el guard no hace nada.
		public static Action HideOrphanPopups;

		// Apertura: se ocultan en el acto y otra vez en idle.
		public static void PopupShown ()
		{
			if (HideOrphanPopups == null) return;

			HideOrphanPopups ();
			// The second pass in idle catches popups that appear after this signal handler
			// returns.
			Idle.Add (() => { HideOrphanPopups?.Invoke (); return false; });
		}

		// Cierre: se ocultan en idle y de nuevo a los 150 y 400 ms.
		public static void PopupHidden ()
		{
			if (HideOrphanPopups == null) return;

			Idle.Add     (() => { HideOrphanPopups?.Invoke (); return false; });
			// The delayed passes cover popups that close or reappear after a closing animation.
			Timeout.Add (150, () => { HideOrphanPopups?.Invoke (); return false; });
			Timeout.Add (400, () => { HideOrphanPopups?.Invoke (); return false; });
		}

        static readonly ConditionalWeakTable<Gtk.ComboBox, object> guarded = new ConditionalWeakTable<Gtk.ComboBox, object> ();

        public static void Attach (Gtk.ComboBox combo)
        {
            // Each combo is hooked only once. The weak table lets a combo be collected without
            // being held here.
            if (combo == null || HideOrphanPopups == null || guarded.TryGetValue (combo,out _)) return;

            guarded.Add (combo, null);

            // The same notification fires on both open and close, and the current PopupShown value
            // tells them apart.
            combo.AddNotification ( "popup-shown", (o, args) =>
            {
                if (combo.PopupShown)
                {
                    HideOrphanPopups();

                    Idle.Add ( () =>
                    {
                        HideOrphanPopups();
                        return false;
                    });
                }
                else
                {
                    Idle.Add ( () =>
                    {
                        HideOrphanPopups();
                        return false;
                    });

                    Timeout.Add (150, () =>
                    {
                        HideOrphanPopups();
                        return false;
                    });

                    Timeout.Add (400, () =>
                    {
                        HideOrphanPopups();
                        return false;
                    });
                }
            });
        }
    }
}
