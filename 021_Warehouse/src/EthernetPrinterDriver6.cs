using Mono.Addins;
using System.IO.Ports;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using System;
using Warehouse.Data;
using System.Text;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;
using Warehouse.Business.Operations;

[Extension("/Warehouse/Business/Drivers")]
sealed class EthernetPrinterDriver6 : ConnectorDriverBase<EthernetDeviceConnector>, IAddinDriver
{

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo(DeviceClasses.ElectronicScale, "ШБВ-") };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{ "readDTR", true },
			{ "scaleType", "ШБВ-" },
			{ "readCTS", true },
			{ "netPort", 1025 }
		};
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetNetworkAddress(connectParameters);
			Connector.SetNetworkPort(connectParameters);
			Connector.ReadTimeout = 10000;       //т.к устройство редко присылает ответы на команду (Q), мы выставляем большее время ожидания
		}
		base.Connect(connectParameters);
	}

	/// <summary>
	/// Builds one ESC-delimited packet that stores an item under a PLU, sends it, then waits up to
	/// ten seconds for the scale's confirmation.
	/// </summary>
	public override void SetItemInScale(string port, string name, double price, string number, string expiration, ItemExpirationPeriodProperty expirationPeriod)
	{
		string linearcode = "";
		// Item numbers containing "00456" get barcode type "00"; every other number gets "11".
		if (number.Contains("00456")) { linearcode = "00"; }
		else { linearcode = "11"; }

		// The label text starts with the name, and each backtick in the expiration text becomes a
		// line break.
		expiration = name + "\nИзгот: " +  expiration.Replace('`', '\n');
		// Label text is cut to at most 500 characters, counting the name and prefix.
		if (expiration.Length > 500)
		{
			expiration = expiration.Substring(0, 500);
		}
			//selector переводится в int, причем в любом случае! т.е '1#' и '1*' преобразуется в 1
			int selector = Convert.ToInt32(Str.Filter(port, Char.IsDigit)); //translation in integer
			// A port with no digits, or only zeros, yields selector 0 and nothing is sent.
			if (selector == 0) return;
			var stb = new StringBuilder();
			stb.AppendFormat("{0}R{0}", (char)0x1B);    //reset                    
			stb.AppendFormat("{0}A{0}", (char)0x1B);    // A - головка весов
			stb.AppendFormat("{0}{1}{0}", (char)0x1B, selector);
			stb.AppendFormat("{0}S{0}", (char)0x1B);
			// Any characters past the seventh are dropped.
			stb.AppendFormat("{0}{1}{0}", (char)0x1B, number.Substring(0, Math.Min(7, number.Length)));       //номер PLU по которому сохранить
			// The price goes in hundredths, so 12.34 is sent as 1234.
			stb.AppendFormat("{0}{1}{0}", (char)0x1B, Math.Round((price * 100))); //цена
			stb.AppendFormat("{0}{1}{0}", (char)0x1B, 0); //код цены (0) весового (1) штучнго
			stb.AppendFormat("{0}N{0}", (char)0x1B); //тип етикетки
			stb.AppendFormat("{0}{1}{0}", (char)0x1B, linearcode); //тип штрих-кода
			stb.AppendFormat("{0}R{0}", (char)0x1B); //тип резерв
			stb.AppendFormat("{0}D{0}", (char)0x1B); //строка для SRP - дата,
			stb.AppendFormat("{0}{1}{0}", (char)0x1B, expiration); //текст на этикетке
			stb.AppendFormat("{0}E{0}", (char)0x1B); //конец текста
			stb.AppendFormat("{0}F{0}", (char)0x1B); //конец сохранения данных
			stb.AppendFormat("{0}{0}", (char)0x1B);
			stb.AppendFormat("{0}{0}", (char)0x1B);
			stb.AppendFormat("{0}Q{0}", (char)0x1B); //конец пакета отправки
			Connector.SendMessage(Encoding.UTF8.GetBytes(stb.ToString()));
			// The loop ends on the confirmation suffix, a socket error, or ten seconds, whichever
			// comes first. It returns quietly in all three cases, so callers cannot tell a stored
			// item from a timeout.
			var endTime = DateTime.Now.AddSeconds(10);
			var answer = string.Format("{0}F{0}\r\n", (char)0x1B);
			var stbres = new StringBuilder();
			while (DateTime.Now < endTime)
			{
				try
				{
					stbres.Append((char)Connector.ReceiveByte());
				}
				catch (System.Net.Sockets.SocketException)
				{
					break;
				}
				if (stbres.ToString().EndsWith(answer)) break;
			}
	}
}
