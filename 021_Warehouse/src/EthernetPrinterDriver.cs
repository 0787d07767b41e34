/*
 * Network driver add-in that sends one item record to a LAN label device. Connect sets address,
 * port and read timeout on the connector only when it is not yet connected, then defers to the
 * base class. SetItemInScale turns the item fields into a sequence of ESC-prefixed format strings
 * and sends them as UTF-8. It then reads bytes until a terminator string appears, the socket fails
 * or ten seconds pass. GetAttributes returns fixed attribute values.
 */
using System;
using System.Net.Sockets;
using System.Text;

using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// This class is responsible for communication with an electronic label scale over the network.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetPrinterDriver : ConnectorDriverBase<EthernetDeviceConnector>, IAddinDriver
{
	/// <inheritdoc />
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("Label CR-55LB LAN Printer", "Obrarix Co") };
	}

	/// <inheritdoc />
	public override SerializableDictionary<string, object> GetAttributes()
	{
		// A new dictionary is built on each call, so a caller changing its copy does not affect
		// later calls.
		var result = new SerializableDictionary<string, object>();
		result.Add("Do not find unique id command", true);
		result.Add("Default encoding", "windows-1251");
		result.Add("Do not support Currency Name Format command", true);
		result.Add("Expiration period code", 1025);
		return result;
	}

	/// <inheritdoc />
	public override void Connect(ConnectParametersCollection parameters)
	{
		// Settings are applied only before the first connection, so changed parameters do not
		// affect a connection that is already open.
		if (!Connector.IsConnected)
		{
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);
			Connector.ReadTimeout = 10000;
		}
		base.Connect(parameters);
	}

	/// <inheritdoc />
	public override void SetItemInScale(string name, string itemCode, double price, string expCode, string description, ItemExpirationPeriodProperty exp)
	{
		const char esc = '\u001B';

		// The expiration code picks one of two values for scalu, depending on whether it contains
		// a space.
		var scalu = expCode.Contains(" ") ? StringDecoder.GetString(442647029) : StringDecoder.GetString(442649926);
		// Backticks become line breaks, the item code is put in front, and the result is cut to
		// 500 characters; for example, code 12 with a`b gives 12 : a, a newline, then b.
		description = itemCode + " : " + description.Replace('`', '\n');
		if (description.Length > 500)
		{
			description = description.Substring(0, 500);
		}

		// The record number comes from the characters of name that pass char.IsDigit, so Item 042
		// gives 42. A zero number returns without sending anything.
		var plu = Convert.ToInt32(Str.Filter(name, char.IsDigit));
		if (plu == 0) return;

		StringBuilder builder = new StringBuilder();
		builder.AppendFormat(
			StringDecoder.GetString(442649934),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442649982),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442647481),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442647464),
			esc,
			plu);
		builder.AppendFormat(
			StringDecoder.GetString(442649955),
			esc);
		// At most the first 7 characters of the expiration code are sent.
		builder.AppendFormat(
			StringDecoder.GetString(442649874),
			esc,
			expCode.Substring(0, Math.Min(7, expCode.Length)));
		// The price is sent in hundredths, so 3.49 becomes 349.
		builder.AppendFormat(
			StringDecoder.GetString(442649703),
			esc,
			Math.Round(price * 100));
		builder.AppendFormat(
			StringDecoder.GetString(442649616),
			esc,
			1);
		builder.AppendFormat(
			StringDecoder.GetString(442649689),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442649868),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442649907),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442649890),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442650065),
			esc,
			description);
		builder.AppendFormat(
			StringDecoder.GetString(442649648),
			esc,
			scalu);
		builder.AppendFormat(
			StringDecoder.GetString(442649633),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442649840),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442649831),
			esc);
		builder.AppendFormat(
			StringDecoder.GetString(442649780),
			esc);
		// The whole record goes out in one message, encoded as UTF-8.
		Connector.SendMessage(System.Text.Encoding.UTF8.GetBytes(builder.ToString()));

		// Wait for response with timeout
		var timeoutTime = DateTime.Now.AddSeconds(10);
		// The reply is expected to end with this ESC-prefixed marker string.
		var response = string.Format(StringDecoder.GetString(442649786), esc);
		var receivedData = new StringBuilder();

		// Receive response until timeout or timeout condition
		while (DateTime.Now < timeoutTime)
		{
			try
			{
				// Each received byte is cast straight to a char, so the marker is matched byte by
				// byte.
				receivedData.Append((char)Connector.ReceiveByte());
			}
			catch (SocketException)
			{
				// Socket closed or error - connection is no longer available
				break;
			}

			// The method returns the same way whether the marker arrives, the socket fails or time
			// runs out, so the caller gets no error when the reply is missing.
			if (receivedData.ToString().EndsWith(response))
			{
				break;
			}
		}
	}
}
