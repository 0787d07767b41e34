// Stand-in for the feedback server (not the real service): a small HTTP server on 127.0.0.1 that
// accepts the error report Feedback.exe posts through BinaryUploader, answers 200 and keeps every
// request it received in a folder: NNNN.bin holds the body as it came, NNNN.txt the method, path,
// content type and the body's text.
// Usage: mono FeedbackServer.exe [prefix, default http://127.0.0.1:8790/] [folder, default ./received]
using System;
using System.IO;
using System.Net;
using System.Text;

namespace FeedbackServer
{
    static class Program
    {
        static void Main (string [] args)
        {
            string prefix = args.Length > 0 ? args [0] : "http://127.0.0.1:8790/";
            string folder = Path.GetFullPath (args.Length > 1 ? args [1] : "received");
            Directory.CreateDirectory (folder);
            var listener = new HttpListener ();
            listener.Prefixes.Add (prefix);
            listener.Start ();
            Console.WriteLine ("Feedback stand-in listening on {0}, keeping uploads in {1}", prefix, folder);
            for (int count = Directory.GetFiles (folder, "*.bin").Length + 1; ; count++) {
                HttpListenerContext context = listener.GetContext ();
                var body = new MemoryStream ();
                context.Request.InputStream.CopyTo (body);
                string name = Path.Combine (folder, count.ToString ("0000"));
                File.WriteAllBytes (name + ".bin", body.ToArray ());
                File.WriteAllText (name + ".txt", string.Format ("{0} {1}\nContent-Type: {2}\n\n{3}",
                    context.Request.HttpMethod, context.Request.Url.PathAndQuery,
                    context.Request.ContentType, Encoding.UTF8.GetString (body.ToArray ())));
                Console.WriteLine ("{0} {1}: {2} bytes kept in {3}.bin", context.Request.HttpMethod,
                    context.Request.Url.PathAndQuery, body.Length, name);
                context.Response.StatusCode = 200;
                context.Response.Close ();
            }
        }
    }
}
