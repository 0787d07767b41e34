// Stand-in for the VFD host's FTP server that the bureau-de-change upload queue (002 FtpUploadQueue)
// sends its receipts to: a small FTP server on 127.0.0.1 with one user, passive mode only, that
// keeps each file stored (STOR) under its folder and refuses a file that is there already (550).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Warehouse.Stubs
{
	public sealed class FtpStub : IDisposable
	{
		readonly TcpListener listener = new TcpListener (IPAddress.Loopback, 0);
		readonly string user;
		readonly string password;

		/// <param name="root">The folder the uploads are kept in; the client's paths are below it.</param>
		public FtpStub (string user, string password, string root)
		{
			this.user = user;
			this.password = password;
			Root = root;
			listener.Start ();
			new Thread (Accept) { IsBackground = true }.Start ();
		}

		public int Port => ((IPEndPoint) listener.LocalEndpoint).Port;

		public string Root { get; }

		void Accept ()
		{
			try {
				while (true) {
					TcpClient client = listener.AcceptTcpClient ();
					new Thread (() => Serve (client)) { IsBackground = true }.Start ();
				}
			} catch (SocketException) {
			} catch (ObjectDisposedException) {
			}
		}

		void Serve (TcpClient client)
		{
			using (client)
			using (var reader = new StreamReader (client.GetStream (), Encoding.ASCII))
			using (var writer = new StreamWriter (client.GetStream (), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" }) {
				string folder = "/";
				string givenUser = null;
				bool loggedIn = false;
				TcpListener passive = null;
				writer.WriteLine ("220 ready");
				try {
					string line;
					while ((line = reader.ReadLine ()) != null) {
						int space = line.IndexOf (' ');
						string command = (space < 0 ? line : line.Substring (0, space)).ToUpperInvariant ();
						string argument = space < 0 ? string.Empty : line.Substring (space + 1);
						switch (command) {
						case "USER":
							givenUser = argument;
							writer.WriteLine ("331 password please");
							continue;
						case "PASS":
							loggedIn = givenUser == user && argument == password;
							writer.WriteLine (loggedIn ? "230 logged in" : "530 login incorrect");
							continue;
						case "QUIT":
							writer.WriteLine ("221 bye");
							return;
						}
						if (!loggedIn) {
							writer.WriteLine ("530 not logged in");
							continue;
						}
						switch (command) {
						case "SYST":
							writer.WriteLine ("215 UNIX Type: L8");
							break;
						case "PWD":
							writer.WriteLine ("257 \"" + folder + "\"");
							break;
						case "CWD":
							folder = Combine (folder, argument);
							writer.WriteLine ("250 ok");
							break;
						case "TYPE":
						case "OPTS":
						case "NOOP":
							writer.WriteLine ("200 ok");
							break;
						case "PASV":
							passive?.Stop ();
							passive = new TcpListener (IPAddress.Loopback, 0);
							passive.Start ();
							int port = ((IPEndPoint) passive.LocalEndpoint).Port;
							writer.WriteLine ($"227 Entering Passive Mode (127,0,0,1,{port / 256},{port % 256})");
							break;
						case "STOR":
							string path = Path.Combine (Root, Combine (folder, argument).TrimStart ('/'));
							if (passive == null) {
								writer.WriteLine ("425 use PASV first");
								break;
							}
							if (File.Exists (path)) {
								writer.WriteLine ("550 file exists");
								passive.Stop ();
								passive = null;
								break;
							}
							writer.WriteLine ("150 ok to send");
							using (TcpClient data = passive.AcceptTcpClient ())
							using (var body = new MemoryStream ()) {
								data.GetStream ().CopyTo (body);
								Directory.CreateDirectory (Path.GetDirectoryName (path));
								File.WriteAllBytes (path, body.ToArray ());
							}
							passive.Stop ();
							passive = null;
							writer.WriteLine ("226 transfer complete");
							break;
						default:
							writer.WriteLine ("502 not implemented");
							break;
						}
					}
				} catch (IOException) {
				} finally {
					passive?.Stop ();
				}
			}
		}

		static string Combine (string folder, string path)
		{
			string combined = path.StartsWith ("/") ? path : folder.TrimEnd ('/') + "/" + path;
			return combined.Length > 1 ? combined.TrimEnd ('/') : combined;
		}

		public void Dispose ()
		{
			listener.Stop ();
		}
	}
}
