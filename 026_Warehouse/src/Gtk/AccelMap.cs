/*
 * Keeps a process-wide table that maps each accel path to a current key with modifiers and a
 * default pair, and reads and writes it in the gtk_accel_path text format. AddEntry declares
 * defaults, Load applies a saved file on top of them and ChangeEntry edits single paths. Load and
 * ChangeEntry raise Changed so listeners such as AccelGroup rebuild. Save writes every path but
 * comments out the ones whose current binding equals the default, so only user changes are active
 * on the next Load. Key 0 means unbound and always carries no modifiers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Warehouse.Data;

namespace Gtk {
    /// <summary>Compatibility replacement for GTK2's process-global accel map.</summary>
    public static class AccelMap {
        /// <summary>
        /// Save writes this line. A file that contains it is read as-is; a file without it gets its
        /// modifier names passed through TranslateLegacy.
        /// </summary>
        private const string Gtk4Marker = "; axispos-gtk4-accelmap";
        private const uint VoidSymbol = 0xffffff;

        private class Entry {
            public uint Key;
            public Gdk.ModifierType Mods;
            public uint StdKey;
            public Gdk.ModifierType StdMods;
            /// <summary>
            /// True when the binding differs from the default; Save uses it to decide whether a
            /// line stays active.
            /// </summary>
            public bool Changed => Key != StdKey || Mods != StdMods;
        }

        /// <summary>
        /// Captures the path and the accelerator name from a line like (gtk_accel_path
        /// "&lt;App&gt;/File/Open" "&lt;Control&gt;o"). The name may be empty, and a line starting
        /// with ";" does not match.
        /// </summary>
        private static readonly Regex entry = new Regex(
            "^\\s*\\(gtk_accel_path\\s+\"([^\"]+)\"\\s+\"([^\"]*)\"\\s*\\)");
        private static readonly Dictionary<string, Entry> map = new Dictionary<string, Entry> ();
        public static event EventHandler Changed;

        /// <summary>
        /// Creates a zeroed entry for an unknown path, so loading or changing a path that has no
        /// declared default still records it.
        /// </summary>
        private static Entry Lookup (string accelPath)
        {
            Entry entry;
            if (!map.TryGetValue (accelPath, out entry))
                map [accelPath] = entry = new Entry ();
            return entry;
        }

        public static void Load (string file)
        {
            if (!File.Exists (file))
                return;
            string[] lines = File.ReadAllLines (file);
            bool modern = lines.Any (l => l.StartsWith (Gtk4Marker, StringComparison.Ordinal));
            foreach (string line in lines) {
                Match match = entry.Match (line);
                if (!match.Success)
                    continue;
                string name = modern ? match.Groups [2].Value : TranslateLegacy (match.Groups [2].Value);
                uint key = 0;
                Gdk.ModifierType mods = 0;
                // VoidSymbol is stored as its keyval rather than parsed. An empty name leaves key
                // 0, which clears the binding.
                if (name == "VoidSymbol" || name == "0xffffff") {
                    key = VoidSymbol;
                } else if (name.Length > 0) {
                    Gtk.Accelerator.Parse (name, out key, out mods);
                }
                Entry item = Lookup (match.Groups [1].Value);
                item.Key = key;
                item.Mods = key == 0 ? 0 : mods;
            }
            // Raised once after all lines are read, even if none matched.
            Changed?.Invoke (null, EventArgs.Empty);
        }

        public static void Save (string file)
        {
            StringBuilder output = new StringBuilder ();
            output.AppendLine ("; AxisPOS accelerator map");
            output.AppendLine (Gtk4Marker);
            // Ordinal ordering keeps the file contents stable between saves.
            foreach (var item in map.OrderBy (p => p.Key, StringComparer.Ordinal)) {
                Entry entry = item.Value;
                string name = entry.Key == 0
                    ? string.Empty
                    : entry.Key == VoidSymbol
                        ? "VoidSymbol"
                        : Gtk.Accelerator.Name (entry.Key, entry.Mods);
                // Unchanged entries get a "; " prefix that the entry regex rejects, so Load skips
                // them and the defaults from AddEntry stay in force.
                output.AppendLine($"{(entry.Changed ? "" : "; ")}(gtk_accel_path \"{item.Key}\" \"{name}\")");
            }
            File.WriteAllText (file, output.ToString ());
        }

        /// <summary>
        /// With replace false, an existing non-zero binding is kept and false is returned.
        /// Otherwise the entry is created if needed and overwritten, and Changed is raised even
        /// when the values are identical.
        /// </summary>
        public static bool ChangeEntry (string accelPath, uint accelKey, Gdk.ModifierType accelMods, bool replace)
        {
            Entry existing;
            if (!replace && map.TryGetValue (accelPath, out existing) && existing.Key != 0)
                return false;
            Entry item = Lookup (accelPath);
            item.Key = accelKey;
            item.Mods = accelKey == 0 ? 0 : accelMods;
            Changed?.Invoke (null, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Declares a default without raising Changed. A new path gets it as both default and
        /// current binding. An existing path only has a still-empty default filled in. Example:
        /// Load read Ctrl+S for path P first, so Key=S and Std=0 and Changed is true. AddEntry(P,
        /// F2) then sets the default to F2 and keeps Ctrl+S.
        /// </summary>
        public static void AddEntry (string accelPath, uint accelKey, Gdk.ModifierType accelMods)
        {
            if (accelKey == 0)
                accelMods = 0;
            Entry existing;
            if (map.TryGetValue (accelPath, out existing)) {
                if (existing.StdKey == 0 && existing.StdMods == 0 && accelKey != 0) {
                    bool changed = existing.Changed;
                    existing.StdKey = accelKey;
                    existing.StdMods = accelMods;
                    if (!changed) {
                        existing.Key = accelKey;
                        existing.Mods = accelMods;
                    }
                }
                return;
            }
            map [accelPath] = new Entry { Key = accelKey, Mods = accelMods, StdKey = accelKey, StdMods = accelMods };
        }

        /// <summary>
        /// Reports only that the path is present; a found entry may still have key 0, which callers
        /// must check, as AccelGroup.Rebuild does.
        /// </summary>
        public static bool LookupEntry (string accelPath, out AccelKey key)
        {
            Entry entry;
            if (map.TryGetValue (accelPath, out entry)) {
                key = new AccelKey ((Gdk.Key)entry.Key, entry.Mods, AccelFlags.Visible);
                return true;
            }
            key = AccelKey.Zero;
            return false;
        }

        public static void Foreach (IntPtr data, AccelMapForeach func)
        {
            // Iterates a snapshot so the callback can add entries without breaking enumeration.
            foreach (var item in map.ToArray ())
                func (data, item.Key, item.Value.Key, item.Value.Mods, item.Value.Changed);
        }

        /// <summary>
        /// On OSX, old Alt and Mod1 become Meta and Mod5 becomes Alt. The § placeholder keeps the
        /// Alt produced from Mod5 from being turned into Meta. Elsewhere Mod1 becomes Alt. Leftover
        /// Mod2–Mod5 are removed, so "&lt;Mod2&gt;&lt;Control&gt;q" becomes "&lt;Control&gt;q".
        /// </summary>
        private static string TranslateLegacy (string accel)
        {
            if (PlatformHelper.Platform == PlatformTypes.OSX) {
                accel = accel.Replace ("<Alt>", "<§Cmd>").Replace ("<Mod1>", "<§Cmd>");
                accel = accel.Replace ("<Mod5>", "<Alt>");
                accel = accel.Replace ("<§Cmd>", "<Meta>");
            } else {
                accel = accel.Replace ("<Mod1>", "<Alt>");
            }
            return Regex.Replace (accel, "<Mod[2-5]>", string.Empty);
        }
    }
}
