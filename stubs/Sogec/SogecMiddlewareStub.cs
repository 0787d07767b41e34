// Stand-in for the ethysCARD middleware that 019's Sogec processor (TerminalPaymentProcessor and
// TerminalPaymentProcessor4) calls over HTTP (not the real middleware): a small JSON server on
// 127.0.0.1 that the processor's URL setting points at. A request whose Basic authorisation is not
// the user's token is refused (resultCode 401). DataPhone/Login opens the terminal named by the
// request's terminalId, DataPhone/Logout and DataPhone/Cancel close it; DataPhone/Settlement on an
// open terminal settles it and queues its totals receipt (the count of settlements of that terminal)
// as a message; GET DataPhone/GetMessage hands out the queued messages, one a call, in the middleware's
// reply form (four closing lines, then the message's JSON), and an empty body when none waits. Any
// other call, or a settlement with no terminal open, answers resultCode 400. The tests compile it in.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

public sealed class SogecMiddlewareStub : LoopbackHttpServer
{
    private readonly string token;
    private readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
    private readonly Dictionary<string, int> settlements = new Dictionary<string, int>();
    private readonly List<string> calls = new List<string>();
    private string openTerminal;

    public string Url { get; }

    /// <summary>The calls taken, but the polls of GetMessage, in order.</summary>
    public string[] Calls
    {
        get { lock (calls) return calls.ToArray(); }
    }

    public int WaitingMessages => messages.Count;

    public SogecMiddlewareStub(string token)
    {
        this.token = token;
        Url = Root;
    }

    protected override string Answer(HttpListenerRequest request, string body)
    {
        string call = request.Url.AbsolutePath.TrimStart('/');
        if (request.Headers["Authorization"] != "Basic " + token)
            return Result("401");
        if (call == "DataPhone/GetMessage")
            return messages.TryDequeue(out string message) ? message : string.Empty;
        lock (calls)
            calls.Add(call);
        return Answer(call, JObject.Parse(body));
    }

    private string Answer(string call, JObject request)
    {
        switch (call) {
            case "DataPhone/Login":
                openTerminal = (string) request["params"]?["terminalId"];
                return Result(openTerminal == null ? "400" : "200");
            case "DataPhone/Logout":
            case "DataPhone/Cancel":
                openTerminal = null;
                return Result("200");
            case "DataPhone/Settlement":
                if (openTerminal == null)
                    return Result("400");
                settlements[openTerminal] = settlements.TryGetValue(openTerminal, out int count) ? count + 1 : 1;
                var receipt = new JObject { ["eventName"] = "print", ["properties"] = new JObject { ["data"] = "SETTLEMENT " + settlements[openTerminal] + "\r\nTERMINAL " + openTerminal } };
                messages.Enqueue("<//Response>\r\n<//retMessage>\r\n<//Response>\r\n<//retMessage>\r\n" + receipt.ToString(Newtonsoft.Json.Formatting.None));
                return Result("200");
            default:
                return Result("400");
        }
    }

    private static string Result(string code) => new JObject { ["resultCode"] = code }.ToString();
}
