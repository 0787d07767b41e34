/*
 * Wraps a TCP socket with timed connecting, sending and byte-by-byte reading. Connect tries each
 * address for the host in turn, keeps the first one that connects within the connect timeout, and
 * applies the receive and send timeouts to it. ReadByte returns bytes from a queue filled by the
 * last Receive. Send and Disconnect clear that queue, so bytes left over from an earlier reply are
 * never read after a new request. Timeouts changed through the setters take effect only at the
 * next Connect.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Warehouse.Business;

internal sealed class SocketClient
{
	private Socket _socket;
	/// <summary>
	/// Bytes already received but not yet returned by ReadByte.
	/// </summary>
	private readonly Queue<byte> _readQueue = new Queue<byte>();

	/// <summary>
	/// All three timeouts are in milliseconds.
	/// </summary>
	private int _connectionTimeout = 5000;
	private int _receiveTimeout = 5000;
	private int _sendTimeout = 5000;

	public int GetConnectTimeout()
	{
		return _connectionTimeout;
	}

	public void SetConnectTimeout(int value)
	{
		_connectionTimeout = value;
	}

	public int GetReceiveTimeout()
	{
		return _receiveTimeout;
	}

	public void SetReceiveTimeout(int value)
	{
		_receiveTimeout = value;
	}

	public int GetSendTimeout()
	{
		return _sendTimeout;
	}

	public void SetSendTimeout(int value)
	{
		_sendTimeout = value;
	}

	public bool IsConnected()
	{
		return _socket != null && _socket.Connected;
	}

	public void Connect(string host, int port)
	{
		// Drops any current connection and buffered bytes before connecting again.
		Disconnect();

		IPHostEntry hostEntry;
		// An IP literal skips DNS and is tried as the only address.
		if (IPAddress.TryParse(host, out IPAddress parsedIP))
		{
			hostEntry = new IPHostEntry { AddressList = new IPAddress[] { parsedIP } };
		}
		else
		{
			hostEntry = Dns.GetHostEntry(host);
		}

		foreach (IPAddress currentAddress in hostEntry.AddressList)
		{
			IPEndPoint endPoint = new IPEndPoint(currentAddress, port);

			Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			AutoResetEvent autoResetEvent = new AutoResetEvent(false);
			socket.BeginConnect(endPoint, (asyncResult) => { autoResetEvent.Set(); }, null);

			// An attempt still pending after the timeout is closed and the next address tried; if
			// every address fails, a SocketException is thrown.
			autoResetEvent.WaitOne(_connectionTimeout, false);
			if (socket.Connected)
			{
				socket.ReceiveTimeout = _receiveTimeout;
				socket.SendTimeout = _sendTimeout;
				_socket = socket;
				return;
			}
			socket.Close();
		}

		throw new SocketException();
	}

	public void Disconnect()
	{
		Socket s = _socket;
		_socket = null;
		_readQueue.Clear();
		if(s == null)
		{
			return;
		}
		try
		{
			s.Shutdown(SocketShutdown.Both);
		}
		catch { }
		try
		{
			s.Close();
		}
		catch { }
	}

	public void Send(byte[] bytes)
	{
		if (!IsConnected())
		{
			throw new SocketException();
		}
		// Discards unread bytes so the next ReadByte waits for the reply to this send.
		_readQueue.Clear();
		_socket.Send(bytes);
	}

	public byte ReadByte()
	{
		if(_readQueue.Count > 0)
		{
			return _readQueue.Dequeue();
		}
		if (!IsConnected())
		{
			throw new SocketException();
		}
		byte[] data = new byte[4096];

		int read = _socket.Receive(data, SocketFlags.None);
		// A zero-byte read means the peer closed the connection, so it is turned into a
		// SocketException.
		if(read == 0)
		{
			throw new SocketException(10054);
		}

		// Returns the first byte now and queues the rest: a read of 3 bytes returns data[0], and
		// the next two calls get data[1] and data[2] without touching the socket.
		for(int i = 1; i < read; i++)
		{
			_readQueue.Enqueue(data[i]);
		}

		return data[0];
	}
}
