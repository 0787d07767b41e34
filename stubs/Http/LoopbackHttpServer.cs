// The common part of the HTTP stand-ins (019's mobile-money gateway and ethysCARD middleware, 012's
// RS.GE waybill service, 003's Navision and METRO services), not a real server: an HttpListener on a
// free port of 127.0.0.1 that hands each request and its body to the stand-in and writes the stand-in's
// answer back with its status code (200 and JSON unless it says otherwise). The tests compile it in.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public abstract class LoopbackHttpServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();

    /// <summary>The server's root address, ending in "/".</summary>
    protected string Root { get; }

    protected LoopbackHttpServer(AuthenticationSchemes schemes = AuthenticationSchemes.Anonymous)
    {
        listener.AuthenticationSchemes = schemes;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        Root = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Root);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>The answer to a request whose body is given.</summary>
    protected virtual string Answer(HttpListenerRequest request, string body) => throw new NotSupportedException();

    /// <summary>The status code, content type and text of the answer to a request whose body is given.</summary>
    protected virtual (int, string, string) Answer(HttpListenerContext context, string body) =>
        (200, ContentType, Answer(context.Request, body));

    /// <summary>The content type of the answers.</summary>
    protected virtual string ContentType => "application/json";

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
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            (int status, string type, string text) = Answer(context, body);
            byte[] answer = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
