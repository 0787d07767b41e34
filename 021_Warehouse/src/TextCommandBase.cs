/*
 * Builds text command frames for devices, turning digit strings into fixed-width fields and
 * encoding them with the base class's GetTextBytes. One builder frames a six-digit number followed
 * by a line feed. The other assembles a labelled multi-line command whose body is XOR-checksummed,
 * with the checksum appended as the final byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;
using Data = Warehouse.Data;

internal abstract class TextCommandBase<T> : DeviceDriverBase<T> where T: DeviceConnector, new()
{
    /// <summary>
    /// Non-digits are stripped, and no digits left gives null. For example, "1.25" becomes "125",
    /// and the frame is "E00110000125" plus 0x0A. Digit strings beyond the int range throw in
    /// int.Parse.
    /// </summary>
    protected byte[] BuildNumberCommand(string tareWeight)
    {
        tareWeight = Data.Str.Filter(tareWeight, Char.IsDigit);
        if (tareWeight.Length <= 0)
            return null;

        StringBuilder commandBytes = new StringBuilder();
        commandBytes.AppendFormat("E0{0}11", 0);
        commandBytes.Append("0");
        commandBytes.Append(Data.Str.PadOrTrimLeft(int.Parse(tareWeight).ToString("F0"), 6, '0'));

        List<byte> response = GetTextBytes(commandBytes.ToString()).ToList();
        response.Add(0x0A);
        return response.ToArray();
    }

    protected byte[] BuildReceiptCommand(string weight, string prefix, double price, string unitPrice)
    {
        weight = Data.Str.Filter(weight, Char.IsDigit);
        if (weight.Length <= 0)
            return null;

        StringBuilder bb = new StringBuilder("549A");
        bb.Append(Data.Str.PadOrTrimLeft(weight, 6, '0'));
        // unitPrice needs at least seven characters, because Substring(2, 5) throws on shorter
        // text. The digits of that slice are padded to six.
        bb.Append(Data.Str.PadOrTrimLeft(Data.Str.Filter(unitPrice.Substring(2, 5), Char.IsDigit), 6, '0'));
        bb.Append(unitPrice.Contains(",") ? "3A" : "32");
        bb.Append("20");
        // The price is rounded to cents and formatted with the invariant culture, so 1.5 gives
        // 000150.
        bb.Append(Data.Str.PadOrTrimLeft((Math.Round(price * 100, 0)).ToString("F0", System.Globalization.CultureInfo.InvariantCulture), 6, '0'));
        bb.Append("17");
        bb.Append(Data.Str.PadOrTrimRight(prefix, 80, '\0'));

        // Takes the digits of the whole unitPrice and fits them to two characters padded with '0'
        // on the right, so a single digit 7 gives 70.
        int scaleNumber = int.Parse(Data.Str.PadOrTrimRight(Data.Str.Filter(unitPrice, Char.IsDigit), 2, '0'));
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("VGINI\x09{0}\r\n", Data.Str.PadOrTrimLeft(int.Parse(weight).ToString("F0"), 5, '0'));
        sb.AppendFormat("GRPID\x09{0}\r\n", Data.Str.PadOrTrimLeft(scaleNumber.ToString("F0"), 2, '0'));
        // CMDLN carries the character length of the body bb as four digits, and CMD carries the
        // body itself.
        sb.AppendFormat("CMDLN\x09{0}\r\n", Data.Str.PadOrTrimLeft(bb.Length.ToString("F0"), 4, '0'));
        sb.AppendFormat("CMD\x09{0}", bb);

        List<byte> response = GetTextBytes(sb.ToString()).ToList();
        response.Add(GetCRC(bb.ToString()));

        return response.ToArray();
    }

    /// <summary>
    /// XORs every encoded byte of the body only; the VGINI, GRPID, CMDLN and CMD labels are not
    /// included.
    /// </summary>
    private byte GetCRC(string cmd)
    {
        byte CRC = 0;
        foreach (byte b in GetTextBytes(cmd))
        {
            CRC ^= b;
        }
        return CRC;
    }
}
