using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Warehouse.Business.Localization
{
    /// <summary>
    /// Serializes entries to a binary .mo — the reverse of
    /// <see cref="MoReader"/>.
    ///
    /// A .mo is what the runtime actually reads; the .po is the
    /// human-readable master that this turns into. Keeping the compiled
    /// files regenerable means translators only ever work with .po.
    ///
    /// Entries and their translations are laid out in the same (sorted)
    /// order rather than separately indexed, so each index table is just
    /// a pair of parallel arrays. Hashing table omitted: the runtime
    /// falls back to binary search, which needs sorted offsets and
    /// nothing else.
    /// </summary>
    public static class MoWriter
    {
        private const uint Magic = 0x950412DE;

        /// <summary>
        /// Writes the catalogue to path, replacing whatever is there.
        /// Writes to a sibling file first and swaps it in, so a process
        /// reading the old .mo during compilation never sees a partial
        /// write.
        /// </summary>
        public static void Write(string path, IEnumerable<PoEntry> entries)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            // The temp file sits next to the target, so the Move below stays within one directory
            // and replaces the old file in a single step.
            var temporary = path + ".tmp";
            using (var stream = File.Create(temporary))
            {
                Write(stream, entries);
            }
            // An existing .mo is replaced in one step; a first catalogue is moved in place.
            if (File.Exists(path))
                File.Replace(temporary, path, null);
            else
                File.Move(temporary, path);
        }

        public static void Write(Stream stream, IEnumerable<PoEntry> entries)
        {
            var pairs = new List<KeyValuePair<byte[], byte[]>>();

            foreach (var entry in entries)
            {
                // Obsolete and fuzzy entries are not usable at runtime.
                if (entry.Obsolete || entry.IsFuzzy)
                    continue;

                string original;
                string translated;

                if (entry.IsPlural)
                {
                    // An empty plural translation is not an answer: no
                    // translation is not an empty translation, so it is
                    // left out of the .mo.
                    if (entry.PluralStrs == null || entry.PluralStrs.Count == 0 ||
                        entry.PluralStrs[0].Length == 0)
                        continue;

                    // gettext stores a plural's id and plural id as one key with a NUL between
                    // them, and its forms NUL-separated in the same way.
                    original = entry.MsgId + '\0' + entry.MsgIdPlural;
                    translated = string.Join("\0", entry.PluralStrs);
                }
                else
                {
                    // A singular entry with an empty msgstr counts as untranslated and is left
                    // out. The header's msgid is empty, but it is kept when its msgstr is not.
                    if (entry.MsgStr.Length == 0)
                        continue;

                    original = entry.MsgId;
                    translated = entry.MsgStr;
                }

                // The context goes in front, joined by EOT, matching PoEntry.MakeKey so keys built
                // either way agree.
                if (entry.Context != null)
                    original = entry.Context + '\u0004' + original;

                pairs.Add(new KeyValuePair<byte[], byte[]>(
                    Encoding.UTF8.GetBytes(original),
                    Encoding.UTF8.GetBytes(translated)));
            }

            // By the original string's bytes, ordinally — the runtime
            // binary-searches whatever offsets we write, so they must
            // be sorted consistently or lookups miss.
            pairs.Sort((a, b) => CompareBytes(a.Key, b.Key));

            // Header is seven 32-bit words; each table entry is a length and an offset of 4 bytes
            // each. Example: 3 pairs put translations at 52 and strings at 76.
            uint count = (uint)pairs.Count;
            const uint headerSize = 7 * 4;

            uint originals = headerSize;
            uint translations = originals + 8 * count;
            uint strings = translations + 8 * count;

            // Offsets are known exactly here, so they are written in
            // place rather than computed again during the copy.
            uint cursor = strings;
            var originalOffsets = new uint[count];
            var translatedOffsets = new uint[count];

            for (int i = 0; i < count; i++)
            {
                originalOffsets[i] = cursor;
                // Plus one for the NUL terminator, which the written length leaves out.
                cursor += (uint)(pairs[i].Key.Length + 1);
            }
            for (int i = 0; i < count; i++)
            {
                translatedOffsets[i] = cursor;
                cursor += (uint)(pairs[i].Value.Length + 1);
            }

            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(Magic);
                writer.Write(0u);            // revision
                writer.Write(count);         // nstrings
                writer.Write(originals);     // orig_tab_offset
                writer.Write(translations);  // trans_tab_offset
                writer.Write(0u);            // hash_tab_size — none
                // With a hash size of zero this offset is unused; it points at the string area
                // where the table would otherwise begin.
                writer.Write(strings);       // hash_tab_offset — none

                for (int i = 0; i < count; i++)
                {
                    writer.Write((uint)pairs[i].Key.Length);
                    writer.Write(originalOffsets[i]);
                }
                for (int i = 0; i < count; i++)
                {
                    writer.Write((uint)pairs[i].Value.Length);
                    writer.Write(translatedOffsets[i]);
                }

                foreach (var pair in pairs)
                {
                    writer.Write(pair.Key);
                    writer.Write((byte)0);
                }
                foreach (var pair in pairs)
                {
                    writer.Write(pair.Value);
                    writer.Write((byte)0);
                }
            }
        }

        /// <summary>
        /// Bytewise, with the shorter sorting first on a common prefix.
        /// Not string ordering: the reader never decodes before comparing,
        /// and gettext requires exactly this order.
        /// </summary>
        private static int CompareBytes(byte[] a, byte[] b)
        {
            int length = Math.Min(a.Length, b.Length);

            for (int i = 0; i < length; i++)
            {
                // Bytes are unsigned, so UTF-8 multibyte sequences sort after ASCII, the same as
                // an unsigned memcmp.
                int difference = a[i] - b[i];
                if (difference != 0)
                    return difference;
            }

            // Example: "ab" sorts before "abc" because the shorter one comes first once the common
            // prefix is equal.
            return a.Length - b.Length;
        }
    }
}
