// Stand-in for the feedback server (not the real service): a small HTTP server on 127.0.0.1 that
// accepts the error report Feedback.exe posts through BinaryUploader, answers 200 and keeps every
// request it received in a folder: NNNN.bin holds the body as it came, NNNN.txt the method, path and
// content type, and NNNN.1, NNNN.2, NNNN.3 ... the parts that ArrayExtensions.EncodeRestParameters
// packed into the body (each a little-endian Int32 length, -1 for a null part, then its bytes).
// For a feedback report they are the sender (product, name, e-mail), the message and the error log.
// Usage: mono FeedbackServer.exe [prefix, default http://127.0.0.1:8790/] [folder, default ./received]
using System;
using System.IO;
using System.Net;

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
                File.WriteAllText (name + ".txt", string.Format ("{0} {1}\nContent-Type: {2}\n",
                    context.Request.HttpMethod, context.Request.Url.PathAndQuery, context.Request.ContentType));
                int parts = 0;
                body.Position = 0;
                var reader = new BinaryReader (body);
                while (body.Length - body.Position >= 4) {
                    int length = reader.ReadInt32 ();
                    if (length > body.Length - body.Position)
                        break;
                    File.WriteAllBytes (name + "." + ++parts, length < 0 ? new byte [0] : reader.ReadBytes (length));
                }
                Console.WriteLine ("{0} {1}: {2} bytes in {3} parts kept in {4}.*", context.Request.HttpMethod,
                    context.Request.Url.PathAndQuery, body.Length, parts, name);
                context.Response.StatusCode = 200;
                context.Response.Close ();
            }
        }
    }
}
