/*
 * Builds fixed-width plain-text card receipts and end-of-day summaries from TLV tag arrays, each
 * read through a TransactionResponse3. FormatReceipt chooses a payment or supplement layout by
 * message type. FormatSummary walks many records, tallying approved ones by message type and by
 * the integer value of a tag, then prints the totals. Every layout is built from small Append
 * helpers that pad, centre or wrap text to a width and add each finished line, ending in CRLF, to
 * the shared Output string. Output is never cleared here, so each call appends to what earlier
 * calls produced, and Currency is reset from each response's receipt header.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Payments.Processors.Sybedor;

internal sealed class ReceiptBuilder
{
    #region Public fields

    /// <summary>
    /// Each helper replaces this string with the old text plus one new line, so it only grows as
    /// lines are appended.
    /// </summary>
    public string Output = string.Empty;

    /// <summary>
    /// Suffix for summary amount lines. It keeps this default only until FormatReceipt or a summary
    /// record overwrites it from the receipt header.
    /// </summary>
    public string Currency = "LV";

    #endregion Public fields

    #region Methods

    #region AppendLine(1)

    /// <summary>
    /// Appends width spaces, a blank row that still fills the full width.
    /// </summary>
    private void AppendLine(int width)
    {
        AppendSeparator(width, " ");
    }

    #endregion AppendLine(1)

    #region AppendSeparator

    /// <summary>
    /// Repeats pattern width times, so the line length is width times the pattern length: width 28
    /// gives 56 characters with "- " and 28 with "-". A width of zero or less still appends an
    /// empty terminated line.
    /// </summary>
    private void AppendSeparator(int width, string pattern)
    {
        string line = string.Empty;

        for (int index = 0; index < width; index++)
        {
            line += pattern;
        }

        this.Output = Output + line + "\r\n";
    }

    #endregion AppendSeparator

    #region AppendLine(2)

    /// <summary>
    /// Left-aligns text and pads it with spaces up to width. Longer text is kept whole, not cut.
    /// Example: width 10 and "ABC" gives "ABC" plus 7 spaces.
    /// </summary>
    private void AppendLine(int width, string text)
    {
        string line = text;

        int padding = width - line.Length;

        if (padding > 0)
        {
            for (int index = 0; index < padding; index++)
            {
                line += " ";
            }
        }

        this.Output = Output + line + "\r\n";
    }

    #endregion AppendLine(2)

    #region AppendLine(3)

    /// <summary>
    /// Puts left at the start and right at the end, with spaces between them. Example: width 28, a
    /// 10-character left and an 8-character right get 10 spaces between them. If the two parts
    /// reach or pass width, they are joined with no space.
    /// </summary>
    private void AppendLine(int width, string left, string right)
    {
        string line = string.Empty;
        line += left;

        int padding = width - left.Length - right.Length;

        if (padding > 0)
        {
            for (int index = 0; index < padding; index++)
            {
                line += " ";
            }
        }

        line += right;

        this.Output = Output + line + "\r\n";
    }

    #endregion AppendLine(3)

    #region AppendCenteredLine

    /// <summary>
    /// Centres the middle text between left and right. The spare space is split with the smaller
    /// half before it: width 28, 2-character margins and a 13-character center leave 11, so 5
    /// spaces go before and 6 after. If the parts overflow width, padding is negative, both loops
    /// skip and the parts are joined directly.
    /// </summary>
    private void AppendCenteredLine(int width, string left, string center, string right)
    {
        string line = string.Empty;
        int padding = width;
        padding -= left.Length + right.Length + center.Length;

        line += left;

        for (int index = 0; index < padding / 2; index++)
        {
            line += " ";
        }

        line += center;

        // Keeps what remains after the left half, so an odd remainder puts the extra space on the
        // right.
        padding -= padding / 2;

        for (int index = 0; index < padding; index++)
        {
            line += " ";
        }

        line += right;

        this.Output = Output + line + "\r\n";
    }

    #endregion AppendCenteredLine

    #region AppendLine(4)

    /// <summary>
    /// Wraps text into centred lines of at most width minus the margin lengths, each framed by left
    /// and right. Example: width 28 with "- " margins allows 24 characters, so a 30-character text
    /// becomes lines of 24 and 6 characters. Empty text appends nothing.
    /// </summary>
    private void AppendLine(int width, string left, string text, string right)
    {
        int margins = left.Length + right.Length;
        int available = width - margins;

        string remaining = text;

        while (remaining.Length > 0)
        {
            string chunk = remaining;

            // When the margins alone fill or exceed width, available is zero or less, so the whole
            // remainder goes out as one overflowing line and the loop ends.
            if (chunk.Length > available && available > 0)
            {
                chunk = remaining.Substring(0, available);
            }

            this.AppendCenteredLine(width, left, chunk, right);

            // The chunk is always taken from the start of remaining, so this cuts off that leading
            // piece and leaves the rest for the next pass.
            int position = remaining.IndexOf(chunk);
            remaining = remaining.Substring(0, position) + remaining.Substring(position + chunk.Length);
        }
    }

    #endregion AppendLine(4)

    #region AppendLine(totals)

    /// <summary>
    /// Summary row: the label padded to 12 characters and the count with an "x" on the left, and
    /// the amount on the right. The amount is in hundredths and is printed with two decimals in
    /// Latvian number format, so 12345 prints as "123,45" followed by Currency.
    /// </summary>
    private void AppendLine(int width, string label, int count, int amount)
    {
        string left = label.PadRight(12, ' ') + string.Format("{0}x", count);

        string right = string.Format(CultureInfo.GetCultureInfo("lv-LV"), "{0:F2}", ((float)amount / 100d)) + " " + this.Currency;

        this.AppendLine(width, left, right);
    }

    #endregion AppendLine(totals)

    #region AppendTransactionTitle

    /// <summary>
    /// Frames the transaction text between two "- " separators, wrapped and centred inside "- "
    /// margins.
    /// </summary>
    private void AppendTransactionTitle(int width, TransactionResponse3 response)
    {
        this.AppendSeparator(width, "- ");

        this.AppendLine(width, "- ", response.GetTransactionUiText(), "- ");

        this.AppendSeparator(width, "- ");
    }

    #endregion AppendTransactionTitle

    #region AppendAmounts

    private void AppendAmounts(int width, TransactionResponse3 response)
    {
        string baseAmountText = response.FormatBaseAmount();
        string changeAmountText = response.FormatChangeAmount();
        string totalAmountText;

        // Display TransactionAmount only if CashbackAmount is present
        if (!string.IsNullOrEmpty(changeAmountText))
        {
            // The change amount goes on the right after the receipt header, with the localized
            // amount label on the left.
            string label = Language.Get(UI.ReceiptAmount);
            string header = response.GetReceiptHeader();

            this.AppendLine(width, label, header + " " + changeAmountText);
        }

        // The total line is right-aligned with the issuer name before the amount, and it is
        // skipped when the formatted total is empty.
        totalAmountText = response.FormatTotalAmount();
        if (!string.IsNullOrEmpty(totalAmountText))
        {
            string issuerName = response.GetIssuerName();
            this.AppendLine(width, string.Empty, issuerName + " " + totalAmountText);
        }

        // A closing blank row appears only when the base or total text is present; a change amount
        // alone adds none.
        if (!string.IsNullOrEmpty(baseAmountText) || !string.IsNullOrEmpty(totalAmountText))
        {
            this.AppendLine(width);
        }
    }

    #endregion AppendAmounts

    #region AppendSignature

    /// <summary>
    /// Picks one signature block, with checks in this order: error code 9, then online
    /// authorization, then offline authorization, else a centred closing text. With error code 9,
    /// nothing is printed unless the contactless case below matches.
    /// </summary>
    private void AppendSignature(int width, TransactionResponse3 response)
    {
        int errorCode = response.GetErrorCode();

        if (errorCode == 9)
        {
            PAYMENT_INTERFACE paymentInterface = response.GetPaymentInterface();
            if (paymentInterface == PAYMENT_INTERFACE.PAYMENT_INTERFACE_CONTACTLESS)
            {
                string signatureText = response.GetSignatureText();
                // The string comparison is ordinal and case-sensitive, so only this exact text
                // selects the localized line.
                if (signatureText == "6A80")
                {
                    // Contactless pin online had failed at reversal
                    this.AppendLine(width, string.Empty, ResourceStrings.GetLocalizedString(1533553272), string.Empty);
                    return;
                }
            }
        }
        else if (response.IsOnlineAuthorized())
        {
            // Four blank rows leave room above the signature rule.
            this.AppendLine(width);
            this.AppendLine(width);
            this.AppendLine(width);
            this.AppendLine(width);

            this.AppendSeparator(width, "-- ");
            this.AppendLine(width, Language.Get(UI.ReceiptSignatureLine1));

            // Void messages stop after the first signature text line.
            if (!response.IsVoidMessage())
            {
                this.AppendLine(width, Language.Get(UI.ReceiptSignatureLine2));
            }

            this.AppendLine(width);
        }
        else if (response.IsOfflineAuthorized())
        {
            this.AppendLine(width);
            this.AppendLine(width);
            this.AppendLine(width);
            this.AppendLine(width);

            this.AppendSeparator(width, "-- ");
            this.AppendLine(width, Language.Get(UI.ReceiptSignatureLine0));

            this.AppendLine(width);
        }
        else
        {
            // When the response is neither online nor offline authorized, a centred text takes the
            // place of a signature area.
            this.AppendLine(width, string.Empty, Language.Get(UI.ReceiptSignatureLine3), string.Empty);
            this.AppendLine(width);
        }
    }

    #endregion AppendSignature

    #region AppendEmvTags

    /// <summary>
    /// Prints the reference on the left after "AC: " and the acquirer on the right after "AID: ". A
    /// missing value becomes an empty side, so if both are missing the row is width spaces.
    /// </summary>
    private void AppendEmvTags(int width, TransactionResponse3 response)
    {
        string acquirerText = response.GetAcquirerName();
        if (!string.IsNullOrEmpty(acquirerText))
        {
            acquirerText = "AID: " + acquirerText;
        }
        else
        {
            acquirerText = string.Empty;
        }

        string referenceText = response.GetReferenceNumber();
        if (!string.IsNullOrEmpty(referenceText))
        {
            referenceText = "AC: " + referenceText;
        }
        else
        {
            referenceText = string.Empty;
        }

        this.AppendLine(width, referenceText, acquirerText);

        string schemeCode = string.Format("P{0}", response.GetSchemeCode());
        string ownerName = response.GetCardOwnerName();
        string schemeName = response.GetSchemeName();

        // Second line: the scheme code after a "P", then the owner name and the scheme name,
        // joined by the same localized separator and left-aligned.
        this.AppendLine(width, schemeCode + ResourceStrings.GetLocalizedString(1533553158) + ownerName + ResourceStrings.GetLocalizedString(1533553158) + schemeName);
    }

    #endregion AppendEmvTags

    #region AppendAuthorizationCodes

    /// <summary>
    /// Each hex value gets its own line and is skipped when null or empty, so this adds zero, one
    /// or two lines.
    /// </summary>
    private void AppendAuthorizationCodes(int width, TransactionResponse3 response)
    {
        string panHex = response.GetCardPanHex();
        if (!string.IsNullOrEmpty(panHex))
        {
            this.AppendLine(width, panHex);
        }

        string accountHex = response.GetAccountHex();
        if (!string.IsNullOrEmpty(accountHex))
        {
            this.AppendLine(width, accountHex);
        }
    }

    #endregion AppendAuthorizationCodes

    #region AppendDateTime

    /// <summary>
    /// Date on the left and 24-hour time on the right, both in invariant culture so the output does
    /// not depend on the machine locale. Together they take 18 characters, leaving width minus 18
    /// spaces.
    /// </summary>
    private void AppendDateTime(int width, TransactionResponse3 response)
    {
        DateTime dateTime = response.GetTransactionDateTime();
        string date = dateTime.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        string time = dateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        this.AppendLine(width, date, time);
    }

    #endregion AppendDateTime

    #region AppendReferenceNumbers

    /// <summary>
    /// Null values become empty strings so the labels still print. The line and the blank row after
    /// it appear only when at least one value is non-empty.
    /// </summary>
    private void AppendReferenceNumbers(int width, TransactionResponse3 response)
    {
        string maskedNumber = response.GetCardMaskedNumber();
        if (string.IsNullOrEmpty(maskedNumber))
        {
            maskedNumber = string.Empty;
        }

        string bankName = response.GetBankName();
        if (string.IsNullOrEmpty(bankName))
        {
            bankName = string.Empty;
        }

        if (!string.IsNullOrEmpty(bankName) || !string.IsNullOrEmpty(maskedNumber))
        {
            this.AppendLine(width, "SL:" + maskedNumber, "TID:" + bankName);
            this.AppendLine(width);
        }
    }

    #endregion AppendReferenceNumbers

    #region AppendCardInfo

    /// <summary>
    /// The whole block depends on a non-empty terminal serial. It holds a blank row, the serial,
    /// the card label with the terminal id when present, a contactless scheme name, and a closing
    /// blank row.
    /// </summary>
    private void AppendCardInfo(int width, TransactionResponse3 response)
    {
        string terminalSerial = response.GetTerminalSerial();
        if (!string.IsNullOrEmpty(terminalSerial))
        {
            string cardLabel = Translator.GetString("PaymentCard", null);
            string terminalId = response.GetTerminalId();

            this.AppendLine(width);
            this.AppendLine(width, terminalSerial);

            if (!string.IsNullOrEmpty(terminalId))
            {
                this.AppendLine(width, cardLabel + ": " + terminalId);
            }

            if (response.GetPaymentInterface() == PAYMENT_INTERFACE.PAYMENT_INTERFACE_CONTACTLESS)
            {
                // Names are padded to 10 characters before the usual width padding. Schemes not
                // listed add no line.
                switch (response.GetCardScheme())
                {
                    case CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_VISA_ASIA_PACIFIC:
                        this.AppendLine(width, "PayWave   ");
                        break;
                    case CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_MASTERCARD_PAYPASS:
                        this.AppendLine(width, "PayPass   ");
                        break;
                    case CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_VISA:
                        this.AppendLine(width, "VISA      ");
                        break;
                    case CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_AMEX:
                        this.AppendLine(width, "AMEX      ");
                        break;
                    case CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_JCB:
                        this.AppendLine(width, "JCB       ");
                        break;
                    case CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_DISCOVER:
                        this.AppendLine(width, "DISCOVER  ");
                        break;
                    case CONTACTLESS_CARD_SCHEME.CONTACTLESS_CARD_SCHEME_BCARD:
                        this.AppendLine(width, "BCARD     ");
                        break;
                }
            }

            this.AppendLine(width);
        }
    }

    #endregion AppendCardInfo

    #region FormatPaymentReceipt

    /// <summary>
    /// Standard receipt, in fixed order: header, title, error note, reference numbers, card info,
    /// amounts, signature, EMV tags, authorization codes, date and time. Moving a step changes the
    /// printed layout.
    /// </summary>
    private void FormatPaymentReceipt(int width, TransactionResponse3 response)
    {
        // Header
        this.AppendHeader(width, response);

        this.AppendTransactionTitle(width, response);

        // Operation
        {
            int errorCode = response.GetErrorCode();
            if (errorCode == 9)
            {
                this.AppendLine(width, "Annulâ€“tou karte");
            }
        }

        // RRN

        this.AppendReferenceNumbers(width, response);

        // Card name

        this.AppendCardInfo(width, response);

        // Amount

        this.AppendAmounts(width, response);

        this.AppendSignature(width, response);

        // EMV-tags
        this.AppendEmvTags(width, response);

        // Authorisation codes
        {
            int errorCode = response.GetErrorCode();

            // With error code 9, the authorization lines are replaced by the PAN or its fallback,
            // followed by the GetAidHex and GetTvrHex values after "SL:" and "UL:".
            if (errorCode == 9)
            {
                this.AppendLine(width, response.GetPanHexOrFallback());
                this.AppendLine(width, "SL:" + response.GetAidHex() + " UL:" + response.GetTvrHex());
            }
            else
            {
                this.AppendAuthorizationCodes(width, response);
            }
        }

        // Date, time
        this.AppendDateTime(width, response);
    }
    #endregion FormatPaymentReceipt

    #region FormatSupplementReceipt

    /// <summary>
    /// Used for offline voids and tipped refunds. It matches the payment receipt except for the
    /// amount section, which prints two numbered blocks instead of calling AppendAmounts.
    /// </summary>
    private void FormatSupplementReceipt(int width, TransactionResponse3 response)
    {
        // Header
        this.AppendHeader(width, response);

        this.AppendTransactionTitle(width, response);

        // Operation
        {
            int errorCode = response.GetErrorCode();
            if (errorCode == 9)
            {
                this.AppendLine(width, "Annulâ€“tou karte");
            }
        }

        // RRN

        this.AppendReferenceNumbers(width, response);

        // Card name

        this.AppendCardInfo(width, response);

        // Amount

        if (response.GetEngineErrorCode() == 87 || response.GetTipAmount() == 0)
        {
            // 1. Paraksts
            this.AppendLine(width, "Summa        :", response.FormatBaseAmount() + " " + response.GetReceiptHeader());
            // This branch runs when the engine error code is 87 or the tip is zero. The first
            // block shows the base and total amounts; the second repeats the base, leaves the
            // supplement value empty, and ends with a total label and an underline.
            this.AppendLine(width, string.Empty, response.FormatTotalAmount() + " " + response.GetIssuerName());
            this.AppendLine(width);

            // 2. Paraksts
            this.AppendLine(width, "Summa  :", response.FormatBaseAmount() + " " + response.GetReceiptHeader());
            this.AppendLine(width, "Piemaksa    :", string.Empty);
            this.AppendLine(width, "KOPĀ     :");
            this.AppendLine(width, "      ____________________");
        }
        else
        {
            // 1. Paraksts
            this.AppendLine(width, "Summa        :", response.FormatGrandTotal() + " " + response.GetReceiptHeader());
            // With a tip, the first block shows the grand total and subtotal, and the second shows
            // the base and tip amounts separately.
            this.AppendLine(width, string.Empty, response.FormatSubtotal() + " " + response.GetIssuerName());
            this.AppendLine(width);

            // 2. Paraksts
            this.AppendLine(width, "Summa  :", response.FormatBaseAmount() + " " + response.GetReceiptHeader());
            this.AppendLine(width, "Bez piemaksas :", response.FormatTipAmount() + " " + response.GetReceiptHeader());
        }

        // A blank row separates the amount blocks from the signature section in both branches.
        this.AppendLine(width);

        this.AppendSignature(width, response);

        // EMV-tags
        this.AppendEmvTags(width, response);

        // Authorisation codes
        {
            int errorCode = response.GetErrorCode();
            if (errorCode == 9)
            {
                this.AppendLine(width, response.GetPanHexOrFallback());
                this.AppendLine(width, "SL:" + response.GetAidHex() + " UL:" + response.GetTvrHex());
            }
            else
            {
                this.AppendAuthorizationCodes(width, response);
            }
        }

        // Datums, laiks

        this.AppendDateTime(width, response);
    }

    #endregion FormatSupplementReceipt

    #region FormatReceipt(2)

    /// <summary>
    /// Wraps the raw TLV tags in a TransactionResponse3 and formats it with the overload below.
    /// </summary>
    public string FormatReceipt(int width, Tlv[] tags)
    {
        TransactionResponse3 response = new TransactionResponse3(tags);

        return this.FormatReceipt(width, response);
    }

    #endregion FormatReceipt(2)

    #region FormatReceipt(2)

    /// <summary>
    /// Sets Currency from the receipt header first, then picks the layout by message type. Refunds
    /// use the supplement layout only when the formatted tip text is non-empty.
    /// </summary>
    public string FormatReceipt(int width, TransactionResponse3 response)
    {
        this.Currency = response.GetReceiptHeader();

        switch (response.GetMessageType())
        {
            case PinpadCommand.RECEIPT_TYPE_PAYMENT:
                this.FormatPaymentReceipt(width, response); break;
            case PinpadCommand.RECEIPT_TYPE_OFFLINE_VOID:
                this.FormatSupplementReceipt(width, response); break;
            case PinpadCommand.RECEIPT_TYPE_OFFLINE_REFUND:
                if (!string.IsNullOrEmpty(response.FormatTipAmount()))
                    this.FormatSupplementReceipt(width, response);
                else
                    this.FormatPaymentReceipt(width, response);
                break;
            // Any other message type falls back to the payment layout.
            default:
                this.FormatPaymentReceipt(width, response); break;
        }

        return this.Output;
    }

    #endregion FormatReceipt(2)

    #region CountByType

    /// <summary>
    /// Counts approved records of the given message type, parsing each record into a new
    /// TransactionResponse3. An empty array gives 0.
    /// </summary>
    public int CountByType(Tlv[][] records, PinpadCommand type)
    {
        int count = 0;

        foreach (Tlv[] record in records)
        {
            TransactionResponse3 response = new TransactionResponse3(record);

            if (response.GetTransactionResult() == TRANSACTION_RESULT.APPROVED)
            {
                if (response.GetMessageType() == type)
                {
                    count++;
                }
            }
        }

        return count;
    }

    #endregion CountByType

    #region CountByTag

    public int CountByTag(Tlv[][] records, string prefix)
    {
        int count = 0;

        foreach (Tlv[] record in records)
        {
            TransactionResponse3 response = new TransactionResponse3(record);

            if (response.GetTransactionResult() == TRANSACTION_RESULT.APPROVED)
            {
                // Records with an empty terminal serial are skipped before the prefix test, so
                // they are never counted, even for an empty prefix that StartsWith would accept.
                if (response.GetTerminalSerial().Length > 0)
                {
                    if (response.GetTerminalSerial().StartsWith(prefix))
                    {
                        count++;
                    }
                }
            }
        }

        return count;
    }

    #endregion CountByTag

    #region SumByType

    /// <summary>
    /// Adds the base amounts, in hundredths, of approved records of the given type; tips are not
    /// included.
    /// </summary>
    public int SumByType(Tlv[][] records, PinpadCommand type)
    {
        int sum = 0;

        foreach (Tlv[] record in records)
        {
            TransactionResponse3 response = new TransactionResponse3(record);

            if (response.GetTransactionResult() == TRANSACTION_RESULT.APPROVED)
            {
                if (response.GetMessageType() == type)
                {
                    sum += response.GetBaseAmount();
                }
            }
        }

        return sum;
    }

    #endregion SumByType

    #region SumByTag

    /// <summary>
    /// Uses the same filter as CountByTag but sums base amounts instead of counting records.
    /// </summary>
    public int SumByTag(Tlv[][] records, string prefix)
    {
        int sum = 0;

        foreach (Tlv[] record in records)
        {
            TransactionResponse3 response = new TransactionResponse3(record);

            if (response.GetTransactionResult() == TRANSACTION_RESULT.APPROVED)
            {
                if (response.GetTerminalSerial().Length > 0)
                {
                    if (response.GetTerminalSerial().StartsWith(prefix))
                    {
                        sum += response.GetBaseAmount();
                    }
                }
            }
        }

        return sum;
    }

    #endregion SumByTag

    #region AppendHeader

    /// <summary>
    /// Merchant header: the first address line is centred between single-space margins and framed
    /// by "- " separators. Five left-aligned lines follow, each padded to width.
    /// </summary>
    private void AppendHeader(int width, TransactionResponse3 response)
    {
        this.AppendSeparator(width, "- ");

        this.AppendLine(width, " ", response.GetMerchantAddressLine1(), " ");

        this.AppendSeparator(width, "- ");

        this.AppendLine(width, response.GetMerchantAddressLine2());
        this.AppendLine(width, response.GetMerchantCity());
        this.AppendLine(width, response.GetMerchantPhone());
        this.AppendLine(width, response.GetMerchantTaxNumber());
        this.AppendLine(width, response.GetOperatorId());
    }

    #endregion AppendHeader

    #region BuildTerminalHeader

    /// <summary>
    /// Uses only the first record's bank name, after the localized terminal label. An empty array
    /// gives an empty string.
    /// </summary>
    public string BuildTerminalHeader(Tlv[][] records)
    {
        string header = string.Empty;

        if (records.Length != 0)
        {
            TransactionResponse3 response = new TransactionResponse3(records[0]);

            header = Language.Get(UI.ReceiptTerminal) + ": " + response.GetBankName();
        }

        return header;
    }

    #endregion BuildTerminalHeader

    #region FormatSummary(3)

    /// <summary>
    /// One pass over the records writes the header and optional per-record details to Output and
    /// tallies approved records; the totals sections follow the loop. Setting detailed adds a
    /// duplicate marker, per-record lines and an overall total line. With no records, no header or
    /// title is printed and every total is zero.
    /// </summary>
    public string FormatSummary(int width, Tlv[][] records, bool detailed)
    {
        // Print header
        string terminalHeader = this.BuildTerminalHeader(records);

        int paymentAmount = 0;
        int paymentCount = 0;
        int voidAmount = 0;
        int refundAmount = 0;
        int voidCount = 0;
        int refundCount = 0;
        int refundTipAmount = 0;
        int refundTipCount = 0;
        int aid4Count = 0;
        int aid4Amount = 0;
        int aid8Count = 0;
        int aid8Amount = 0;

        bool headerPrinted = false;
        bool titlePrinted = false;

        // Ten zero-initialized buckets, indexed by the integer value of the tag found below and
        // matched by position to cardNames. A tag value of 10 or more falls outside the array.
        var totals = new CategoryTotals[10];
        // Names by bucket index. Several indexes share a name, and index 0 is blank.
        string[] cardNames = { string.Empty,
            "VISA",
            "Visa Electron", "V Pay", "V Pay",
            "MasterCard",
            "MasterCard",
            "MasterCard",
            "Maestro",
            "Maestro"};

        foreach (Tlv[] record in records)
        {
            TransactionResponse3 response = new TransactionResponse3(record);

            // The header, terminal line and optional duplicate marker come from the first record
            // only.
            if (!headerPrinted)
            {
                this.AppendHeader(width, response);
                headerPrinted = true;

                this.AppendLine(width, string.Empty, terminalHeader);
                this.AppendLine(width, string.Empty);

                if (detailed)
                {
                    this.AppendLine(width, string.Empty, "Dublikāts", string.Empty);
                    this.AppendLine(width, string.Empty);
                }
            }

            // Reset for every record, so the totals after the loop use the last record's receipt
            // header.
            this.Currency = response.GetReceiptHeader();

            PinpadCommand messageType = response.GetMessageType();
            string transactionText = response.GetTransactionUiText();

            // Looked up before the approval check. A null result leaves the record out of the
            // buckets and the detail lines.
            Tlv tag = Tlv.FindLastTag(57209u, record);

            // The title is printed once, with the first record's scheme code and the current local
            // time rather than a transaction time.
            if (!titlePrinted)
            {
                titlePrinted = true;

                string schemeCode = string.Format("{0}x", response.GetSchemeCode());

                string now = DateTime.Now.ToString("dd.MM.yyyy  HH:mm:ss", CultureInfo.InvariantCulture);
                this.AppendLine(width, "Beigu atskaite " + schemeCode, now);
                this.AppendLine(width, string.Empty);
            }

            // Only approved records add to any total.
            if (response.GetTransactionResult() == TRANSACTION_RESULT.APPROVED)
            {
                if (messageType == PinpadCommand.RECEIPT_TYPE_PAYMENT)
                {
                    paymentAmount += response.GetBaseAmount();
                    paymentCount++;
                }
                else if (messageType == PinpadCommand.RECEIPT_TYPE_OFFLINE_VOID)
                {
                    voidAmount += response.GetBaseAmount();
                    voidCount++;
                }
                else if (messageType == PinpadCommand.RECEIPT_TYPE_SPECIAL)
                {
                    // This type is counted together with payments.
                    paymentAmount += response.GetBaseAmount();
                    paymentCount++;
                }
                else if (messageType == PinpadCommand.RECEIPT_TYPE_OFFLINE_REFUND)
                {
                    refundAmount += response.GetBaseAmount();
                    refundCount++;

                    // A refund with a non-zero tip also feeds the separate tip tally; the tip is
                    // not added to refundAmount.
                    if (response.GetTipAmount() != 0)
                    {
                        refundTipAmount += response.GetTipAmount();
                        refundTipCount++;
                    }
                }

                // EMV Tags
                if (tag != null)
                {
                    // Value 8 is folded into bucket 5, so bucket 8 never accumulates and the print
                    // loop skips it.
                    ulong category = tag.IntValue;

                    if (category == 8)
                    {
                        category = 5;
                    }

                    int baseAmount = response.GetBaseAmount();
                    int tipAmount = response.GetTipAmount();
                    // Buckets take base plus tip. CategoryTotals is a struct, but indexing the
                    // array element updates the stored value in place.
                    totals[category].Amount += baseAmount + tipAmount;
                    totals[category].Count++;

                    // The variable now holds the second tag. Each record looks up the first tag
                    // again at the top of the loop, so this value does not carry over.
                    tag = Tlv.FindLastTag(57104u, record);
                    ulong aidType = tag != null ? tag.IntValue : 0;

                    // Values 7, 8 and 9 mark the amount as refunded in the bucket. Value 8 also
                    // counts in the aid8 tally below, and value 4 counts in aid4.
                    if (aidType == 7 || aidType == 8 || aidType == 9)
                    {
                        totals[category].Refunded += baseAmount + tipAmount;
                    }

                    if (aidType == 4)
                    {
                        aid4Count++;
                        aid4Amount += baseAmount;
                    }
                    if (aidType == 8)
                    {
                        aid8Count++;
                        aid8Amount += baseAmount;
                    }

                    // Per-record detail lines: masked number and terminal id, transaction text,
                    // date and time, change amount, tip when non-zero, scheme line, the "AC:"
                    // reference when present, then a blank row.
                    if (detailed)
                    {
                        this.AppendLine(width, "SL:" + response.GetCardMaskedNumber(), response.GetTerminalId());
                        this.AppendLine(width, transactionText);
                        this.AppendDateTime(width, response);

                        this.AppendLine(width, "Darijums:", response.FormatChangeAmount() + " " + response.GetReceiptHeader());

                        if (response.GetTipAmount() != 0)
                        {
                            this.AppendLine(width, "Papildus:", response.FormatTipAmount() + " " + response.GetReceiptHeader());
                        }

                        string schemeCode = string.Format("P{0}", response.GetSchemeCode());
                        string ownerName = response.GetCardOwnerName();
                        string schemeName = response.GetSchemeName();

                        this.AppendLine(width, schemeCode + ResourceStrings.GetLocalizedString(1533553158) + ownerName + ResourceStrings.GetLocalizedString(1533553158) + schemeName);

                        string referenceNumber = response.GetReferenceNumber();
                        if (!string.IsNullOrEmpty(referenceNumber))
                        {
                            this.AppendLine(width, "AC: " + referenceNumber);
                        }

                        this.AppendLine(width, string.Empty);
                    }
                }
            }
        }

        {
            // Net total in hundredths. Example: payments 10000, refunds 2000, aid4 500, aid8 300,
            // voids 1000 and refund tips 200 give 8000 + 200 + 800 = 9000, printed as "90,00".
            int total = paymentAmount - refundAmount + (aid4Amount - aid8Amount) + (voidAmount - refundTipAmount);

            if (detailed)
            {
                this.AppendSeparator(width, "-");
                this.AppendLine(width, "Atskaitē iekļautais darījumu kopskaits: ", string.Format(CultureInfo.GetCultureInfo("lv-LV"), "{0:F2}", ((float)total / 100d)) + " " + Currency);
                this.AppendLine(width, string.Empty);
            }

            this.AppendLine(width, string.Empty, "ATSKAITE PAR DARIJUMIEM", string.Empty);

            this.AppendLine(width, string.Empty);

            this.AppendLine(width, "Derīgie  :", paymentCount, paymentAmount);
            this.AppendLine(width, ResourceStrings.GetLocalizedString(1533545408), refundCount, refundAmount);

            this.AppendLine(width, string.Empty);

            this.AppendLine(width, "Atm. derīgie  :", aid4Count, aid4Amount);
            this.AppendLine(width, ResourceStrings.GetLocalizedString(1533545408), aid8Count, aid8Amount);

            this.AppendLine(width, string.Empty);

            this.AppendLine(width, "Darij. derīgie : ", voidCount, voidAmount);
            this.AppendLine(width, ResourceStrings.GetLocalizedString(1533545408), refundTipCount, refundTipAmount);

            this.AppendLine(width, string.Empty);

            this.AppendSeparator(width, "-");

            this.AppendLine(width, string.Empty, "MASTERCARD / MAESTRO", string.Empty);

            this.AppendLine(width, string.Empty);

            // For each non-empty bucket except 8, prints the count with the gross amount, then the
            // amount with Refunded subtracted twice, turning those records from added to
            // subtracted. Example: 4000 normal and 1000 refunded give Amount 5000, Refunded 1000,
            // net 3000.
            for (int index = 0; index < totals.Length; index++)
            {
                if (index != 8 && totals[index].Count > 0)
                {
                    AppendLine(width, cardNames[index], totals[index].Count, totals[index].Amount);
                    AppendLine(width, ResourceStrings.GetLocalizedString(1533545947), totals[index].Count, totals[index].Amount - totals[index].Refunded * 2);
                    AppendLine(width, string.Empty);
                }
            }

            this.AppendSeparator(width, "-");

            this.AppendLine(width, ResourceStrings.GetLocalizedString(1533545947), string.Format(CultureInfo.GetCultureInfo("lv-LV"), "{0:F2}", ((float)total / 100d)) + " " + Currency);

            this.AppendSeparator(width, "-");

            return Output;
        }
    }
    #endregion FormatSummary(3)

    #endregion Methods

    #region Public methods

    /// <summary>
    /// Formats a single receipt at a fixed width of 28 characters.
    /// </summary>
    public string FormatReceipt(Tlv[] tags)
    {
        return this.FormatReceipt(28, tags);
    }

    /// <summary>
    /// Formats the summary at the same fixed 28-character width.
    /// </summary>
    public string FormatSummary(Tlv[][] records, bool detailed)
    {
        return this.FormatSummary(28, records, detailed);
    }

    #endregion Public methods

    #region Private types

    /// <summary>
    /// Per-bucket tally in hundredths: the gross amount (base plus tip), the approved record count,
    /// and the part of Amount that came from refund-marked records.
    /// </summary>
    private struct CategoryTotals
    {
        public int Amount;

        public int Count;

        public int Refunded;
    }

    #endregion Private types
}
