/*
 * Reads a forex transaction text file into a ForexTransaction, and maps the file's one-letter
 * codes to document and payment types and those types back to fixed text. ParseFile reads the
 * whole file and splits it into lines. ParseLines tests each line against three patterns in a
 * fixed order: currency legs, a '**' reference footer, then the E/I transaction line that carries
 * the party details. Lines matching none of them may set status flags. ParseIdentityAndPayment and
 * its two Map helpers turn the transaction line's code token into enums.
 */
using System;
using System.Text.RegularExpressions;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Server.TZBureauDeChange;

internal static class ForexFileParser
{
    /// <summary>
    /// Matches a currency leg line: a three-letter code, free text, an amount, a second
    /// three-letter code and a rate at the end. For example, "USD cash 100.50 EUR 1.95" gives USD,
    /// amount 100.50 and rate 1.95.
    /// </summary>
    private static readonly Regex _currencyLineRegex = new Regex(@"^([A-Z]{3})\s+.*\s([0-9.]+)\s+[A-Z]{3}\s+([0-9.]+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Matches two asterisks followed by a token that runs up to the first whitespace, so "**R123
    /// end" gives reference "R123".
    /// </summary>
    private static readonly Regex _footerRegex = new Regex(@"^\*\*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Matches E or I, then a code token that may be empty if two whitespace characters stand in
    /// its place, then three more tokens, then the rest of the line as group 6. Matching ignores
    /// case, so "e" and "i" also match.
    /// </summary>
    private static readonly Regex _transactionLineRegex = new Regex(@"^([EI])\s+(\S*)\s+(\S+)\s+(\S+)\s+(\S+)\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static ForexTransaction ParseFile(string filePath, out string errorMessage)
    {
        try
        {
            string[] lines;
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing. Both CRLF and LF endings split lines, and ParseLines drops the empty
            // ones.
            using (var stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            using (var reader = new System.IO.StreamReader(stream))
                lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            return ParseLines(lines, out errorMessage);
        }
        catch (Exception ex)
        {
            // Any exception from reading or parsing is logged and returned as a null result, with
            // the exception text in errorMessage. One example is a FormatException from
            // double.Parse on an amount like "1.2.3", which the pattern accepts.
            ErrorHandling.LogException(ex);
            errorMessage = ex.Message;
            return null;
        }
    }

    /// <summary>
    /// Each currency line adds one leg, so legs accumulate. Each later footer or transaction line
    /// overwrites the reference, transaction type and party, so the last one wins. A line that
    /// matches the currency pattern is never tested against the later patterns. Parse exceptions
    /// propagate from here, and only ParseFile catches them.
    /// </summary>
    public static ForexTransaction ParseLines(string[] lines, out string errorMessage)
    {
        errorMessage = null;
        var result = new ForexTransaction();

        foreach (var rawLine in lines)
        {
            // Blank lines and lines starting with ';' are skipped before matching, except the
            // ";START_FLAG_" marker lines, which reach the flag comparisons at the end.
            var line = rawLine.Trim();
            if (string.IsNullOrEmpty(line) || (line.StartsWith(";") && !line.StartsWith(";START_FLAG_", StringComparison.OrdinalIgnoreCase)))
                continue;

            var currencyMatch = _currencyLineRegex.Match(line);
            if (currencyMatch.Success)
            {
                var leg = new CurrencyLeg();
                leg.SetCurrency(currencyMatch.Groups[1].Value.ToUpperInvariant());
                leg.SetAmount(double.Parse(currencyMatch.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture));
                leg.SetRate(double.Parse(currencyMatch.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture));
                result.GetLegs().Add(leg);
                continue;
            }

            var transMatch = _footerRegex.Match(line);
            if (transMatch.Success)
            {
                result.SetReference(transMatch.Groups[1].Value);
                continue;
            }

            var priceMatch = _transactionLineRegex.Match(line);
            if (priceMatch.Success)
            {
                // Only "E" maps to Buying (the bureau receives the currency); "I" maps to Selling
                // (it provides it).
                var trxType = priceMatch.Groups[1].Value.ToUpperInvariant() == "E"
                    ? ForexTransactionType.Buying
                    : ForexTransactionType.Selling;
                result.SetTransactionType(trxType);

                // Group 6 is split at its first '*': "PASS*AB123" gives "PASS" and "AB123". With
                // no '*', or a '*' in first position, the whole text becomes the type and the
                // value defaults to "1".
                var identity = priceMatch.Groups[6].Value;
                var identityType = identity;
                var identityValue = "1";
                var starIndex = identity.IndexOf('*');
                if (starIndex > 0)
                {
                    identityType = identity.Substring(0, starIndex);
                    identityValue = identity.Substring(starIndex + 1);
                }

                var (idType, paymentType) = ParseIdentityAndPayment(priceMatch.Groups[2].Value);

                var details = new ForexPaymentDetails();
                details.SetDocumentType(idType);
                details.SetPaymentType(paymentType);
                details.SetReference(priceMatch.Groups[3].Value);
                details.SetBeneficiary(priceMatch.Groups[4].Value);
                details.SetBankName(priceMatch.Groups[5].Value);
                details.SetBankAddress(identityType);
                details.SetSwiftCode(identityValue);
                result.SetParty(details);
                continue;
            }

            // These are reached only by lines that match no pattern. The two exact marker texts
            // set the settled and cancelled flags, and any other such line has no effect.
            if (line.Equals(";START_FLAG_BEGIN_REPORT", StringComparison.OrdinalIgnoreCase))
                result.SetIsSettled(true);
            else if (line.Equals(";START_FLAG_FOOTER_BEGIN", StringComparison.OrdinalIgnoreCase))
                result.SetIsCancelled(true);
        }

        // A result needs at least one leg and a party set by a transaction line. Here "no report
        // number" is the text used when the party is missing.
        if (result.GetLegs().Count == 0 || result.GetParty() == null)
        {
            var reason = result.GetLegs().Count == 0 && result.GetParty() == null
                ? "no transactions and no report number"
                : result.GetLegs().Count == 0
                    ? "no transactions"
                    : "no report number";
            errorMessage = "Invalid or empty file: " + reason;
            return null;
        }

        return result;
    }

    /// <summary>
    /// A null or empty token gives Act and Cash. Otherwise the first character picks the document
    /// type and the second the payment type, which defaults to 'P' (Cash) when the token has only
    /// one character. For example, "dc" becomes "DC", giving IdentityCard and Check.
    /// </summary>
    private static (PartnerDocumentProperty.DocumentType? IdType, ForexPaymentType PaymentType) ParseIdentityAndPayment(string raw)
    {
        if (string.IsNullOrEmpty(raw))
            return (PartnerDocumentProperty.DocumentType.Act, ForexPaymentType.Cash);

        var chars = raw.ToUpperInvariant();
        var idType = MapIdentityType(chars.Length > 0 ? chars[0] : 'N');
        var paymentType = MapPaymentType(chars.Length > 1 ? chars[1] : 'P');

        return (idType, paymentType);
    }

    /// <summary>
    /// 'N', 'O' and any unlisted code all give Act, so this never returns null.
    /// </summary>
    private static PartnerDocumentProperty.DocumentType? MapIdentityType(char code)
    {
        switch (code)
        {
            case 'P':
                return PartnerDocumentProperty.DocumentType.Passport;
            case 'D':
                return PartnerDocumentProperty.DocumentType.IdentityCard;
            case 'N':
                return PartnerDocumentProperty.DocumentType.Act;
            case 'V':
                return PartnerDocumentProperty.DocumentType.DriverLicence;
            case 'O':
                return PartnerDocumentProperty.DocumentType.Act;
            default:
                return PartnerDocumentProperty.DocumentType.Act;
        }
    }

    /// <summary>
    /// Unlisted codes fall back to Cash, the same as 'P'.
    /// </summary>
    private static ForexPaymentType MapPaymentType(char code)
    {
        switch (code)
        {
            case 'P':
                return ForexPaymentType.Cash;
            case 'C':
                return ForexPaymentType.Check;
            case 'N':
                return ForexPaymentType.Card;
            case 'T':
                return ForexPaymentType.TravelerCheck;
            case 'D':
                return ForexPaymentType.Other;
            default:
                return ForexPaymentType.Cash;
        }
    }

    public static string GetPaymentTypeText(ForexPaymentType type)
    {
        switch (type)
        {
            case ForexPaymentType.Cash:
                return "Cash";
            case ForexPaymentType.Check:
                return "Check";
            case ForexPaymentType.Card:
                return "Card";
            case ForexPaymentType.TravelerCheck:
                return "Traveler_Check";
            case ForexPaymentType.Other:
                return "Other";
            default:
                return "Cash";
        }
    }

    /// <summary>
    /// Null, IdentityCard, Act and any unlisted value all give "ID_CARD".
    /// </summary>
    public static string GetDocumentTypeLabel(PartnerDocumentProperty.DocumentType? type)
    {
        if (!type.HasValue)
            return "ID_CARD";

        switch (type.Value)
        {
            case PartnerDocumentProperty.DocumentType.Passport:
                return "PASSPORT";
            case PartnerDocumentProperty.DocumentType.IdentityCard:
            case PartnerDocumentProperty.DocumentType.Act:
                return "ID_CARD";
            case PartnerDocumentProperty.DocumentType.DriverLicence:
                return "DRIVING_LICENSE";
            default:
                return "ID_CARD";
        }
    }

    /// <summary>
    /// Only Passport uses idData, returning it when non-empty and "1" otherwise. IdentityCard and
    /// unlisted types give "1", and null gives "NO_DOCUMENT".
    /// </summary>
    public static string GetDocumentDescription(PartnerDocumentProperty.DocumentType? type, string idData)
    {
        if (!type.HasValue)
            return "NO_DOCUMENT";

        switch (type.Value)
        {
            case PartnerDocumentProperty.DocumentType.Act:
                return "ACT_DOCUMENT";
            case PartnerDocumentProperty.DocumentType.Passport:
                if (!string.IsNullOrEmpty(idData))
                    return idData;
                return "1";
            case PartnerDocumentProperty.DocumentType.DriverLicence:
                return "LICENCE_DOCUMENT";
            case PartnerDocumentProperty.DocumentType.IdentityCard:
                return "1";
            default:
                return "1";
        }
    }
}
