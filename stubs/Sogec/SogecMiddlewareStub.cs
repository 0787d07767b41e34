// Stand-in for the ethysCARD middleware that 019's Sogec processor (TerminalPaymentProcessor and
// TerminalPaymentProcessor4) calls over HTTP (not the real middleware): a small JSON server on
// 127.0.0.1 that the processor's URL setting points at. A request whose Basic authorisation is not
// the user's token is refused (resultCode 401). DataPhone/Login opens the terminal named by the
// request's terminalId, DataPhone/Logout and DataPhone/Cancel close it; DataPhone/Settlement on an
// open terminal settles it and queues its totals receipt (the count of settlements of that terminal)
// as a message; GET DataPhone/GetMessage hands out the queued messages, one a call, in the middleware's
// reply form (four closing lines, then the message's JSON), and an empty body when none waits. Any
// other call, or a settlement with no terminal open, answers resultCode 400. The tests compile it in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

public sealed class SogecMiddlewareStub : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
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
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (listener.IsListening) {
            HttpListenerContext context;
            try {
                context = listener.GetContext();
            } catch (HttpListenerException) {
                return;
            } catch (ObjectDisposedException) {
                return;
            }
            string call = context.Request.Url.AbsolutePath.TrimStart('/');
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string answer;
            if (context.Request.Headers["Authorization"] != "Basic " + token)
                answer = Result("401");
            else if (call == "DataPhone/GetMessage")
                answer = messages.TryDequeue(out string message) ? message : string.Empty;
            else {
                lock (calls)
                    calls.Add(call);
                answer = Answer(call, JObject.Parse(body));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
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

    public void Dispose()
    {
        listener.Close();
    }
}
