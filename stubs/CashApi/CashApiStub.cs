// Stand-in for the FDMP's local CashAPI that 021's ObrarixTanzaniaDriver calls (not the real service):
// a small HTTP server on 127.0.0.1 that the device's address points the driver at. Every request must
// carry the Basic credentials it was made with (else 401). GET /info answers its registration (serial,
// TIN, name); POST /execute takes a receipt request, numbers it when its payment type is one of the five
// sale types and each line has a tax code A to E, and answers its number (else 400 with the fault);
// POST /job/print counts a printed day report. It answers through the common LoopbackHttpServer.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

public sealed class CashApiStub : LoopbackHttpServer
{
    private static readonly string[] saleTypes = { "cash", "card", "cheque", "id", "mobilemoney" };
    private readonly string credentials;
    private int receiptNumber;
    private int printed;

    /// <summary>The receipts taken, as sent.</summary>
    public ConcurrentQueue<JObject> Receipts { get; } = new ConcurrentQueue<JObject>();

    /// <summary>How many day reports it printed.</summary>
    public int Printed => printed;

    public string Url => Root.TrimEnd('/');

    public CashApiStub(string user, string password)
    {
        credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        if (context.Request.Headers["Authorization"] != "Basic " + credentials)
            return (401, ContentType, "{}");
        string path = context.Request.Url.AbsolutePath;
        if (context.Request.HttpMethod == "GET" && path == "/info")
            return (200, ContentType, new JObject { ["Serial"] = "10TZ200", ["TIN"] = "200", ["Name"] = "Shop" }.ToString());
        if (context.Request.HttpMethod == "POST" && path == "/job/print") {
            System.Threading.Interlocked.Increment(ref printed);
            return (200, ContentType, "{}");
        }
        if (context.Request.HttpMethod != "POST" || path != "/execute")
            return (404, ContentType, "{}");
        JObject receipt = JObject.Parse(body);
        if (!saleTypes.Contains((string) receipt["paymentType"]))
            return (400, ContentType, "unknown payment type");
        if (receipt["salesItems"].Any(i => !new[] { "A", "B", "C", "D", "E" }.Contains(((string) i["taxCode"] ?? "").ToUpperInvariant())))
            return (400, ContentType, "unknown tax code");
        Receipts.Enqueue(receipt);
        int number = System.Threading.Interlocked.Increment(ref receiptNumber);
        return (200, ContentType, new JObject { ["status"] = 200, ["data"] = new JObject { ["receiptNo"] = number, ["dc"] = number,
            ["totalAmount"] = receipt["totalAmount"], ["paymentType"] = receipt["paymentType"] } }.ToString());
    }
}
