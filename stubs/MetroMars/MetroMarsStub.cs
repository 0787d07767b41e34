// Stand-in for the METRO B2B document service (not the real server): a small HTTP server on
// 127.0.0.1 that MetroMarsConnector is pointed at by the "MetroMars.Server" setting. It serves the
// invoices it is given, to the client id and API key they were given for: the list (as JSON) of
// those issued between the dates asked for, one invoice as XML by its id, and it marks an invoice
// confirmed when its state is posted. A wrong key or an unknown invoice answers 403 or 404. It
// answers through the common LoopbackHttpServer; the tests compile both in.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

public sealed class MetroMarsStub : LoopbackHttpServer
{
    private readonly string clientId;
    private readonly string apiKey;

    public sealed class Invoice
    {
        public string Number;
        public DateTime Date;
        public string Issuer;
        public XDocument Xml;
        public bool Confirmed;
    }

    public ConcurrentDictionary<string, Invoice> Invoices { get; } = new ConcurrentDictionary<string, Invoice>();

    public string Url { get; }

    public MetroMarsStub(string clientId, string apiKey)
    {
        this.clientId = clientId;
        this.apiKey = apiKey;
        Url = Root.TrimEnd('/');
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        HttpListenerRequest request = context.Request;
        if (request.QueryString["clientId"] != clientId || request.QueryString["apiKey"] != apiKey)
            return (403, "text/plain", "Forbidden");
        string path = request.Url.AbsolutePath;
        if (request.HttpMethod == "GET" && path == "/rest/b2b/documents") {
            DateTime from = DateTime.ParseExact(request.QueryString["issueDateFrom"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime to = DateTime.ParseExact(request.QueryString["issueDateTo"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var documents = Invoices.Where(i => i.Value.Date.Date >= from && i.Value.Date.Date <= to).OrderBy(i => i.Key)
                .Select(i => new JObject {
                    ["documentId"] = i.Key, ["documentNumber"] = i.Value.Number, ["documentDate"] = i.Value.Date.ToString("yyyy-MM-dd"),
                    ["issuer"] = i.Value.Issuer, ["simplifiedClassificationDesc"] = i.Value.Confirmed ? "CONFIRMED" : "NEW"
                }).ToList();
            return (200, "application/json", new JObject { ["count"] = documents.Count, ["documents"] = new JArray(documents) }.ToString());
        }

        Match document = Regex.Match(path, "^/rest/b2b/documents/([^/]+)(/state)?$");
        if (!document.Success || !Invoices.TryGetValue(document.Groups[1].Value, out Invoice invoice))
            return (404, "text/plain", "Not found");
        if (request.HttpMethod == "GET" && !document.Groups[2].Success)
            return (200, "application/xml", invoice.Xml.ToString());
        if (request.HttpMethod == "POST" && document.Groups[2].Success) {
            invoice.Confirmed = true;
            return (200, "application/json", "{}");
        }
        return (405, "text/plain", "Method not allowed");
    }
}
