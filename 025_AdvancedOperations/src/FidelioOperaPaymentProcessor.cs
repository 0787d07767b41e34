/*
 * Links the point of sale to a hotel system over a TCP socket, using control-character framed text
 * in code page 1251. SearchReservations and ConfirmTransaction each call open first, which
 * connects on demand and sends a keep-alive, plus an OP command on a new connection. Every later
 * command goes through SendRequest, which frames and checksums it, sends it and reads one reply
 * with ReadResponse. The payment posting reuses the query from the most recent reservation search.
 * Between requests a timer sends keep-alives after five idle minutes, and syncRoot keeps the timer
 * thread and callers from interleaving on the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

[Mono.Addins.Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed partial class FidelioOperaPaymentProcessor : HotelLinkPaymentProcessor
{
    /// <summary>
    /// Framing characters: start of header, start and end of text, end of transmission, and the
    /// separator placed between fields.
    /// </summary>
    private const char StartOfHeader = '\u0001';
    private const char StartOfText = '\u0002';
    private const char EndOfText = '\u0003';
    private const char EndOfTransmission = '\u0004';
    private const char FieldSeparator = '\u001C';

    private readonly SocketClient client;
    private readonly Encoding encoding;
    /// <summary>
    /// Sequence number added to each request, zero-padded to two digits; past 99 it simply gets
    /// wider.
    /// </summary>
    private int requestCounter;
    /// <summary>
    /// Query from the last SearchReservations call, sent again in the PI payment posting.
    /// </summary>
    private string currentReservationQuery;
    private readonly object syncRoot;
    /// <summary>
    /// Created by the first successful request and re-armed by later ones; stopped while a request
    /// is in progress.
    /// </summary>
    private Timer pingTimer;

    public FidelioOperaPaymentProcessor()
    {
        var socketClient = new SocketClient();
        // One-second socket timeouts; ReadResponse counts each timeout as a failure and retries.
        socketClient.SetReceiveTimeout(1000);
        socketClient.SetSendTimeout(1000);
        client = socketClient;
        encoding = Encoding.GetEncoding(1251);
        syncRoot = new object();
    }
    public override string TypeName => "FidelioOperaM87";

    public override string DisplayTypeName => "Fidelio OPERA / Micros M87";

    public override HotelLinkType GetLinkType() => HotelLinkType.FidelioOperaM87;

    public override bool IsPrepaymentSupported() => true;

    public override string GetDefaultApplicationFolder() => "HotellinkFidelio.exe";

    public override bool UsesEndpointUrl => true;

    public override bool UsesEndpointPort => true;

    public override int DefaultEndpointPort => 5009;

    /// <summary>
    /// A single search type, the enum's default value.
    /// </summary>
    protected override HotelReservationSearchType[] GetSearchTypes() => new HotelReservationSearchType[1];

    protected override CustomerRecord[] SearchReservations(string reservationQuery, HotelReservationSearchType searchType)
    {
        open();
        currentReservationQuery = reservationQuery;

        string replyData;
        try
        {
            // GR command: for query 123 the text is GR, FS, 123, FS, FS.
            replyData = SendRequest(string.Format("GR{0}{1}{0}{0}", FieldSeparator, reservationQuery, FieldSeparator));
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            PaymentProcessorProvider.GetCurrent().ShowError(() => Translator.GetString("Unable to find reservations."), ErrorSeverity.Warning);
            return Array.Empty<CustomerRecord>();
        }

        var result = new List<CustomerRecord>();

        // A GR block with zero or more GRES entries counts as a reply, even when it yields no
        // records.
        var groupMatch = Regex.Match(replyData, "<GR>((?:<GRES>.*?</GRES>)*)</GR>");
        if (groupMatch.Success)
        {
            foreach (Match gres in Regex.Matches(groupMatch.Groups[1].Value, "<GRES>(.*?)</GRES>"))
            {
                var gresData = gres.Groups[1].Value;
                // With a leading RES_NO tag, the number becomes the description and the remaining
                // text the name. In both branches the whole entry text is kept as the record code.
                var resNumMatch = Regex.Match(gresData, "^<RES_NO>(.*?)</RES_NO>(.*)$");
                if (resNumMatch.Success)
                {
                    var record = new CustomerRecord();
                    record.SetCode(gresData);
                    record.SetDescription(resNumMatch.Groups[1].Value);
                    record.SetFirstName(resNumMatch.Groups[2].Value.Trim());
                    record.SetIsActive(true);
                    result.Add(record);
                }
                else
                {
                    // Without RES_NO the whole trimmed entry becomes the name and no description
                    // is set.
                    var record = new CustomerRecord();
                    record.SetCode(gresData);
                    record.SetFirstName(gresData.Trim());
                    record.SetIsActive(true);
                    result.Add(record);
                }
            }

            return result.ToArray();
        }
        else
        {
            // With no GR block, an ERR block is logged and reported to the user; any other reply
            // is only logged, with control characters escaped.
            var errorMatch = Regex.Match(replyData, "<ERR>(?:<E>.*?</E>)*</ERR>");
            if (errorMatch.Success)
            {
                var errorText = errorMatch.Groups["Error"].Value.Trim().TrimEnd('.');

                ErrorHandling.LogError("Unable to find reservations for: " + reservationQuery + ". Reason: " + errorText, ErrorSeverity.Error);
                PaymentProcessorProvider.GetCurrent().ShowError(() => string.Format(Translator.GetString("Unable to find reservations.{0}"), errorText), ErrorSeverity.Warning);
                return result.ToArray();
            }
            else
            {
                ErrorHandling.LogError("Unable to find reservations for: " + reservationQuery + ". Hard data:" + EscapeNonPrintable(replyData), ErrorSeverity.Error);
                return result.ToArray();
            }
        }
    }

    private static string EscapeNonPrintable(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str ?? string.Empty;
        }

        var sb = new StringBuilder(str.Length);
        foreach (char c in str)
        {
            if (c >= 32 && c < 127)
            {
                sb.Append(c);
            }
            else
            {
                sb.AppendFormat("[\\u{0:x4}]", (int)c);
            }
        }

        return sb.ToString();
    }

    protected override bool ConfirmTransaction(Payment order, string serverId, string reservationId)
    {
        open();
        // The payment must belong to a sale. For orders or tasks with a positive id, the sale is
        // loaded by that id instead; otherwise nothing is posted and false is returned.
        var sale = order.ParentOperation as Sale;
        if (sale is null)
        {
            if (order.OperationType == OperationType.Order || order.OperationType == OperationType.Task)
            {
                if (order.OperationId > 0)
                {
                    sale = Sale.GetById(order.OperationId);
                }
            }

            if (sale is null)
            {
                return false;
            }
        }

        try
        {
            var categoryMap = FindAccountingCategory();
            // There are eight category slots. A category value of N goes into slot N-1, and a
            // non-numeric value, or one with no slot (none, 0 or above 8), falls back to slot 0.
            var categoryTotals = new double[8];
            foreach (var detail in sale.Details)
            {
                // Lines whose item or group is missing from the cache add to no category, but the
                // sale total sent below still includes them.
                var item = Item.Cache.GetById(detail.ItemId);
                if (item is null)
                {
                    continue;
                }

                var group = ItemsGroup.Cache.GetById(item.GroupId);
                if (group is null)
                {
                    continue;
                }

                var category = categoryMap.GetUsedAccountingCategory(group.Code);
                int categoryIndex;
                try
                {
                    categoryIndex = Convert.ToInt32(category) - 1;
                }
                catch (FormatException)
                {
                    categoryIndex = 0;
                }

                if (categoryIndex < 0 || categoryIndex >= categoryTotals.Length)
                {
                    categoryIndex = 0;
                }

                // Example: lines of 10 and 5 in category 2 and one of 3 in category 9 give slot 1
                // = 15 and slot 0 = 3.
                categoryTotals[categoryIndex] += detail.TotalPlusVAT;
            }

            var now = BusinessDomain.Now;
            // The check number is the sale's JE3 property, or 0 when there is none.
            var checkNumber = sale.Properties.FirstOrDefault(property => property.Key == "JE3")?.IntValue ?? 0L;
            // PI posting: query, server id and total, then the eight category totals with two
            // decimals, the total again, sale id, user id, check number and the current time
            // twice. Adjacent separators keep the empty fields in place.
            var response = SendRequest(
                string.Format("PI{0}{1}{2}{3}{4}{5}{6}{7}", FieldSeparator, currentReservationQuery, FieldSeparator, serverId, FieldSeparator, FieldSeparator, FieldSeparator, sale.TotalPlusVAT) +
                string.Format("{0}{1}{2}", FieldSeparator, FieldSeparator, string.Join(FieldSeparator.ToString(), categoryTotals.Select(amount => amount.ToString("#0.00")))) +
                string.Format("{0}{1}", FieldSeparator, FieldSeparator) +
                string.Format("{0}{1}{2}", FieldSeparator, FieldSeparator, FieldSeparator) +
                string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}", FieldSeparator, FieldSeparator, sale.TotalPlusVAT, FieldSeparator, FieldSeparator, FieldSeparator, FieldSeparator, FieldSeparator, FieldSeparator, FieldSeparator) +
                string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", FieldSeparator, sale.Id, FieldSeparator, sale.LoggedUserId, FieldSeparator, FieldSeparator, FieldSeparator, checkNumber) +
                string.Format("{0}{1}{2}{3}", FieldSeparator, now, FieldSeparator, now) +
                string.Format("{0}", FieldSeparator));
            // Any ERR tag in the reply refuses the payment before a transaction number is
            // recorded.
            if (Regex.IsMatch(response, "<ERR>"))
            {
                return false;
            }

            // The transaction id is the text between <PAYINF><PA> and the first '|'. Without it, 0
            // is recorded.
            var transactionMatch = Regex.Match(response, "<PAYINF><PA>(.*?)\\|");
            var transactionId = transactionMatch.Success ? transactionMatch.Groups[1].Value : "0";
            order.TransactionNumber = "PID: " + transactionId;
            // The number is saved before the receipt is sent, so if the WR step fails it stays
            // stored even though false is returned.
            order.CommitChanges(true);
            var user = User.Cache.GetById(sale.LoggedUserId);
            var locationName = Location.Cache.GetById(sale.ChildLocationId)?.Name ?? "Unknown";
            // The receipt uses 32-character lines. Location and check number flank the sale id,
            // which is centered in the space left: location Bar gives 7 chars and check 12 gives
            // 5, leaving 20.
            var locationText = "  " + locationName + "  ";
            var checkText = string.Format("  #{0}", checkNumber);
            var header = Str.AlignCenter(string.Format("{0}", sale.Id), 32 - locationText.Length - checkText.Length, ' ');
            var indent = "     ";
            var total = sale.TotalPlusVAT.ToString("#0.00");
            // WR command: the time twice and the sale id, then the receipt text with lines
            // separated by carriage returns.
            SendRequest(string.Format("WR{0}{1}{2}{3}{4}{5}{6}", FieldSeparator, now, FieldSeparator, now, FieldSeparator, FieldSeparator, sale.Id) +
                string.Format("{0}{1}\rOP: ", FieldSeparator, Str.AlignCenter(BusinessDomain.CurrentWorkstation.Name, 32, ' ')) +
                user.Code + "  " + user.Name + "\r" +
                new string('-', 32) + "\r" +
                locationText + header + checkText + "\r" +
                Str.AlignCenter(now.ToString("dd MMM yy  HH:mm:ss"), 32, ' ') + "\r" +
                new string('-', 32) + "\r" +
                string.Join("\r", sale.Details.Select(saleDetail =>
                {
                    // Item line: quantity right-aligned in 3 plus two spaces, then the name padded
                    // or cut, then the amount. Quantity 2 and amount 12.50 leave 32 - 5 - 7 - 3 =
                    // 17 chars for the name.
                    var quantityText = saleDetail.Quantity.ToString().PadLeft(3) + "  ";
                    var amountText = "  " + saleDetail.TotalPlusVAT.ToString("#0.00");
                    return quantityText + Str.PadOrTrimRight(saleDetail.ItemName, 32 - quantityText.Length - amountText.Length - 3, ' ') + amountText;
                })) +
                "\r" + Str.PadOrTrimRight(transactionId, 19, ' ') + "\r" + serverId + "\r" +
                indent + total.PadLeft(32 - indent.Length - 3) + "\r" +
                Str.AlignCenter(string.Format("Server: {0}", user.Code), 32, '-') + "\r" +
                Str.AlignCenter(now.ToString("dd MMM yy  HH:mm:ss"), 32, '-') + "\r");

            // Sets the sale as parent, including when it was looked up from the order or task id.
            order.ParentOperation = sale;

            return true;
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
            return false;
        }
    }

    public override Dictionary<string, string> GetErrorMappings()
    {
        // Each name maps to itself.
        return new Dictionary<string, string>
        {
            { "Unknown", "Unknown" },
            { "HotelLinkM87", "HotelLinkM87" },
            { "VISA", "VISA" },
            { "VISA_CREDIT", "VISA_CREDIT" },
            { "VISA_DEBIT", "VISA_DEBIT" },
            { "MASTERCARD", "MASTERCARD" },
            { "MASTERCARD_CREDIT", "MASTERCARD_CREDIT" },
            { "MASTERCARD_DEBIT", "MASTERCARD_DEBIT" }
        };
    }

    /// <summary>
    /// Returns the saved map together with its config. If none is saved, it returns an empty map
    /// and a new config with the same keys LoadConfig searches for, not yet stored.
    /// </summary>
    public override AccountingCategoryItemMap FindAccountingCategory(out CustomConfig config)
    {
        config = LoadConfig();
        if (config != null)
        {
            return config.GetJsonData<AccountingCategoryItemMap>();
        }

        config = new CustomConfig
        {
            Category = "HotelLink",
            Profile = string.Empty,
            Key = "FidelioOperaM87",
            SubKey = "AccountingCategoryGroupMap",
            WorkstationId = BusinessDomain.CurrentWorkstation.Id,
            Format = "BAR"
        };

        return new AccountingCategoryItemMap();
    }

    private static AccountingCategoryItemMap FindAccountingCategory()
    {
        // A missing config or a null JSON result yields an empty map.
        return LoadConfig()?.GetJsonData<AccountingCategoryItemMap>() ?? new AccountingCategoryItemMap();
    }

    /// <summary>
    /// The stored map of items groups to the hotel's accounting categories of this workstation, or
    /// null when none was saved.
    /// </summary>
    private static CustomConfig LoadConfig()
    {
        return CustomConfig.Get("HotelLink", string.Empty, "FidelioOperaM87", "AccountingCategoryGroupMap", null, BusinessDomain.CurrentWorkstation.Id, true).FirstOrDefault();
    }

    public override string GetSettingsFolder() => "Hotelink";

    /// <summary>
    /// When already connected, only a keep-alive is sent. Otherwise it connects to the configured
    /// server and port, sends a keep-alive and then OP followed by three separators. Connection
    /// errors propagate to the caller.
    /// </summary>
    private void open()
    {
        if (client.IsConnected())
        {
            SendKeepAlive();
            return;
        }

        var configuration = HotelLinkConfiguration.Addin;
        client.Connect(configuration.Server, configuration.Port);
        SendKeepAlive();
        SendRequest(string.Format("OP{0}{0}{0}", FieldSeparator, FieldSeparator, FieldSeparator));
    }

    private void startPingTimer()
    {
        // Does nothing while disconnected. The first call creates the timer and later calls
        // restart its five-minute countdown, so keep-alives go out only after five idle minutes.
        lock (syncRoot)
        {
            if (!client.IsConnected())
            {
                return;
            }

            if (pingTimer is null)
            {
                pingTimer = new Timer(OnPingTimer, null, 300000, 300000);
                return;
            }

            pingTimer.Change(300000, 300000);
        }
    }

    private void stopPingTimer()
    {
        lock (syncRoot)
        {
            // A period of -1 pauses the timer without disposing it, so startPingTimer can re-arm
            // it.
            pingTimer?.Change(-1, -1);
        }
    }

    private void OnPingTimer(object state)
    {
        // Runs on a thread-pool thread. Errors are logged rather than thrown, because an unhandled
        // exception there would end the process.
        if (!client.IsConnected())
        {
            return;
        }

        try
        {
            SendKeepAlive();
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
        }
    }

    /// <summary>
    /// Closes only the socket; the timer may still fire, but its callback does nothing while
    /// disconnected.
    /// </summary>
    public override void Disconnect()
    {
        client.Disconnect();
    }

    private void SendKeepAlive()
    {
        // AD frame: SOH, AD, FS, the name padded to 9 plus 16 spaces, FS, STX, FS, ETX, EOT.
        // Unlike SendRequest it carries no checksum or counter.
        var terminalName = Str.PadOrTrimRight("MINIPOS", 9, ' ');
        var padding = string.Empty.PadRight(16);
        lock (syncRoot)
        {
            client.Send(encoding.GetBytes(string.Format("{0}AD{6}{1}{2}{6}{3}{6}{4}{5}", StartOfHeader, terminalName, padding, StartOfText, EndOfText, EndOfTransmission, FieldSeparator)));
            // The reply is read only to clear it from the socket and is discarded.
            ReadResponse();
        }
    }

    private string SendRequest(string command)
    {
        // If the exchange throws, startPingTimer is never reached and the timer stays stopped
        // until a later request succeeds.
        stopPingTimer();
        // The command follows the zero-padded terminal id and precedes RQ. The rest is fixed
        // fields, the counter, runs of separators and two ETX marks.
        var request = string.Format("RQRS{3}{0}{5}RQ{3}{1}{3}{2}{3}{4}{3}{3}{3}{3}{3}{3}{3}{3}{6}{3}{3}{3}{3}{3}{3}{3}{6}", new object[7] {
            Str.PadOrTrimRight("MINIPOS", 9, '0'),
            Str.PadOrTrimRight("MINIPOS", 16, ' '),
            StartOfText,
            FieldSeparator,
            (requestCounter++).ToString().PadLeft(2, '0'),
            command,
            EndOfText });
        List<byte> bytes = encoding.GetBytes(request).ToList();
        // Sum of the encoded bytes modulo 65535, taken before SOH is prepended, as four lowercase
        // hex digits. A byte sum of 70000 gives 4465, sent as 1171.
        var checksum = bytes.Sum(value => (int)value) % 65535;
        bytes.Insert(0, (byte)StartOfHeader);
        bytes.AddRange(encoding.GetBytes(checksum.ToString("x4").PadLeft(4, '0')));
        bytes.Add((byte)EndOfTransmission);
        string result;
        lock (syncRoot)
        {
            // Send and read share one lock so a timer keep-alive cannot take this reply.
            client.Send(bytes.ToArray());
            var response = ReadResponse();
            startPingTimer();
            result = response;
        }

        return result;
    }

    /// <summary>
    /// Reads byte by byte until EOT, dropping anything before SOH, so the result keeps both framing
    /// characters. Each timeout, access or socket error waits 100 ms and counts as a failure, and
    /// any byte read resets the count. Ten failures in a row, or 45 seconds in total, disconnect
    /// the socket and throw.
    /// </summary>
    private string ReadResponse()
    {
        var failures = 0;
        Exception lastError = null;
        var received = new List<byte>();
        var deadline = DateTime.Now.AddSeconds(45);
        while (failures < 10)
        {
            try
            {
                var value = client.ReadByte();
                lastError = null;
                failures = 0;
                if (received.Count > 0 || value == StartOfHeader)
                {
                    received.Add(value);
                }

                // An EOT that arrives before any SOH ends the read with an empty string.
                if (value == EndOfTransmission)
                {
                    break;
                }
            }
            catch (TimeoutException timeoutException)
            {
                lastError = timeoutException;
                Thread.Sleep(100);
                failures++;
            }
            catch (UnauthorizedAccessException accessException)
            {
                lastError = accessException;
                Thread.Sleep(100);
                failures++;
            }
            catch (SocketException socketException)
            {
                lastError = socketException;
                Thread.Sleep(100);
                failures++;
            }

            if (DateTime.Now > deadline)
            {
                client.Disconnect();
                throw new TimeoutException("Data read exceeded timeout.");
            }
        }

        if (lastError != null)
        {
            client.Disconnect();
            throw lastError;
        }

        return encoding.GetString(received.ToArray());
    }
}
