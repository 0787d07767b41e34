/*
 * Drives a network label scale that has three variants under one device name. Connect reads the
 * wrap width and the line count that SetItemInScale later uses, so Connect must run first.
 * SetItemInScale builds one binary record per item, packing digit strings two per byte. It then
 * writes the record length into the record, sends it and waits briefly for an acknowledgement
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Hardware;
using Warehouse.Data;

[Extension("/Warehouse/Business/Drivers")]
sealed class EthernetScaleDriver: ConnectorDriverBase<EthernetDeviceConnector>, IAddinDriver {
	int itemTextCharsPerLine;
	int itemTextLines;

	public override DeviceInfo[] GetSupportedDevices() {
		var info1 = new DeviceInfo("Mercury-183", "EthernetScale");
		var info2 = new DeviceInfo("Mercury-183", "EthernetScaleLabel");
		var info3 = new DeviceInfo("Mercury-183", "EthernetScalePro");

		return new DeviceInfo[] { info1, info2, info3 };
	}


	public override SerializableDictionary<string, object> GetAttributes() {
		var atts = new SerializableDictionary<string, object>();

		atts.Add("InternalEncoding", true);
		atts.Add("ConnParamNetworkAddressDefVal", "203.0.113.10");
		atts.Add("ConnParamPortNumber", true);
		atts.Add("ConnParamPortNumberDefVal", 2100);
		atts.Add("ConnParamPrintMethod", true);
		atts.Add("ConnParamInternalEncoding", 1251);
		atts.Add("ConnParamItemTextCharsPerLineVisible", true);
		atts.Add("ConnParamItemTextCharsPerLine", 30);
		atts.Add("ConnParamItemTextLinesVisible", true);
		atts.Add("ConnParamItemTextLines", 4);
		atts.Add("ConnParamItemTextLinesLabel", Translator.GetString("Text font"));

		return atts;
	}


	public override void Connect(ConnectParametersCollection parameters) {
		if(!Connector.IsConnected) {
			Connector.SetNetworkAddress(parameters);
			Connector.SetNetworkPort(parameters);
			Connector.ReadTimeout = 10000;

			itemTextCharsPerLine = (int)parameters[ConnectParameters.ItemTextCharsPerLine];
			itemTextLines = (int)parameters[ConnectParameters.ItemTextLines];
			// Line counts outside 1 to 9 fall back to 4; this value is sent as a byte before each
			// text line.
			if(itemTextLines <= 0 || itemTextLines > 9)
				itemTextLines = 4;
			SetEncoding(parameters);
		}
		base.Connect(parameters);
	}

	public override void SetItemInScale(string code, string text, double price, string barcodeText, string addText, ItemExpirationPeriodProperty exPeriod) {
		var bytes = new List<byte> { 0xF1, 0x25, 0x00 };
		// The code is cut to digits and Last(5), then padded to six characters so that it packs
		// into exactly three bytes, e.g. "45678" becomes 0x04 0x56 0x78.
		code = Str.Filter(code, char.IsDigit).Last(5);
		AddBinHexString(bytes, code.PadLeft(6, '0'));
		// These zero bytes at indices 6 and 7 are placeholders, overwritten with the record length
		// once the record is complete.
		bytes.Add(0x00);
		bytes.Add(0x00);
		var check = barcodeText.Contains("30");
		// A barcode text containing "30" gives 0x10 + 0x66 = 0x76, otherwise 0x77; the same test
		// later picks 0x01 or 0x02.
		byte a = (byte)(check ? 0x10 : 0x11);
		var add = ExtGetItemExpirationPeriodInDays(exPeriod);
		a += 0x66;
		bytes.Add(a);
		bytes.Add(0x00);
		bytes.Add(0x0D);
		bytes.Add(0x24);
		bytes.Add((byte)((add > 0) ? 0x41 : 0x40));
		// Price is sent in hundredths as eight packed digits: 12.34 becomes "00001234", i.e. 0x00
		// 0x00 0x12 0x34.
		AddBinHexString(bytes, Str.PadOrTrimLeft(Math.Round(price * 100).ToString("0"), 8, '0'));
		bytes.Add((byte)((add > 0) ? 0x15 : 0x11));
		bytes.Add((byte)(5));
		AddBinHexString(bytes, barcodeText.Substring(0, Math.Min(7, barcodeText.Length)).Filter(char.IsDigit).PadRight(8, '0'));
		bytes.Add(0x00);
		bytes.Add(0x00);
		bytes.Add((byte)(check ? 0x01 : 0x02));
		// Only a positive day count adds these two bytes, e.g. 14 days gives 0x00 0x14; the
		// 0x41/0x40 and 0x15/0x11 bytes mark the same choice.
		if(add > 0) {
			AddBinHexString(bytes, add.ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(4, '0'));
		}
		bytes.Add(0x00);
		bytes.Add(0x01);
		bytes.Add(0x02);
		bytes.Add(0x03);
		bytes.Add(0x04);
		for(var i = 0; i < 6; i++) {
			bytes.Add(0x00);
		}

		// At most two wrapped lines are sent, each as a line-count byte, a length byte and the
		// encoded text, with 0x0D between them.
		var itemTexts = text.WrapLines(itemTextCharsPerLine, 2, true).ToArray();
		var textBytes = GetTextBytes(itemTexts[0]);
		bytes.Add((byte)itemTextLines);
		bytes.Add((byte)(textBytes.Length));
		bytes.AddRange(textBytes);
		if(itemTexts.Length > 1) {
			bytes.Add((0x0D));
			bytes.Add((byte)itemTextLines);
			textBytes = GetTextBytes(itemTexts[1]);
			bytes.Add((byte)(textBytes.Length));
			bytes.AddRange(textBytes);
		}

		bytes.Add((0x0C));
		bytes.Add((0x00));

		// The length leaves out the first two bytes and is stored big-endian, e.g. a 60-byte
		// record writes 0x00 0x3A.
		bytes[6] = (byte)((bytes.Count - 2) >> 8);
		bytes[7] = (byte)(bytes.Count - 2);

		Connector.SendMessage(bytes.ToArray());

		var timeout = DateTime.Now.AddSeconds(10);

		// Waits up to ten seconds for byte 0x06; a socket error ends the wait early, and neither a
		// timeout nor an error reaches the caller.
		while(DateTime.Now < timeout) {
			try {
				var readed = Connector.ReceiveByte();
				if(readed == 0x06)
					break;
			}
			catch(SocketException) {
				break;
			}
		}
	}

	static void AddBinHexString(List<byte> bytes, string text) {
		for(var i = 0; i < text.Length; i += 2) {
			var value = (byte)(text[i] - '0');
			value <<= 4;
			value |= (byte)(text[i + 1] - '0');
			bytes.Add(value);
		}
	}

	static int ExtGetItemExpirationPeriodInDays(ItemExpirationPeriodProperty prop) {
		// Null, unset or non-positive periods give 0, which means no expiry bytes; months count as
		// 30 days, years as 365, and any other period type as 1.
		if(prop == null || prop.PeriodType == ItemExpirationPeriodProperty.PeriodTypes.notSet || prop.PeriodLength <= 0)
			return 0;
		switch(prop.PeriodType) {
		case ItemExpirationPeriodProperty.PeriodTypes.days:
			return prop.PeriodLength;
		case ItemExpirationPeriodProperty.PeriodTypes.weeks:
			return prop.PeriodLength * 7;
		case ItemExpirationPeriodProperty.PeriodTypes.months:
			return prop.PeriodLength * 30;
		case ItemExpirationPeriodProperty.PeriodTypes.years:
			return prop.PeriodLength * 365;
		default:
			return 1;
		}
	}
}
