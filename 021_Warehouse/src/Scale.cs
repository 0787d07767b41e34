/*
 * Builds fixed-layout scale records. BuildScaleMessage writes numbers as raw little-endian bytes
 * held in chars, pads text fields with NUL characters and ends with a one-character checksum.
 * KeyPayload is a small JSON-serializable holder for a byte array.
 */
using System;
using System.Text;

using Warehouse.Hardware.Drivers;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;
using Warehouse.Data;

internal abstract class ScaleProtocolBase<T0> : DeviceDriverBase<T0> where T0 : DeviceConnector, new() {
  protected string BuildScaleMessage(string shopNumber, string name, double price, string valid, string extinfo) {
    // Label type 8888 is used when valid contains the BestBefore text; otherwise it is 9999.
    string labelType = valid.Contains(Str.Item(Item.BestBefore)) ? "8888" : "9999";
    // Takes five characters starting at index 2 and keeps only the digits. If valid is shorter
    // than 7 characters, Substring throws, and if no digits remain, int.Parse throws later.
    string labelNumber = Str.Filter(valid.Substring(2, 5), char.IsDigit);

    shopNumber = Str.Filter(shopNumber, char.IsDigit);
    // A shop number with no digits yields null instead of a record.
    if(shopNumber.Length == 0) return null;
    name = name.Replace((char) 96, (char) 10);
    // Backquotes become line feeds. Non-blank extinfo gets one NUL here and another from the
    // append near the end.
    extinfo = string.IsNullOrWhiteSpace(extinfo) ? string.Empty : extinfo.Replace((char) 96, (char) 10) + "\0";
    var message = new StringBuilder();
    message.Append(HexNum(0, 0, 4) + MessageHeader);
    message.Append(HexNum(147 + extinfo.Length, 0, 2) + "\0");
    message.Append(HexNum(1));
    message.Append(HexNum(int.Parse(shopNumber), 0, 4));
    message.Append(labelType);
    message.Append(name.PadRight(85, (char) 0));
    message.Append(new String((char) 0, 2));
    message.Append(HexNum(0, 2));
    message.Append(new String((char) 0, 9));
    message.Append(HexNum(int.Parse(labelNumber), 0, 4));
    message.Append(new String((char) 0, 4));
    message.Append(HexNum(price, 2, 4));
    message.Append(new String((char) 0, 9));
    message.Append(HexNum(1));
    message.Append(new String((char) 0, 19));
    message.Append(extinfo + "\0");
    return String.Format("{0}{1}", message, (char) CheckSum(message.ToString()));
  }

  private static string HexNum(double value, int decDigits = 0, int hexDigits = 2) {
    // Example HexNum(12.5, 2, 4): 1250 becomes hex "04E2", its byte pairs reversed give "E204",
    // right padding gives "E2040000", and the result is the chars 0xE2, 0x04, 0x00, 0x00.
    value *= Math.Pow(10, decDigits);
    // The scaled value is rounded to the nearest whole number.
    var hex = HexString((int) Math.Round(value));
    var result = string.Empty;

    for(int i = hex.Length - 2; i >= 0; i -= 2)
      result += hex.Substring(i, 2);

    hex = result.PadOrTrimRight(hexDigits * 2, '0');
    result = string.Empty;
    for(int i = 0; i < hexDigits * 2; i += 2)
      result += ((char) Convert.ToByte(hex.Substring(i, 2), 16)).ToString();
    return result;
  }

  private static string HexString(int value) {
    var baseString = value.ToString(@"X");
    // Odd-length hex gets a leading zero, so "4E2" becomes "04E2" and splits into whole bytes.
    var stringLength = baseString.Length + baseString.Length % 2;

    return baseString.PadOrTrimLeft(stringLength, '0');
  }

  private static int CheckSum(string str) {
    var s = 0;

    // Adds the UTF-16 code of every character; the remainder modulo 256 keeps the checksum to one
    // byte.
    foreach(var item in str) s += (int) item;
    
    return s % 256;
  }
}

/// <summary>
/// Newtonsoft.Json writes Key under the name "key" as a base64 string.
/// </summary>
internal sealed class KeyPayload {
  byte[] key;

  public KeyPayload() {
  }

  [Newtonsoft.Json.JsonProperty("key")]
  public byte[] Key {
    get {
      return key;
    }

    set {
      key = value;
    }
  }
}
