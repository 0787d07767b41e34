using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Text;
using Warehouse.Business;
using Warehouse.Data;

/// <summary>
/// Sends one JSON request per TCP connection and reads back one JSON object. Every call returns
/// null on a network or parse failure instead of throwing.
/// </summary>
sealed class RpcClient
{
    readonly string ip;
    readonly int port;

    public RpcClient(string ip, int port = 6688)
    {
        this.ip = ip;
        this.port = port;
    }

    public JObject QueryStatus()
    {
        var message = new JObject()
        {
            [StringResolver.Lookup(-1335695223)] = 10
        };

        return SendMessageToServer(message);
    }

    public JObject RequestSession(string id)
    {
        var message = new JObject()
        {
            [StringResolver.Lookup(-1335695223)] = 31,
            [StringResolver.Lookup(-1335695169)] = id
        };

        return SendMessageToServer(message);
    }

    public JObject RequestUpdate(string id)
    {
        var message = new JObject()
        {
            [StringResolver.Lookup(-1335695223)] = 104,
            [StringResolver.Lookup(-1335695169)] = id
        };

        return SendMessageToServer(message);
    }

    public JObject SubmitRecord(
        string id, string reference, int quantity)
    {
        var message = new JObject()
        {
            [StringResolver.Lookup(-1335695223)] = 106,
            [StringResolver.Lookup(-1335695169)] = id,
            [StringResolver.Lookup(-1335695196)] = reference,
            [StringResolver.Lookup(-1335695190)] = quantity
        };

        return SendMessageToServer(message);
    }

    /// <summary>
    /// Opens a new socket per request and always disposes it. Send waits at most 5 s and each
    /// Receive at most 10 s.
    /// </summary>
    JObject SendMessageToServer(JObject message)
    {
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
            ProtocolType.Tcp);
        try
        {
            socket.ReceiveTimeout = 10000;
            socket.SendTimeout = 5000;
            try
            {
                socket.Connect(ip, port);

                string json = message.ToString(Newtonsoft.Json.Formatting.None);
                byte[] data = Encoding.UTF8.GetBytes(json);

                socket.Send(data);

                byte[] buffer = new byte[4096];
                int received;
                StringBuilder responseBuilder = new StringBuilder();

                do
                {
                    // Reading continues only while a full 4096-byte buffer arrives. A shorter read
                    // is taken as the end of the reply.
                    received = socket.Receive(buffer);
                    if (received > 0)
                    {
                        // Each chunk is decoded on its own, so a multibyte UTF-8 character split
                        // across chunks turns into replacement characters.
                        responseBuilder.Append(Encoding.UTF8.GetString(buffer, 0, received));
                    }
                } while (received == 4096);

                string response = responseBuilder.ToString();

                // An empty reply, including one where the peer closes without sending, gives null
                // instead of a parse error.
                return string.IsNullOrEmpty(response) ? null : JObject.Parse(response);
            }
            catch (SocketException ex)
            {
                ErrorHandling.LogError(string.Format(
                    StringResolver.Lookup(-1335695016), ip, port, ex.Message), ErrorSeverity.Warning);
                return null;
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                ErrorHandling.LogError(string.Format(
                    StringResolver.Lookup(-1335695080), ip, port, ex.Message), ErrorSeverity.Warning);
                return null;
            }
        }
        finally
        {
            socket.Dispose();
        }
    }
}
