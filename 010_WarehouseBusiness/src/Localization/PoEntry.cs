using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Localization
{
    /// <summary>
    /// A single translatable message.
    ///
    /// This is the form a .po file is actually made of, so both the reader
    /// (compiling .po to .mo) and the writer (writing new strings into
    /// .po) work with the same type rather than passing positional
    /// parameters around.
    /// </summary>
    public sealed class PoEntry
    {
        /// <summary>
        /// gettext separates context and id with EOT (0x04) in the binary
        /// format. Held here as one key so a context merely qualifies the
        /// lookup.
        /// </summary>
        public const char ContextSeparator = '\u0004';

        public string MsgId { get; set; } = string.Empty;

        /// <summary>
        /// For plural forms only. Null on a singular entry.
        /// </summary>
        public string MsgIdPlural { get; set; }

        public string MsgStr { get; set; } = string.Empty;

        /// <summary>
        /// Plural translations, indexed by the form the plural formula
        /// selects. A singular entry has none.
        /// </summary>
        public List<string> PluralStrs { get; set; }

        public string Context { get; set; }

        /// <summary>
        /// Source locations, carried through untouched.
        /// </summary>
        public List<string> References { get; } = new List<string>();

        public List<string> Flags { get; } = new List<string>();

        /// <summary>
        /// An obsolete entry remains in the .po as a comment and takes
        /// part in no lookups.
        /// </summary>
        public bool Obsolete { get; set; }

        /// <summary>
        /// Comments carried through a refresh unchanged. Keeping these
        /// typed rather than keeping raw lines is what lets a merged .po
        /// be reserialized without drift — translators add notes there.
        /// </summary>
        public List<string> TranslatorComments { get; } = new List<string>();
        public List<string> ExtractedComments { get; } = new List<string>();

        /// <summary>
        /// Lines that preceded a #~ marker on its entry, preserved
        /// verbatim.
        /// </summary>
        public List<string> PreviousLines { get; } = new List<string>();

        /// <summary>
        /// Only the entry with an empty msgid and no context is the header; an empty msgid that has
        /// a context is a normal message.
        /// </summary>
        public bool IsHeader => Context == null && MsgId.Length == 0;

        /// <summary>
        /// Flags are matched exactly, so only the literal "fuzzy" marks an entry as fuzzy and
        /// excludes it from the .mo.
        /// </summary>
        public bool IsFuzzy => Flags.Contains("fuzzy");

        public bool IsPlural => MsgIdPlural != null;

        /// <summary>
        /// The key used for lookups, matching what gettext itself uses:
        /// context and id joined by EOT.
        /// </summary>
        public string Key => MakeKey(Context, MsgId);

        public static string MakeKey(string context, string msgId)
            => context == null ? msgId : context + ContextSeparator + msgId;

        /// <summary>
        /// Inverse of MakeKey — context and id split at the EOT: the same
        /// text may be translated differently per context, so the key
        /// cannot be msgid alone.
        /// </summary>
        public static void SplitKey(string key, out string context, out string msgId)
        {
            // The split is at the first EOT, so an id that itself holds EOT keeps everything after
            // the first one as part of msgId.
            int eot = key.IndexOf(ContextSeparator);

            if (eot < 0)
            {
                context = null;
                msgId = key;
                return;
            }

            context = key.Substring(0, eot);
            msgId = key.Substring(eot + 1);
        }

        /// <summary>
        /// A deep copy.
        /// </summary>
        public PoEntry Clone()
        {
            // PluralStrs is copied into a new list, or stays null on a singular entry, so editing
            // the copy's forms leaves the original alone.
            var copy = new PoEntry
            {
                Context = Context,
                MsgId = MsgId,
                MsgStr = MsgStr,
                MsgIdPlural = MsgIdPlural,
                PluralStrs = PluralStrs?.ToList(),
                Obsolete = Obsolete
            };

            // The list properties are get-only, so they are filled with AddRange instead of being
            // assigned in the initializer.
            copy.References.AddRange(References);
            copy.Flags.AddRange(Flags);
            copy.TranslatorComments.AddRange(TranslatorComments);
            copy.ExtractedComments.AddRange(ExtractedComments);
            copy.PreviousLines.AddRange(PreviousLines);

            return copy;
        }

        public override string ToString()
        {
            return Context == null ? MsgId : "[" + Context + "] " + MsgId;
        }
    }
}
