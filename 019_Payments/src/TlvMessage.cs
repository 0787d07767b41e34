/*
 * Keeps an ordered list of tagged entries and converts it to and from bytes laid out as tag, '=',
 * value, CR LF; ToBytes also puts a 2-byte big-endian total length in front. Create seeds the
 * identification entries, IsValid checks them on a parsed message, and Build copies them, plus a
 * type entry, into a new message. The tag name decides how a value is encoded: ASCII text, raw
 * bytes, a 2-byte length followed by bytes, or fixed 20-byte items separated by semicolons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed class TlvMessage
{
    /// <summary>
    /// Public and mutable; Build can put null entries in this list, and ToBytes skips them.
    /// </summary>
    public List<TlvEntry> Entries;

    /// <summary>
    /// Private, so instances come only from Create, Build and TryParse.
    /// </summary>
    private TlvMessage() => Entries = new List<TlvEntry>();

    /// <summary>
    /// Requires four entries: the first must equal a fixed expected value, and the next two must
    /// not equal the empty string. The last must parse as an integer of at least 200, so "199" or
    /// "abc" fails and "200" passes. A missing entry fails without throwing, because the is pattern
    /// rejects null.
    /// </summary>
    public bool IsValid()
    {
        int appVersionNum = 0;

        if (!(Find(ResourceStrings.GetLocalizedString(1533599358)) is TlvEntry tagJCCVersion) || tagJCCVersion.Value != ResourceStrings.GetLocalizedString(1533599309))
        {
            return false;
        }
        if (!(Find(ResourceStrings.GetLocalizedString(1533599303)) is TlvEntry tagAppBuildId) || tagAppBuildId.Value == string.Empty)
        {
            return false;
        }
        if (!(Find(ResourceStrings.GetLocalizedString(1533599316)) is TlvEntry tagAppVersion) || tagAppVersion.Value == string.Empty)
        {
            return false;
        }
        if (!(Find(ResourceStrings.GetLocalizedString(1533599278)) is TlvEntry tagAppId))
        {
            return false;
        }

        if (!int.TryParse(tagAppId.Value, out appVersionNum))
        {
            return false;
        }

        if (appVersionNum < 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shares five entries found on this message, in a fixed order, and adds a type entry holding
    /// type's decimal text; any entry missing here is added as null and skipped by ToBytes.
    /// </summary>
    public TlvMessage Build(int type)
    {
        var newdata = new TlvMessage();
        newdata.Add(Find(ResourceStrings.GetLocalizedString(1533599358)));
        newdata.Add(Find(ResourceStrings.GetLocalizedString(1533599278)));
        newdata.Add(Find(ResourceStrings.GetLocalizedString(1533599303)));
        newdata.Add(Find(ResourceStrings.GetLocalizedString(1533599316)));
        newdata.Add(ResourceStrings.GetLocalizedString(1533599292), type.ToString());
        newdata.Add(Find(ResourceStrings.GetLocalizedString(1533599281)));
        return newdata;
    }

    /// <summary>
    /// The first two entries carry fixed values and the fourth a new random GUID, so each created
    /// message differs; appIdPassVar goes into the third entry unchecked.
    /// </summary>
    public static TlvMessage Create(string appIdPassVar)
    {
        TlvMessage device = new TlvMessage();
        device.Entries.Add(new TlvEntry(ResourceStrings.GetLocalizedString(1533599358), ResourceStrings.GetLocalizedString(1533599309)));     // fixed string
        device.Entries.Add(new TlvEntry(ResourceStrings.GetLocalizedString(1533599278), ResourceStrings.GetLocalizedString(1533599237)));     // fixed string
        device.Entries.Add(new TlvEntry(ResourceStrings.GetLocalizedString(1533599303), appIdPassVar));
        device.Entries.Add(new TlvEntry(ResourceStrings.GetLocalizedString(1533599316), Guid.NewGuid().ToString()));
        return device;
    }

    /// <summary>
    /// Bytes 0 and 1 are reserved and overwritten at the end with the whole array's length, high
    /// byte first; a 300-byte result gets 1 and 44.
    /// </summary>
    public byte[] ToBytes()
    {
        var data = new List<byte>();

        // placeholder - bytes 0-1 contain length of encoded data
        data.Add(0);
        data.Add(0);

        // include all filled tag details
        for (int tagsIdx = 0; tagsIdx < Entries.Count; tagsIdx++)
        {
            if (Entries[tagsIdx] != null)
            {
                string tagName = Entries[tagsIdx].Tag;
                // These five tags write their raw Data bytes after '=' with no length prefix;
                // Value is ignored for them.
                if (tagName == ResourceStrings.GetLocalizedString(1533599263)
                    || tagName == ResourceStrings.GetLocalizedString(1533599723)
                    || tagName == ResourceStrings.GetLocalizedString(1533599729)
                    || tagName == ResourceStrings.GetLocalizedString(1533599683)
                    || tagName == ResourceStrings.GetLocalizedString(1533599703))
                {
                    data.AddRange(Encoding.ASCII.GetBytes(Entries[tagsIdx].Tag));
                    data.Add((byte)'='); // separator between id and value
                    data.AddRange(Entries[tagsIdx].Data);
                    data.Add(0x0D); // CR
                    data.Add(0x0A); // LF
                }
                else if (tagName == ResourceStrings.GetLocalizedString(1533599648))
                {
                    data.AddRange(Encoding.ASCII.GetBytes(Entries[tagsIdx].Tag));
                    data.Add((byte)'='); // separator between id and value
                    data.Add((byte)(Entries[tagsIdx].Length / 256));
                    data.Add((byte)(Entries[tagsIdx].Length % 256));
                    data.AddRange(Entries[tagsIdx].Data);
                    data.Add(0x0D); // CR
                    data.Add(0x0A); // LF
                }
                else
                {
                    // Every other tag writes Value through Encoding.ASCII, which replaces
                    // characters outside ASCII with '?'.
                    data.AddRange(Encoding.ASCII.GetBytes(Entries[tagsIdx].Tag));
                    data.Add((byte)'='); // separator between id and value
                    data.AddRange(Encoding.ASCII.GetBytes(Entries[tagsIdx].Value));
                    data.Add(0x0D); // CR
                    data.Add(0x0A); // LF
                }
            }
        }

        // Computed after the loop, so the length includes the two prefix bytes.
        data[0] = (byte)(data.Count / 256);    // MSB encoded length
        data[1] = (byte)(data.Count % 256);    // LSB encoded length

        return data.ToArray();
    }

    /// <summary>
    /// Reads from index 0 and expects no length prefix. It returns false at the first malformed
    /// entry, leaving outData null; on success every entry is kept in wire order, and empty input
    /// gives a message with no entries. The first byte of each entry is always taken as part of the
    /// tag, even if it is '='.
    /// </summary>
    public static bool TryParse(byte[] data, out TlvMessage outData)
    {
        outData = null;
        var temp = new TlvMessage();

        // read TLVList data
        int idx = 0, valueOffset = 0, valueLength = 0;
        while (idx < data.Length)
        {
            var tag = new TlvEntry();

            valueOffset = idx;
            idx++;
            while (idx < data.Length && data[idx] != '=')
            {
                // Extract Tag
                idx++;
            }
            // Reaching the end before '=' means the last entry is incomplete.
            if (idx >= data.Length)
            {
                // Tag[=]Length[Value] format error
                return false;
            }
            tag.Tag = Encoding.ASCII.GetString(data, valueOffset, idx - valueOffset);
            idx++;

            // determine how to parse the Length and Value field depending on defined Tag type
            string tagName = tag.Tag;
            // These two tags have a 2-byte big-endian length, that many bytes, then CR LF; bytes
            // 0x00 0x03 'a' 'b' 'c' CR LF give a 3-byte Data. The bounds check also requires room
            // for the CR LF.
            if (tagName == ResourceStrings.GetLocalizedString(1533599648)
                || tagName == ResourceStrings.GetLocalizedString(1533599675))
            {
                if (idx + 2 >= data.Length)
                {
                    return false;
                }
                // Length 2 byte format
                valueLength = (data[idx] << 8) + data[idx + 1];
                valueOffset = idx + 2;
                if (valueOffset + valueLength + 2 > data.Length)
                {
                    return false;
                }
                idx = valueOffset + valueLength;
                if (data[idx] != 0x0D || data[idx + 1] != 0x0A)
                {
                    // missing CRLF
                    return false;
                }
                idx += 2;
                tag.Length = valueLength;
                tag.Data = new byte[valueLength];
                Array.Copy(data, valueOffset, tag.Data, 0, valueLength);
            }
            else if (tagName == ResourceStrings.GetLocalizedString(1533599263)
                || tagName == ResourceStrings.GetLocalizedString(1533599723)
                || tagName == ResourceStrings.GetLocalizedString(1533599683))
            {
                valueOffset = idx;
                do
                {
                    if (data[idx] == 0x0D && data[idx + 1] == 0x0A)
                    {
                        break;
                    }
                    idx = idx + 20;
                    if (idx >= data.Length)
                    {
                        // CRLF Expected
                        return false;
                    }
                    if (data[idx] != ';')
                    {
                        // semicolon Expected
                        return false;
                    }
                    idx++;
                } while (idx < data.Length);

                if (idx >= data.Length)
                {
                    // CRLF Expected
                    return false;
                }
                valueLength = idx - valueOffset;
                idx += 2; // skip CRLF
                if (valueLength > 0)
                {
                    tag.Length = valueLength;
                    tag.Data = new byte[valueLength];
                    Array.Copy(data, valueOffset, tag.Data, 0, valueLength);
                }
            }
            else if (tagName == ResourceStrings.GetLocalizedString(1533599729))
            {
                valueOffset = idx;
                idx = idx + 20;
                if (idx >= data.Length)
                {
                    // CRLF Expected
                    return false;
                }
                if (data[idx] != 0x0D || data[idx + 1] != 0x0A)
                {
                    // CRLF Expected
                    return false;
                }
                valueLength = idx - valueOffset;
                idx += 2; // skip CRLF
                tag.Length = valueLength;
                tag.Data = new byte[valueLength];
                Array.Copy(data, valueOffset, tag.Data, 0, valueLength);
            }
            else
            {
                valueOffset = idx;
                while (idx < data.Length - 1 && !(data[idx] == 0x0D && data[idx + 1] == 0x0A))
                {
                    idx++;
                }
                if (idx >= data.Length - 1)
                {
                    // CRLF Expected
                    return false;
                }
                tag.Value = Encoding.ASCII.GetString(data, valueOffset, idx - valueOffset);
                idx += 2; // skip CRLF
            }
            temp.Entries.Add(tag);
        }
        outData = temp;
        return true; // formatted successfully               
    }

    /// <summary>
    /// Null or empty text is dropped rather than stored, so Find later returns null for that tag.
    /// </summary>
    public void Add(string tagName, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        Entries.Add(new TlvEntry(tagName, value));
    }

    /// <summary>
    /// Drops null or empty byte arrays in the same way.
    /// </summary>
    public void Add(string tagName, byte[] value)
    {
        if (value == null || value.Length == 0)
        {
            return;
        }
        Entries.Add(new TlvEntry(tagName, value));
    }

    /// <summary>
    /// Adds the entry as given, including null.
    /// </summary>
    public void Add(TlvEntry tag)
    {
        Entries.Add(tag);
    }

    /// <summary>
    /// Returns the first entry whose tag is exactly equal, compared ordinally and case-sensitively,
    /// or null if there is none; a later duplicate is never returned.
    /// </summary>
    public TlvEntry Find(string key)
    {
        return Entries.FirstOrDefault(tag => tag.Tag == key);
    }
    /// <summary>
    /// One tag with either a text Value or binary Data plus Length; which of them applies depends
    /// on the tag rules in ToBytes and TryParse.
    /// </summary>
    public sealed class TlvEntry
    {
        public string Tag;
        public string Value;
        public int Length;
        public byte[] Data;

        public TlvEntry()
        {

        }

        public TlvEntry(string tagName, string tagValue)
        {
            Tag = tagName;
            Value = tagValue;
        }

        public TlvEntry(string tagName, byte[] tagValue)
        {
            Tag = tagName;
            Data = tagValue;
            // Length is taken from the array here, so a null array throws NullReferenceException.
            Length = tagValue.Length;
        }
    }
}
