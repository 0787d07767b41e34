// Stand-in for the FINA accounting service's connection API (not the real server): a small HTTP
// server on 127.0.0.1 that FinaConnector is pointed at by its Fina.Url setting. It signs in one
// user (a login gives a token, which every other call must carry as a Bearer token), lists the
// customers, products, users, stores, POS terminals and cash registers it holds, adds the customers
// and products posted to it, and keeps the sale documents and payments posted to it, giving each
// thing posted the next id. The tests compile it in with the common LoopbackHttpServer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

public sealed class FinaStub : LoopbackHttpServer
{
    private const string Api = "/api/fina_connection/v1/";
    private readonly string login;
    private readonly string password;
    private readonly string token = Guid.NewGuid().ToString("N");
    private int lastId;

    public ConcurrentDictionary<string, List<JObject>> Posted { get; } = new ConcurrentDictionary<string, List<JObject>>();

    public string Url => Root.TrimEnd('/');

    public FinaStub(string login, string password, string userName, string cashName)
    {
        this.login = login;
        this.password = password;
        Add("users", new JObject { ["name"] = userName });
        Add("cashes", new JObject { ["name"] = cashName });
    }

    private JObject Add(string list, JObject posted)
    {
        posted["id"] = System.Threading.Interlocked.Increment(ref lastId);
        List<JObject> kept = Posted.GetOrAdd(list, _ => new List<JObject>());
        lock (kept)
            kept.Add(posted);
        return posted;
    }

    private JArray List(string list)
    {
        List<JObject> kept = Posted.GetOrAdd(list, _ => new List<JObject>());
        lock (kept)
            return new JArray(kept.ToArray<object>());
    }

    protected override (int, string, string) Answer(HttpListenerContext context, string body)
    {
        string path = context.Request.Url.AbsolutePath;
        if (!path.StartsWith(Api))
            return (404, ContentType, "{\"ex\":\"No such resource.\"}");
        string resource = path.Substring(Api.Length);
        if (resource == "authentication") {
            JObject credentials = JObject.Parse(body);
            return (string) credentials["login"] == login && (string) credentials["password"] == password
                ? (200, ContentType, new JObject { ["token"] = token }.ToString())
                : (200, ContentType, "{\"ex\":\"Wrong login or password.\"}");
        }
        if (context.Request.Headers["Authorization"] != "Bearer " + token)
            return (401, ContentType, "{\"ex\":\"Not signed in.\"}");
        if (context.Request.HttpMethod == "GET") {
            string key = resource == "customers" ? "contragents" : resource == "pos_terminals" ? "terminals" : resource == "cashes" ? "Cashes" : resource;
            return (200, ContentType, new JObject { [key] = List(resource) }.ToString());
        }
        return (200, ContentType, new JObject { ["id"] = Add(resource, JObject.Parse(body))["id"] }.ToString());
    }
}
