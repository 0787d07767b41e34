/*
 * Load scans a folder for .ttf and .otf files, reads each file's family name from its own name
 * table, registers the file with Pango's font map, and records the family if registration succeeds
 * or the family is already available. The recorded families then pick the Georgian font and extend
 * the GTK default font name, and WithFallback, FromString and CssFallback append the missing ones
 * to other font lists. These helpers return their input unchanged until Load has recorded a
 * family. Every message goes to stderr and to an in-memory log, which is written to ExtraFonts.log
 * at each exit of Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Warehouse.Component;

// Registers the bundled font files with Pango's font map and keeps their family
// names, read from the files themselves, as fallbacks for the application's fonts.
public static class ExtraFonts
{
    public static IReadOnlyList<string> Families => families;

    private static readonly List<string> families = new List<string>();

    /// <summary>
    /// Leading comma so the result can be appended to an existing CSS font-family list, e.g.
    /// families A and B give `, "A", "B"`; empty when nothing loaded.
    /// </summary>
    public static string CssFallback => families.Count == 0
        ? string.Empty
        : ", " + string.Join(", ", families.Select(f => "\"" + f + "\""));

    /// <summary>
    /// Never cleared, so each WriteLog rewrites the file with every line logged so far, across
    /// repeated Load calls.
    /// </summary>
    private static readonly StringBuilder log = new StringBuilder();

    public static void Load(string folder)
    {
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
        {
            Log("ExtraFonts: no fonts folder " + folder);
            WriteLog();
            return;
        }

        Pango.FontMap fontMap;
        // The font map comes from a throwaway label's context; any exception here is logged and
        // ends Load.
        try { fontMap = new Gtk.Label().PangoContext.FontMap; }
        catch (Exception e) { Log("ExtraFonts: no font map: " + e.Message); WriteLog(); return; }
        if (fontMap == null)
        {
            Log("ExtraFonts: no font map");
            WriteLog();
            return;
        }

        // The ordinal sort makes the order of families, and so which Georgian family wins,
        // independent of the directory listing order.
        var files = Directory.GetFiles(folder, "*.ttf")
            .Concat(Directory.GetFiles(folder, "*.otf"))
            .OrderBy(f => f, StringComparer.Ordinal)
            .ToArray();

        foreach (var f in files)
        {
            // The font's own family name, not the file name, is what lookups use —
            // read it up front.
            string familyName = ReadFamilyName(f);

            // A false return or an exception both leave added false, so the already-installed
            // check below still gets a chance.
            bool added = false;
            try
            {
                added = fontMap.AddFontFile(f);
                if (!added)
                    Log("ExtraFonts: Pango did not load " + f);
            }
            catch (Exception e) { Log("ExtraFonts: " + f + ": " + e.Message); }

            // The font may already be installed under the same family name; then
            // AddFontFile adds nothing, but the family is still usable.
            if (!added && !string.IsNullOrEmpty(familyName) && IsAvailable(fontMap, familyName))
            {
                Log("ExtraFonts: " + familyName + " is already installed");
                added = true;
            }

            // Several files of one family, such as regular and bold, record the family once; a
            // file whose name could not be read is never recorded.
            if (added && !string.IsNullOrEmpty(familyName) && !families.Contains(familyName))
                families.Add(familyName);
        }

        // The first Georgian family becomes the application's Georgian font.
        foreach (var family in families)
            if (family.IndexOf("Georgian", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Matching is a case-insensitive substring test; with no match the existing value
                // is left untouched.
                Warehouse.Data.DataHelper.AppGeorgianFontFamily = family;
                break;
            }

        // Append the loaded families to the default font so widget text falls back to them.
        if (families.Count > 0)
            AppendToDefaultFont();

        Log("ExtraFonts: loaded [" + string.Join(", ", families) + "] from " + folder);
        WriteLog();
    }

    private static void Log(string line)
    {
        Console.Error.WriteLine(line);
        log.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line);
    }

    private static void WriteLog()
    {
        try
        {
            string folder = Warehouse.Data.StoragePaths.UserAppDataFolder;
            if (string.IsNullOrEmpty(folder)) return;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ExtraFonts.log"), log.ToString());
        }
        catch (Exception e) { Console.Error.WriteLine("ExtraFonts: log: " + e.Message); }
    }

    /// <summary>
    /// Example: families [Noto Georgian, DejaVu Sans] and "\"DejaVu Sans\", Sans" give present
    /// {DejaVu Sans, Sans} after stripping quotes, so the result is the input plus ",Noto
    /// Georgian". The input text is kept verbatim.
    /// </summary>
    public static string WithFallback(string familyList)
    {
        if (families.Count == 0) return familyList;
        if (string.IsNullOrEmpty(familyList))
            return string.Join(",", families);

        var present = new HashSet<string>(
            familyList.Split(',').Select(f => f.Trim().Trim('"', '\'')),
            StringComparer.OrdinalIgnoreCase);

        var missing = families.Where(f => !present.Contains(f)).ToList();
        return missing.Count == 0 ? familyList : familyList + "," + string.Join(",", missing);
    }

    private static void AppendToDefaultFont()
    {
        try
        {
            var settings = Gtk.Settings.Default;
            if (settings == null) return;
            string current = settings.GtkFontName;
            var desc = Pango.FontDescription.FromString(
                string.IsNullOrEmpty(current) ? "Sans 10" : current);
            string family = WithFallback(desc.Family);
            // Returns early when nothing was appended, so the setting is not rewritten and nothing
            // is logged.
            if (family == desc.Family) return;
            desc.Family = family;
            settings.GtkFontName = desc.ToString();
            Log("ExtraFonts: default font " + current + " -> " + settings.GtkFontName);
        }
        catch (Exception e) { Log("ExtraFonts: default font: " + e.Message); }
    }

    private static bool IsAvailable(Pango.FontMap fontMap, string family)
    {
        try { return fontMap.GetFamily(family) != null; }
        catch (Exception e) { Log("ExtraFonts: family " + family + ": " + e.Message); return false; }
    }

    public static Pango.FontDescription FromString(string description)
    {
        var desc = Pango.FontDescription.FromString(description);
        // A description without a family is returned as parsed, so it is not given the fallback
        // list.
        if (families.Count > 0 && desc != null && !string.IsNullOrEmpty(desc.Family))
        {
            string family = WithFallback(desc.Family);
            if (family != desc.Family)
                desc.Family = family;
        }
        return desc;
    }

    // ---------------------------------------------------------------
    // The TrueType name table, just enough of it: the Windows platform family name,
    // preferring the typographic family (id 16) over the family (id 1) and
    // US English entries over others.
    // ---------------------------------------------------------------
    private static string ReadFamilyName(string file)
    {
        try
        {
            var data = File.ReadAllBytes(file);
            // The header's table count is at byte 4 and the 16-byte table directory records (tag,
            // checksum, offset, length) start at byte 12.
            int numTables = U16(data, 4);
            for (int t = 0; t < numTables; t++)
            {
                int dir = 12 + t * 16;
                if (Encoding.ASCII.GetString(data, dir, 4) != "name") continue;

                int offset = (int)U32(data, dir + 8);
                // The name table header holds the record count at +2 and the string storage offset
                // at +4, with 12-byte records from +6.
                int count = U16(data, offset + 2);
                int strings = offset + U16(data, offset + 4);
                // Slot 1 holds name id 16, slot 0 name id 1; win keeps US English entries.
                var win = new string[2];
                var other = new string[2];
                for (int i = 0; i < count; i++)
                {
                    int rec = offset + 6 + i * 12;
                    int platform = U16(data, rec);
                    int language = U16(data, rec + 4);
                    int nameId = U16(data, rec + 6);
                    int length = U16(data, rec + 8);
                    int start = strings + U16(data, rec + 10);
                    // Reads past the array end throw and are caught below, giving null.
                    if (nameId != 1 && nameId != 16) continue;

                    if (platform == 3)
                    {
                        int slot = nameId == 16 ? 1 : 0;
                        // Platform 3 strings are UTF-16 big-endian, hence BigEndianUnicode; other
                        // platforms are ignored.
                        string name = Encoding.BigEndianUnicode.GetString(data, start, length);
                        // Example: id 1 in language 0x407 "X", then 0x409 "Y" gives win[0] "Y" and
                        // other[0] "X", so "Y" is returned if no id 16 exists.
                        if (language == 0x409 && win[slot] == null) win[slot] = name;
                        if (other[slot] == null) other[slot] = name;
                    }
                }
                // Only the first name table is examined; a file with none falls through to null.
                return win[1] ?? other[1] ?? win[0] ?? other[0];
            }
        }
        catch (Exception e) { Log("ExtraFonts: name of " + file + ": " + e.Message); }
        return null;
    }

    /// <summary>
    /// Big-endian reads, as all sfnt fields are stored most significant byte first.
    /// </summary>
    private static int U16(byte[] d, int i) { return (d[i] << 8) | d[i + 1]; }
    private static uint U32(byte[] d, int i) { return ((uint)d[i] << 24) | ((uint)d[i + 1] << 16) | ((uint)d[i + 2] << 8) | d[i + 3]; }
}
