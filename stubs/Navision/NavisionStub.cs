// Stand-in for a Navision (Dynamics NAV) web service (not the real server): a small HTTP server on
// 127.0.0.1 that NavisionConnector is pointed at by its endpoint URL setting. It lets in one user
// (Basic authentication, with or without a "DOMAIN\" in front of the name) and keeps the sales
// invoice headers and lines posted to it in memory: a header whose No it already holds, or a line
// whose Document_No and Line_No it already holds, is refused with NAV's duplicate key error; a line
// of a header it does not hold is refused as an error. It answers through the common
// LoopbackHttpServer; the tests compile both in.
using System;
using System.Collections.Concurrent;
using System.Net;
using Newtonsoft.Json.Linq;

public sealed class NavisionStub : LoopbackHttpServer
{
    private readonly string user;
    private readonly string password;

    public ConcurrentDictionary<string, JObject> Headers { get; } = new ConcurrentDictionary<string, JObject>();

    public ConcurrentDictionary<string, JObject> Lines { get; } = new ConcurrentDictionary<string, JObject>();

    public string Url { get; }

    public NavisionStub(string user, string password) : base(AuthenticationSchemes.Basic)
    {
        this.user = user;
        this.password = password;
        Url = Root + "NAV/ODataV4";
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        var identity = context.User?.Identity as HttpListenerBasicIdentity;
        string name = identity?.Name ?? string.Empty;
        if (name.Contains("\\"))
            name = name.Substring(name.IndexOf('\\') + 1);
        if (name != user || identity.Password != password)
            return (401, ContentType, "{\"error\":{\"message\":\"The user name or password is not correct.\"}}");
        (int status, string answer) = Answer(context.Request.Url.AbsolutePath, JObject.Parse(body));
        return (status, ContentType, answer);
    }

    private (int, string) Answer(string path, JObject posted)
    {
        if (path.EndsWith("/NavisionSalesInvoiceHeaders")) {
            string number = (string) posted["No"];
            return Headers.TryAdd(number, posted) ? (201, posted.ToString()) : Duplicate("Sales Header", number);
        }
        if (path.EndsWith("/NavisionSalesInvoiceLines")) {
            string document = (string) posted["Document_No"];
            if (!Headers.ContainsKey(document))
                return (400, "{\"error\":{\"message\":\"The Sales Header does not exist. Identification fields and values: No.='" + document + "'\"}}");
            string key = document + "/" + (string) posted["Line_No"];
            return Lines.TryAdd(key, posted) ? (201, posted.ToString()) : Duplicate("Sales Line", key);
        }
        return (404, "{\"error\":{\"message\":\"No such resource.\"}}");
    }

    private static (int, string) Duplicate(string table, string key) =>
        (400, "{\"error\":{\"message\":\"The record in table " + table + " already exists (" + key + "): violation of unique constraint.\"}}");
}
