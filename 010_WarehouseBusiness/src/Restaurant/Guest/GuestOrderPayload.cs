using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Warehouse.Business.Entities;
using Warehouse.Business.Restaurant.Combo;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>
    /// What a guest asked for: the lines they picked, at the prices that were on screen. Stored as JSON in
    /// the request row, so the table stays one generic queue while each kind keeps its own shape. Prices sit
    /// with the lines so the waiter can review and, after the cook marks, fiscalise with these totals exactly
    /// (the web already told the guest what they would pay; the waiter confirms before IVA).
    /// </summary>
    public sealed class GuestOrderPayload
    {
        /// <summary>
        /// Caps that Validate enforces on a raw submission; a stored payload read back by FromJson
        /// is not re-checked against them.
        /// </summary>
        public const int MaxLines = 30;
        public const int MaxQuantity = 20;
        public const int MaxNoteLength = 120;

        public List<GuestOrderLine> Lines { get; set; } = new List<GuestOrderLine>();

        public string ToJson()
        {
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Returns null for blank text, malformed JSON, or a payload with no lines, so callers
        /// treat all three as "no order".
        /// </summary>
        public static GuestOrderPayload FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                GuestOrderPayload p = JsonSerializer.Deserialize<GuestOrderPayload>(json);
                if (p == null || p.Lines == null || p.Lines.Count == 0) return null;
                foreach (GuestOrderLine l in p.Lines)
                {
                    // Missing fields come back as null from JSON; defaulting them here lets
                    // readers of a stored line skip null checks.
                    l.ItemName ??= string.Empty;
                    l.Note ??= string.Empty;
                    l.Modifiers ??= new List<string>();
                    l.ComboOptions ??= new List<long>();
                    l.Components ??= new List<string>();
                }
                return p;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks a raw submission from a device: at least one line, few enough, every item on the menu, a
        /// sensible quantity, and nothing the item does not offer. Prices are taken from the menu and the combo
        /// quote, never from the submission. Returns null and fills <paramref name="error"/> when it is not valid.
        /// </summary>
        public static GuestOrderPayload Validate(IEnumerable<GuestOrderLineInput> input, GuestMenu menu, out string error)
        {
            error = null;
            // Null entries are dropped before counting, so a list of only nulls is refused as
            // "nothing to order".
            List<GuestOrderLineInput> lines = (input ?? Enumerable.Empty<GuestOrderLineInput>()).Where(l => l != null).ToList();
            if (lines.Count == 0) { error = Translator.GetString("Nothing to order."); return null; }
            // The line count is checked before any menu lookup, so an oversized submission costs
            // no per-line work.
            if (lines.Count > MaxLines) { error = Translator.GetString("Too many lines in one order."); return null; }

            GuestOrderPayload payload = new GuestOrderPayload();
            foreach (GuestOrderLineInput line in lines)
            {
                GuestMenuItem item = menu?.Find(line.ItemId);
                if (item == null) { error = Translator.GetString("An item is no longer on the menu."); return null; }
                // Quantity must fall in 1..MaxQuantity; zero and negatives are refused, not
                // skipped.
                if (line.Quantity < 1 || line.Quantity > MaxQuantity) { error = Translator.GetString("Invalid quantity."); return null; }

                // A modifier counts only if the menu still offers it for this group.
                List<string> modifiers = new List<string>();
                foreach (string requested in line.Modifiers ?? Array.Empty<string>())
                {
                    // Blank modifier names are ignored rather than refused.
                    string name = (requested ?? string.Empty).Trim();
                    if (name.Length == 0) continue;
                    RestaurantModifier known = (menu.Modifiers ?? new List<RestaurantModifier>())
                        .FirstOrDefault(m => m != null && string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
                    // An unknown modifier, or one that does not apply to the item's group, rejects
                    // the whole order rather than being dropped.
                    if (known == null || !RestaurantModifiers.Applies(known, item.GroupCode))
                    {
                        error = Translator.GetString("Invalid modifier.");
                        return null;
                    }
                    // The menu's spelling is stored, and a modifier asked for twice in any casing
                    // is kept once.
                    if (!modifiers.Contains(known.Name, StringComparer.Ordinal)) modifiers.Add(known.Name);
                }

                // Name and price come from the menu item, so a tampered submission cannot change
                // what is charged.
                GuestOrderLine orderLine = new GuestOrderLine
                {
                    ItemId = item.Id,
                    ItemName = item.Name,
                    Quantity = line.Quantity,
                    Price = item.Price,
                    Modifiers = modifiers,
                    Note = RestaurantNote.Clean(line.Note, MaxNoteLength)
                };

                long[] requestedOptions = line.ComboOptions ?? Array.Empty<long>();
                if (item.IsCombo)
                {
                    // An option sold out since the guest looked means the order is refused here.
                    ComboDefinition definition = ComboDefinition.Cache.Get(item.Id);
                    ComboSelection selection = ComboSelection.FromOptionIds(item.Id, requestedOptions);
                    string reason = null;
                    // Sold-out status is read now, not when the guest looked, so an option that
                    // sold out in between refuses the order.
                    if (definition == null || !ComboService.Validate(definition, selection, SoldOutList.Get(), out reason))
                    {
                        // A refusal from the combo check keeps its own reason; only a missing
                        // definition falls back to the generic message.
                        error = reason ?? Translator.GetString("This item is not a combo any more.");
                        return null;
                    }
                    ComboQuote quote = ComboService.Quote(definition, selection, menu.PriceGroup);
                    // For a combo the quoted unit total replaces the menu price set above.
                    orderLine.Price = quote.UnitTotal;
                    orderLine.ComboOptions = selection.OptionIds.ToList();
                    orderLine.Components = quote.Lines.Select(point => point.Name).ToList();
                }
                else if (requestedOptions.Length != 0)
                {
                    // Combo options sent for an item that is not a combo are refused rather than
                    // silently dropped.
                    error = Translator.GetString("Invalid data.");
                    return null;
                }

                payload.Lines.Add(orderLine);
            }
            return payload;
        }
    }

    /// <summary>
    /// Pairing a device to a table (guest.md §9). The guest types a short code; the code is the shared
    /// secret the device then signs its requests with, so a photograph of the QR alone cannot order off a
    /// table. Everything here is pure — generation, a fixed-time check, and the attempt limit — and lives
    /// with the rule because the guest app, the desktop and the tests must agree to the character.
    /// </summary>
    public static class GuestPairing
    {
        /// <summary>The number of digits the guest types (\u00a79).</summary>
        public const int CodeDigits = 4;

        /// <summary>The length of a pair signature.</summary>
        public const int PairLength = 32;

        /// <summary>
        /// A fresh code. Zero-padded so it always reads as four digits. 4 digits is a code a guest types, not
        /// a token; the lockout below and the §9 rate limit are what an attacker faces, not its size.
        /// </summary>
        public static string NewCode()
        {
            // The upper bound is exclusive, so codes run 0000..9999; "D4" pads 7 to "0007".
            return System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 10000).ToString("D4", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>True when <paramref name="code"/> is the four digits this scheme uses.</summary>
        public static bool LooksLikeCode(string code)
        {
            if (string.IsNullOrEmpty(code) || code.Length != CodeDigits) return false;
            foreach (char c in code)
            {
                // Only ASCII digits count; char.IsDigit would also accept other Unicode digits.
                if (c < '0' || c > '9') return false;
            }
            return true;
        }

        /// <summary>
        /// The signature binding a device to a table and its code. Derived, so nothing needs storing.
        /// </summary>
        public static string Sign(byte[] secret, long tableId, string code, string client)
        {
            if (secret == null || secret.Length == 0) throw new ArgumentException("Sin secreto no hay firma.", "secret");
            // Table, code and client are joined with "|" behind a fixed prefix, so the same secret
            // signing other material gives different output.
            byte[] material = System.Text.Encoding.UTF8.GetBytes("guest-pair|" + tableId.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + (code ?? string.Empty) + "|" + (client ?? string.Empty));
            using (System.Security.Cryptography.HMACSHA256 hmac = new System.Security.Cryptography.HMACSHA256(secret))
            {
                // 32 hex characters keep the first 16 of the 32 HMAC bytes; lowercase so Verify
                // can compare after lowering the pair.
                return Convert.ToHexString(hmac.ComputeHash(material)).ToLowerInvariant().Substring(0, PairLength);
            }
        }

        /// <summary>
        /// Did this device read the table's <b>current</b> code. When the code is renewed every pair dies
        /// and every guest rescans.
        /// </summary>
        public static bool CodeMatches(string typed, string current)
        {
            // Both sides must be four ASCII digits, so the byte arrays compared below are always
            // the same length.
            if (!LooksLikeCode(typed) || !LooksLikeCode(current)) return false;
            return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                System.Text.Encoding.ASCII.GetBytes(typed),
                System.Text.Encoding.ASCII.GetBytes(current));
        }

        public static bool Verify(byte[] secret, long tableId, string currentCode, string client, string pair)
        {
            // Wrong-length pairs are refused before signing; FixedTimeEquals returns false on
            // unequal lengths anyway.
            if (string.IsNullOrEmpty(pair) || pair.Length != PairLength) return false;
            // An empty code or client never verifies, even though Sign itself would accept both.
            if (string.IsNullOrEmpty(currentCode) || string.IsNullOrEmpty(client)) return false;
            string expected = Sign(secret, tableId, currentCode, client);
            return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                System.Text.Encoding.ASCII.GetBytes(expected),
                System.Text.Encoding.ASCII.GetBytes(pair.ToLowerInvariant()));
        }
    }

    /// <summary>
    /// Caps the 4-digit code. Its 10,000 values are walkable one per request, which is why the §9 rate limit
    /// names "pairing attempts" first. A window per table bounds what any address or crawler buys; when a
    /// table trips it, the table pauses briefly.
    /// </summary>
    public sealed class GuestPairGuard
    {
        public static readonly TimeSpan Window = TimeSpan.FromMinutes(15);
        public static readonly TimeSpan Lockout = TimeSpan.FromMinutes(15);

        // A whole table trips long before anyone walks the code space, and a tripped table pauses.
        public const int MaxFailures = 10;

        private readonly System.Collections.Concurrent.ConcurrentDictionary<long, Entry> _tables =
            new System.Collections.Concurrent.ConcurrentDictionary<long, Entry>();

        public bool IsLocked(long tableId, DateTime now)
        {
            // A table with no entry, or whose lockout has passed, is not locked; expired entries
            // are not removed here.
            return _tables.TryGetValue(tableId, out Entry entry) && entry.LockedUntil.HasValue && entry.LockedUntil.Value > now;
        }

        /// <summary>Counts a failure; true when this one trips the table into its cool-down.</summary>
        public bool RecordFailure(long tableId, DateTime now)
        {
            // GetOrAdd may run the factory more than once under contention, but only one Entry is
            // kept, and the lock below serialises its fields.
            Entry entry = _tables.GetOrAdd(tableId, _ => new Entry { WindowStart = now });
            lock (entry)
            {
                // A failure after the window has lapsed starts a new window counting from this
                // one.
                if (now - entry.WindowStart > Window)
                {
                    entry.WindowStart = now;
                    entry.Failures = 0;
                }
                entry.Failures++;
                if (entry.Failures >= MaxFailures)
                {
                    // On tripping, the count and window restart, so after the lockout the table
                    // gets a full MaxFailures again.
                    entry.LockedUntil = now + Lockout;
                    entry.Failures = 0;
                    entry.WindowStart = now;
                    return true;
                }
                return false;
            }
        }

        public void Reset(long tableId)
        {
            // Removes the entry outright, which also lifts an active lockout.
            _tables.TryRemove(tableId, out _);
        }

        private sealed class Entry
        {
            public int Failures;
            public DateTime WindowStart;
            public DateTime? LockedUntil;
        }
    }
}
