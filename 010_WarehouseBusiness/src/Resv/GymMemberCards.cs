using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Warehouse.Business.Entities;

namespace Warehouse.Business.Resv;

/// <summary>
/// Card-number handling for gym members. A card number is an optional prefix followed by a zero-padded running number.
/// Numbering runs per prefix: a member gets the number after the highest one that prefix already uses.
/// </summary>
public static class GymMemberCards
{
    /// <summary>The running number is zero padded to at least this many digits.</summary>
    public const int DefaultDigits = 6;

    /// <summary>A prefix is at most this many characters, so a card number stays readable.</summary>
    public const int MaxPrefixLength = 10;

    /// <summary>Forces a prefix to the form a card number reads and sorts as: capital letters, digits and the dash, up to ten characters.</summary>
    public static string NormalizePrefix(string prefix)
    {
        // A null, empty or blank prefix gives no prefix, so card numbers are the running number
        // alone.
        if (string.IsNullOrWhiteSpace(prefix)) return string.Empty;
        // Upper-casing comes before the filter, so lower-case letters are kept as capitals rather
        // than dropped; spaces and other marks are dropped.
        var clean = new string(prefix.Trim().ToUpperInvariant()
            .Where(c => (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-').ToArray());
        return clean.Length > MaxPrefixLength ? clean.Substring(0, MaxPrefixLength) : clean;
    }

    /// <summary>
    /// The next card number for a prefix: the prefix followed by the running number one higher than the highest one the
    /// existing card numbers use. A card that does not belong to the prefix, or whose tail is not a running number, is
    /// ignored, so a gym that first handed out hand-written cards can switch the prefix on without renumbering any of
    /// them.
    /// </summary>
    public static string NextCardNumber(string prefix, IEnumerable<string> existing, int digits = DefaultDigits)
    {
        prefix = NormalizePrefix(prefix);
        long highest = 0;
        foreach (var card in existing ?? Array.Empty<string>())
        {
            if (string.IsNullOrEmpty(card)) continue;
            // A card no longer than the prefix has no running number after it, so it cannot count.
            if (card.Length <= prefix.Length) continue;
            if (!card.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
            var rest = card.Substring(prefix.Length);
            // NumberStyles.None and the digit check together reject signs, spaces and separators;
            // a tail too long for a long fails TryParse and is skipped.
            if (rest.All(char.IsDigit) && long.TryParse(rest, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                highest = Math.Max(highest, number);
        }
        // Padding only widens; a number longer than the digits stays whole. With prefix "GYM",
        // highest 41 and six digits this gives "GYM000042". A digits of zero or less pads to one
        // digit.
        return prefix + (highest + 1).ToString(CultureInfo.InvariantCulture).PadLeft(Math.Max(1, digits), '0');
    }

    /// <summary>
    /// Gives a member their card number once, with the gym's prefix, when it has none. A member who already has one
    /// keeps it, so switching the prefix on never renumbers anybody.
    /// </summary>
    public static string EnsureCardNumber(long partnerId, string prefix)
    {
        var partner = Partner.GetById(partnerId);
        if (partner == null) return null;
        if (!string.IsNullOrWhiteSpace(partner.CardNumber)) return partner.CardNumber;
        var existing = new List<string>(Partner.GetAll().Select(p => p.CardNumber).Where(c => !string.IsNullOrEmpty(c)));
        var number = NextCardNumber(prefix, existing);
        // Another card could already hold the computed number, for instance one held in a
        // different letter case; each taken number is added to the list so the next try goes one
        // past it.
        while (Partner.GetByCard(number) != null)
        {
            existing.Add(number);
            number = NextCardNumber(prefix, existing);
        }
        // The number is saved before it is returned, so a second call for the same member returns
        // it unchanged.
        partner.CardNumber = number;
        partner.CommitChanges();
        return number;
    }
}
