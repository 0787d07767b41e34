using Gdk;

namespace Gtk {
    /// <summary>GTK 4 no longer ships an AccelKey; this compatibility record
    /// preserves the legacy GTK 2 struct used by existing POS source.</summary>
    public struct AccelKey {
        public Key Key;
        public ModifierType AccelMods;
        public AccelFlags AccelFlags;

        /// <summary>
        /// Value for lookups that find no entry: key, modifiers and flags all zero.
        /// </summary>
        public static readonly AccelKey Zero = new AccelKey (0, 0, 0);
        public AccelKey (Key key, ModifierType mods, AccelFlags flags) { Key = key; AccelMods = mods; AccelFlags = flags; }
    }
}
