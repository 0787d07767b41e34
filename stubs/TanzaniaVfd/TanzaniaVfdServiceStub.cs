// Stand-in for the tax authority's online fiscal device service that 021's TanzaniaVfdDriver talks to
// (not the real service): a small HTTP server on 127.0.0.1 that the setting TanzaniaVFDServiceUrl
// points the driver at. POST /Invoice/API/b2t/Activate registers the REGDATA it receives (its TIN and
// REGID) and answers the registration with a user and password made for it; POST .../Login takes the
// password grant of a registered user, answers a bearer token and the device's state in the Status and
// Error-Code headers ("ACK"/"0"; "AUTH"/"1" for a user it does not know); POST .../TestFiscalize keeps
// a signed Z report sent with a token it gave and answers its serial, number and total with code 0,
// code 1 for a report without a signature. It answers through the common LoopbackHttpServer; the tests
// compile both in.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Xml.Linq;

public sealed class TanzaniaVfdServiceStub : LoopbackHttpServer
{
    private readonly ConcurrentDictionary<string, string> users = new ConcurrentDictionary<string, string>();
    private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

    /// <summary>The Z reports received and accepted, as sent.</summary>
    public ConcurrentQueue<XElement> ZReports { get; } = new ConcurrentQueue<XElement>();

    public string Url => Root.TrimEnd('/');

    /// <summary>Registers a device's user with its password, as an activation does.</summary>
    public void AddUser(string userName, string password) => users[userName] = password;

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        string path = context.Request.Url.AbsolutePath;
        if (path.EndsWith("/Activate"))
        {
            XElement data = XDocument.Parse(body).Root?.Element("REGDATA");
            if (data == null)
                return (400, "application/xml", "<EFDResponse><RegistrationResponse><AckCode>1</AckCode><AckMessage>No REGDATA</AckMessage></RegistrationResponse></EFDResponse>");
            string tin = (string) data.Element("TIN"), regId = (string) data.Element("REGID");
            string user = "vfd" + tin, password = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            AddUser(user, password);
            return (200, "application/xml", new XElement("EFDResponse", new XElement("RegistrationResponse",
                new XElement("AckCode", "0"), new XElement("TIN", tin), new XElement("RegId", regId), new XElement("Serial", regId),
                new XElement("ReceiptCode", regId.Substring(0, Math.Min(5, regId.Length))), new XElement("UserName", user),
                new XElement("Password", password))).ToString(SaveOptions.DisableFormatting));
        }
        if (path.EndsWith("/Login"))
        {
            var form = body.Split('&').Select(pair => pair.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
            bool known = form.TryGetValue("username", out string user) && form.TryGetValue("password", out string password) &&
                form.TryGetValue("grant_type", out string grant) && grant == "password" && users.TryGetValue(user, out string kept) && kept == password;
            context.Response.Headers["Status"] = known ? "ACK" : "AUTH";
            context.Response.Headers["Error-Code"] = known ? "0" : "1";
            if (!known)
                return (401, "application/json", "{\"error\":\"invalid_grant\"}");
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return (200, "application/json", "{\"access_token\":\"" + token + "\",\"token_type\":\"bearer\",\"expires_in\":3600}");
        }
        string authorization = context.Request.Headers["Authorization"] ?? string.Empty;
        if (!tokens.ContainsKey(authorization.Split(' ').Last()))
            return (403, "application/json", "{\"error\":\"token\"}");
        if (path.EndsWith("/TestFiscalize"))
        {
            XElement report = XDocument.Parse(body).Root;
            XElement z = report?.Element("Z");
            bool signed = !string.IsNullOrEmpty((string) report?.Element("EFDMS_SIGNATURE"));
            if (signed)
                ZReports.Enqueue(report);
            return (200, "application/xml", new XElement("result", new XElement("properties",
                new XElement("fiscal", (string) z?.Element("EFDSerial")), new XElement("branch", (string) z?.Element("EFDSeq")),
                new XElement("total_cash", (string) z?.Element("Summary")?.Element("IEC")), new XElement("total_card", signed ? "0" : "1"),
                new XElement("total_sale_hrn", signed ? "Z report received" : "Z report not signed"))).ToString(SaveOptions.DisableFormatting));
        }
        return (404, "application/json", "{}");
    }
}
