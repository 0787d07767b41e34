using System.Net.Sockets;
using System.Threading;

/// <summary>
/// A plain TCP connection to the acquirer's host that the PIN pad asks for: the bytes received are
/// handed to the data handlers, and the disconnect handlers hear when the host closes it.
/// </summary>
internal sealed class DeviceConnection
{
	public delegate void DataReceivedHandler(byte[] data);

	public delegate void DisconnectedHandler();

	private DataReceivedHandler dataReceived;

	private DisconnectedHandler disconnected;

	private TcpClient client;

	public void AddDataReceived(DataReceivedHandler handler)
	{
		dataReceived += handler;
	}

	public void AddDisconnected(DisconnectedHandler handler)
	{
		disconnected += handler;
	}

	public void Connect(string address, int port, string serverName)
	{
		client = new TcpClient(address, port);
		NetworkStream stream = client.GetStream();
		new Thread(() =>
		{
			byte[] buffer = new byte[2048];
			int read;
			try
			{
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					byte[] data = new byte[read];
					System.Array.Copy(buffer, data, read);
					dataReceived?.Invoke(data);
				}
			}
			catch (System.Exception)
			{
			}
			if (client != null)
				disconnected?.Invoke();
		}) { IsBackground = true }.Start();
	}

	public void Send(byte[] buffer, int offset, int length)
	{
		client.GetStream().Write(buffer, offset, length);
	}

	public void Disconnect()
	{
		TcpClient current = client;
		client = null;
		current?.Close();
	}
}
