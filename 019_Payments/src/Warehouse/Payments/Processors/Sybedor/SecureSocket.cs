/*
 * Opens a TCP connection, wraps it in client-side TLS 1.2 and pushes received bytes to subscribers
 * from a background thread. Connect authenticates the stream before it starts ReceiveData, which
 * raises OnSocketData for each chunk read. Both callers and the reader thread use Close, which
 * raises OnSocketClosed once per connection. Write needs a live connection.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using Warehouse.Payments.Processors.Sybedor;

namespace Warehouse.Payments.Processors.Sybedor
{
	public class SecureSocket
	{
		private static Hashtable SocketPool = new Hashtable();

		public delegate void SocketDataHandler(byte[] data);
		private SocketDataHandler _onSocketData;
		public event SocketDataHandler OnSocketData
		{
			add { _onSocketData += value; }
			remove { _onSocketData -= value; }
		}

		public delegate void SocketClosedHandker();
		private SocketClosedHandker _onSocketClosed;
		public event SocketClosedHandker OnSocketClosed
		{
			add { _onSocketClosed += value; }
			remove { _onSocketClosed -= value; }
		}

		private TcpClient _Socket = null;

		/// <summary>
		/// Values equal the framework's SslProtocols flag values; for example, Default 240 is Ssl3
		/// 48 plus Tls 192.
		/// </summary>
		[Flags]
		public enum SSSslProtocols
		{
			None = 0,
			Ssl2 = 12,
			Ssl3 = 48,
			Tls = 192,
			Default = 240,
			Tls11 = 768,
			Tls12 = 3072,
		}
		[Flags]
		public enum SSSecurityProtocolType
		{
			Ssl3 = 48,
			Tls = 192,
			Tls11 = 768,
			Tls12 = 3072,
		}

		private SslStream _SslStream = null;

		// The following method is invoked by the RemoteCertificateValidationDelegate.
		public static bool ValidateServerCertificate(
			  object sender,
			  X509Certificate certificate,
			  X509Chain chain,
			  SslPolicyErrors sslPolicyErrors)
		{
			// Any policy error fails the handshake, so AuthenticateAsClient in Connect throws
			// AuthenticationException.
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			Console.WriteLine("Certificate error: {0}", sslPolicyErrors);

			return false;
		}

		public void Connect(string address, int port, string serverName)
		{
			_Socket = new TcpClient(address, port);
			Console.WriteLine("connect to " + address + ResourceStrings.GetLocalizedString(1533554387) + port.ToString());

			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			// Passing false for leaveInnerStreamOpen means that closing the SslStream also closes
			// the socket's network stream.
			_SslStream = new SslStream(
				_Socket.GetStream(),
				false,
				new RemoteCertificateValidationCallback(ValidateServerCertificate),
				null
			);

			try
			{
				SslProtocols protocol = SslProtocols.Tls12;
				_SslStream.AuthenticateAsClient(address, null, protocol, false);
				// The reader thread starts only after a successful handshake, and as a background
				// thread it does not keep the process alive.
				new Thread(ReceiveData) { IsBackground = true }.Start();
			}
			catch (AuthenticationException ae)
			{
				Console.WriteLine("Authentication failed: {0}", ae.Message);
				if (ae.InnerException != null)
					Console.WriteLine("Inner exception: {0}",
						ae.InnerException.Message);
				Console.WriteLine("Authentication failed - closing the connection.");
				_Socket.Close();
				_Socket = null;
				_SslStream.Close();
				_SslStream = null;

				throw;
			}
		}

		public void Close()
		{
			// The null check under the lock lets the reader thread and a caller both call Close;
			// only the first call tears down and raises OnSocketClosed.
			lock (this)
			{
				if (_Socket != null)
				{
					_SslStream.Close();
					_Socket.Close();
					_SslStream = null;
					_Socket = null;
					Console.WriteLine("close connection");
					if (_onSocketClosed != null)
						_onSocketClosed();
				}
			}
		}

		private void ReceiveData()
		{
			Thread.CurrentThread.Name = ResourceStrings.GetLocalizedString(1533554213);

			byte[] buf = new byte[2048];
			// A 60-second read timeout surfaces as an IOException whose inner SocketException is
			// TimedOut. The filter below lets it through, the bare catch absorbs it and the loop
			// reads again.
			_SslStream.ReadTimeout = 60000;
			while ((_Socket != null) && (_SslStream != null))
			{
				try
				{
					int bytes = _SslStream?.Read(buf, 0, buf.Length) ?? 0;
					// buf is reused, so each handler gets a copied slice holding just the bytes
					// read; zero bytes means the peer closed the stream.
					if (bytes > 0)
					{
						(_onSocketData)?.Invoke(buf.SubArray(0, bytes));
					}
					else
					{
						Close();
						break;
					}
				}
				catch (System.ObjectDisposedException)
				{
					Close();
					break;
				}
				catch (System.IO.IOException ex) when ((ex.InnerException as SocketException)?.SocketErrorCode != SocketError.TimedOut)
				{
					Close();
					break;
				}
				catch
				{
				}
			}
		}

		public void Write(byte[] buffer, int offset, int length)
		{
			_SslStream.Write(buffer, offset, length);
		}
	}
}
