/*
 * Pushes one item record to a networked scale. The record is a single UTF-8 text message built
 * from StringDecoder format strings, each fed the ESC character. After sending, the driver reads
 * the reply one byte at a time for up to 10 seconds, until the buffer ends with an expected end
 * tag. A reply that never completes is logged rather than thrown. Connect must run first, because
 * it sets the address, port and read timeout that every send and ReceiveByte depend on.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Warehouse.Business;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class EthernetScaleDriver2 : ConnectorDriverBase<EthernetDeviceConnector>
{
	/// <summary>
	/// Both entries share the same first argument and differ only in the second.
	/// </summary>
	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442647539), StringDecoder.GetString(442650277)),
			new DeviceInfo(StringDecoder.GetString(442647539), StringDecoder.GetString(442650451))
		};
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var result = new SerializableDictionary<string, object>();

		result.Add(StringDecoder.GetString(442647688), true);
		result.Add(StringDecoder.GetString(442647715), StringDecoder.GetString(442647873));
		result.Add(StringDecoder.GetString(442647081), true);
		result.Add(StringDecoder.GetString(442647233), 1025);

		return result;
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);

			// The timeout is set only when not yet connected, and every ReceiveByte call in
			// SetItemInScale works under it.
			Connector.ReadTimeout = 10000;
		}
		base.Connect(parameters);
	}

	public override void SetItemInScale(string Barcode, string PLU, double Price, string ValidityDate, string ItemsText, ItemExpirationPeriodProperty expirationPeriod)
	{
		// TAB holds the ESC character 0x1b, not a tab. It is argument {0} of every format string
		// below and of the end tag.
		const char TAB = '\x1b';
		const int CONNECTION_TIMEOUT = 10;

		// Picks one of two fixed strings depending on whether ValidityDate contains a given
		// substring. The choice is written into the record further down. A null ValidityDate
		// throws here.
		var speedScale = ValidityDate.Contains(StringDecoder.GetString(442646989)) ? StringDecoder.GetString(442647029) : StringDecoder.GetString(442647443);
		// The PLU and a separator are prefixed, and backticks become line breaks. The
		// 500-character cap applies after the prefix is added, so a long PLU eats into the text:
		// 600 combined characters keep only the first 500.
		ItemsText = PLU + StringDecoder.GetString(442647451) + ItemsText.Replace('`', '\n');
		if (ItemsText.Length > 500)
			ItemsText = ItemsText.Substring(0, 500);

		// Only the barcode's digits are kept, so "20-0123" becomes 200123. A value above
		// 2147483647 makes Convert.ToInt32 throw OverflowException. A result of 0 returns before
		// anything is sent or logged.
		var number = Convert.ToInt32(Str.Filter(Barcode, char.IsDigit));
		if (number == 0)
			return;

		var sb = new StringBuilder();
		sb.AppendFormat(StringDecoder.GetString(442647427), TAB);
		sb.AppendFormat(StringDecoder.GetString(442647481), TAB);
		sb.AppendFormat(StringDecoder.GetString(442647464), TAB, number);

		sb.AppendFormat(StringDecoder.GetString(442650446), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650493), TAB);
		// The price is sent in hundredths and rounded, so 3.456 becomes 345.6, which becomes 346.
		sb.AppendFormat(StringDecoder.GetString(442649703), TAB, Math.Round(Price * 100));

		sb.AppendFormat(StringDecoder.GetString(442650476), TAB);
		sb.AppendFormat(StringDecoder.GetString(442649955), TAB);
		sb.AppendFormat(StringDecoder.GetString(442649831), TAB);

		// Writes the expiration period in days, or 0 when no period is given.
		sb.AppendFormat(StringDecoder.GetString(442649616), TAB, expirationPeriod?.GetPeriodInDays() ?? 0);
		sb.AppendFormat(StringDecoder.GetString(442650387), TAB);

		// The first seven characters of ValidityDate are sent. A shorter string makes Substring
		// throw ArgumentOutOfRangeException.
		sb.AppendFormat(StringDecoder.GetString(442649672), TAB, ValidityDate.Substring(0, 7));
		sb.AppendFormat(StringDecoder.GetString(442649689), TAB);

		sb.AppendFormat(StringDecoder.GetString(442649868), TAB);
		sb.AppendFormat(StringDecoder.GetString(442649907), TAB);
		sb.AppendFormat(StringDecoder.GetString(442649890), TAB);

		sb.AppendFormat(StringDecoder.GetString(442650370), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650417), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650400), TAB);

		sb.AppendFormat(StringDecoder.GetString(442649840), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650583), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650566), TAB);

		sb.AppendFormat(StringDecoder.GetString(442649648), TAB, speedScale);
		sb.AppendFormat(StringDecoder.GetString(442649633), TAB);

		sb.AppendFormat(StringDecoder.GetString(442650613), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650596), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650603), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650522), TAB);

		sb.AppendFormat(StringDecoder.GetString(442650505), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650552), TAB);
		sb.AppendFormat(StringDecoder.GetString(442650543), TAB);

		sb.AppendFormat(StringDecoder.GetString(442648670), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648653), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648700), TAB);

		sb.AppendFormat(StringDecoder.GetString(442649601), TAB);

		sb.AppendFormat(StringDecoder.GetString(442648675), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648594), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648577), TAB);

		sb.AppendFormat(StringDecoder.GetString(442648624), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648615), TAB);

		sb.AppendFormat(StringDecoder.GetString(442648790), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648773), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648820), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648827), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648809), TAB);
		sb.AppendFormat(StringDecoder.GetString(442648735), TAB);

		sb.AppendFormat(StringDecoder.GetString(442649799), TAB, ItemsText);
		sb.AppendFormat(StringDecoder.GetString(442649780), TAB);
		// The whole record goes out in one SendMessage call. The reply loop below depends on that
		// single send.
		Connector.SendMessage(Encoding.UTF8.GetBytes(sb.ToString()));

		// The deadline is checked only between bytes, so one blocked ReceiveByte can extend the
		// wait by up to the connector's read timeout.
		var waitUntill = DateTime.Now.AddSeconds(CONNECTION_TIMEOUT);
		var endTag = string.Format(StringDecoder.GetString(442649786), TAB);

		var responseXMLData = new StringBuilder();
		while (DateTime.Now < waitUntill)
		{
			try
			{
				// Each byte is cast straight to a char, so a multi-byte UTF-8 reply shows up as
				// separate characters. The whole buffer is turned back into a string after every
				// byte to test for the end tag.
				responseXMLData.Append((char)Connector.ReceiveByte());
			}
			catch (SocketException)
			{
				//в этом случае никаких вариантов нет, сразу выходим из цикла ожидания ответа, т.к. ответа от сокета не будет
				break;
			}
			// Seeing the end tag is the only success path, and it returns without checking the
			// rest of the reply.
			if (responseXMLData.ToString().EndsWith(endTag))
				return;
		}
		// Reached when the deadline passes or the socket fails. Whatever partial reply was
		// collected is logged as an error, and the caller gets no exception.
		ErrorHandling.LogError(string.Format(StringDecoder.GetString(442648718), responseXMLData), ErrorSeverity.Error);
	}
}
