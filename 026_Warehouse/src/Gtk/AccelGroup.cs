/*
 * Turns accel paths into keyboard shortcuts on a single ShortcutController attached to a window.
 * Register and Unregister edit a table that maps each path to a callback. Rebuild runs after every
 * table edit, on every AccelMap.Changed event and from Attach. It removes the shortcuts it added
 * last time and adds one for each path whose AccelMap entry holds a real key. Before Attach,
 * Rebuild returns at once, so paths registered early take effect when Attach runs.
 */
using System;
using System.Collections.Generic;
using Gdk;

namespace Gtk {
    /// <summary>Compatibility adapter for the role GTK2's AccelGroup played:
    /// accel paths registered here become shortcuts on the controller
    /// attached to the application window, rebuilt whenever the AccelMap
    /// changes.</summary>
    public class AccelGroup {
        /// <summary>
        /// Null until Attach; Rebuild treats null as "nothing to install yet".
        /// </summary>
        private ShortcutController controller;
        private readonly Dictionary<string, Func<bool>> targets = new Dictionary<string, Func<bool>> ();
        /// <summary>
        /// Shortcuts added by the last Rebuild, kept so the next Rebuild removes exactly those from
        /// the controller.
        /// </summary>
        private readonly List<Shortcut> shortcuts = new List<Shortcut> ();

        public AccelGroup ()
        {
            // Key changes made through AccelMap.Load or ChangeEntry re-bind the registered targets
            // without any new Register call.
            AccelMap.Changed += (o, e) => Rebuild ();
        }

        /// <summary>Install the accelerator controller on the application window.
        /// Idempotent; safe to call before any accel paths are registered.</summary>
        public void Attach (Widget window)
        {
            if (controller != null)
                return;
            controller = new ShortcutController { Scope = ShortcutScope.Managed };
            window.AddController (controller);
            Rebuild ();
        }

        public void Register (string accelPath, Widget widget)
        {
            // Registering a path again replaces its earlier target.
            targets [accelPath] = () => Activate (widget);
            Rebuild ();
        }

        public void Register (string accelPath, Func<bool> activate)
        {
            targets [accelPath] = activate;
            Rebuild ();
        }

        public void Unregister (string accelPath)
        {
            if (targets.Remove (accelPath))
                Rebuild ();
        }

        private void Rebuild ()
        {
            if (controller == null)
                return;
            foreach (Shortcut shortcut in shortcuts)
                controller.RemoveShortcut (shortcut);
            shortcuts.Clear ();
            foreach (var pair in targets) {
                AccelKey key;
                // Paths with no map entry, an unset key (0) or VoidSymbol get no shortcut, so a
                // cleared binding simply drops out.
                if (!(AccelMap.LookupEntry (pair.Key, out key) && key.Key != (Gdk.Key)0 && key.Key != Gdk.Key.VoidSymbol))
                    continue;
                var target = pair.Value;
                Shortcut shortcut = new Shortcut (
                    new KeyvalTrigger ((uint)key.Key, key.AccelMods),
                    new CallbackAction ((w, a) => target ()));
                controller.AddShortcut (shortcut);
                shortcuts.Add (shortcut);
            }
        }

        /// <summary>
        /// Returns whether the key press was handled. An insensitive target declines. A MenuItem
        /// fires even when not visible. Any other widget must be visible, and a Button gets a
        /// "clicked" emission instead of Widget.Activate.
        /// </summary>
        private static bool Activate (Widget target)
        {
            if (target == null || !target.IsSensitive)
                return false;
            MenuItem item = target as MenuItem;
            if (item != null) {
                item.Activate ();
                return true;
            }
            if (!target.IsVisible)
                return false;
            if (target is Button)
                GLib.Signal.Emit (target, "clicked");
            else
                target.Activate ();
            return true;
        }
    }
}
