// Stand-in for the fiscal device's REST service that 021's FiscalDeviceDriver ("Obrarix Rest API")
// talks to (not the real service): a small HTTP server on 127.0.0.1 that the device's network address
// and port settings point the driver at. Every request must carry the Basic credentials it was made
// with (else 401). GET /time answers its clock; POST /api/unifieditems registers an item and answers
// its new code (CAT1, CAT2 ...); PUT /api/unifieditems/{code} updates a registered item (404 for
// another); POST /api/receipts numbers a receipt whose lines all name registered items and answers it
// with its number, total and a signature made from them (400 with a message for an unknown item).
// It answers through the common LoopbackHttpServer; the tests compile both in.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

public sealed class FiscalRestApiStub : LoopbackHttpServer
{
    private readonly string credentials;
    private readonly ConcurrentDictionary<string, JObject> items = new ConcurrentDictionary<string, JObject>();
    private int receiptNumber;

    /// <summary>The receipts taken, as sent.</summary>
    public ConcurrentQueue<JObject> Receipts { get; } = new ConcurrentQueue<JObject>();

    public int Port => new Uri(Root).Port;

    public FiscalRestApiStub(string user, string password)
    {
        credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        if (context.Request.Headers["Authorization"] != "Basic " + credentials)
            return (401, ContentType, "{\"status\":401}");
        string path = context.Request.Url.AbsolutePath;
        string method = context.Request.HttpMethod;
        if (method == "GET" && path == "/time")
            return (200, ContentType, new JObject { ["time"] = DateTime.Now.ToString("s") }.ToString());
        if (method == "POST" && path == "/api/unifieditems")
        {
            string code = "CAT" + (items.Count + 1);
            items[code] = JObject.Parse(body);
            return (200, ContentType, new JObject { ["status"] = 200, ["data"] = new JObject { ["itemCode"] = code } }.ToString());
        }
        if (method == "PUT" && path.StartsWith("/api/unifieditems/"))
        {
            string code = path.Substring("/api/unifieditems/".Length);
            if (!items.ContainsKey(code))
                return (404, ContentType, "{\"status\":404}");
            items[code] = JObject.Parse(body);
            return (200, ContentType, "{\"status\":200}");
        }
        if (method == "POST" && path == "/api/receipts")
        {
            JObject receipt = JObject.Parse(body);
            string unknown = receipt["salesItems"]?.Select(line => (string) line["itemCode"]).FirstOrDefault(code => !items.ContainsKey(code ?? string.Empty));
            if (receipt["salesItems"] == null || unknown != null)
                return (400, ContentType, new JObject { ["status"] = 400, ["message"] = "Unknown item " + unknown }.ToString());
            Receipts.Enqueue(receipt);
            int number = System.Threading.Interlocked.Increment(ref receiptNumber);
            double total = (double) receipt["totalAmount"];
            string signature = Convert.ToBase64String(Encoding.UTF8.GetBytes(receipt["traderInvoiceNo"] + "|" + number + "|" + total.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
            return (200, ContentType, new JObject { ["status"] = 200, ["data"] = new JObject {
                ["invoiceNo"] = number, ["traderInvoiceNo"] = receipt["traderInvoiceNo"], ["totalAmount"] = total, ["signature"] = signature,
                ["scdcId"] = "SCDC-127", ["scuReceiptNo"] = number, ["invoiceVerificationUrl"] = Root + "verify/" + number } }.ToString());
        }
        return (404, ContentType, "{\"status\":404}");
    }
}
