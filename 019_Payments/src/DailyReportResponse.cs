/*
 * Parses and rebuilds the fixed-layout frame for message type 74. The constructor reads the report
 * number, type, totals, code and description from fixed byte offsets. GetPayloadBytes writes the
 * same fields back at the same widths for SendCommand to wrap.
 */
using Warehouse.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

internal sealed class DailyReportResponse : DeviceCommand
{
    /// <summary>
    /// Only two digits survive a round trip, because GetPayloadBytes writes just the tens and units
    /// digits: 123 goes out as "23".
    /// </summary>
    private int reportNumber;
    private MessageKind2 reportType;
    private int totalAmount;
    private int itemCount;
    private string code;
    private string description;

    public DailyReportResponse(byte[] frame) {
        // Index 0 is the start byte and index 1 the type byte. Subtracting 48 turns an ASCII digit
        // into its value, so bytes 49 and 55 give 10 and then 17.
        SetReportNumber((frame[2] - 48) * 10);
        SetReportNumber(GetReportNumber() + (frame[3] - 48));
        SetReportType((MessageKind2)frame[4]);
        Encoding encoding = Encoding.ASCII;
        // A field that fails to parse leaves the amount or count at 0, since TryParse sets its out
        // value to zero on failure.
        int.TryParse(encoding.GetString(frame, 5, 8), out totalAmount);
        int.TryParse(encoding.GetString(frame, 13, 6), out itemCount);
        code = encoding.GetString(frame, 19, 6);
        description = encoding.GetString(frame, 25, 15);
    }

    public int GetReportNumber() {
        return reportNumber;
    }

    public void SetReportNumber(int value) {
        reportNumber = value;
    }

    public MessageKind2 GetReportType() {
        return reportType;
    }

    public void SetReportType(MessageKind2 value) {
        reportType = value;
    }

    public int GetTotalAmount() {
        return totalAmount;
    }

    public void SetTotalAmount(int value) {
        totalAmount = value;
    }

    public int GetItemCount() {
        return itemCount;
    }

    public void SetItemCount(int value) {
        itemCount = value;
    }

    public string GetCode() {
        return code;
    }

    public void SetCode(string value) {
        code = value;
    }

    public string GetDescription() {
        return description;
    }

    public void SetDescription(string value) {
        description = value;
    }

    protected override byte[] GetPayloadBytes() {
        // SendCommand prepends the start byte, so payload index n lands at frame index n + 1,
        // matching the constructor's offsets.
        List<byte> payload = new List<byte>(){74, (byte)(GetReportNumber() / 10 % 10 + 48), (byte)(GetReportNumber() % 10 + 48), (byte)GetReportType()};
        Encoding encoding = Encoding.ASCII;
        payload.AddRange(encoding.GetBytes(Str.PadOrTrimLeft(totalAmount.ToString(CultureInfo.InvariantCulture), 8, '0')));
        payload.AddRange(encoding.GetBytes(Str.PadOrTrimLeft(itemCount.ToString(CultureInfo.InvariantCulture), 6, '0')));
        payload.AddRange(encoding.GetBytes(Str.PadOrTrimLeft(code, 6, ' ')));
        payload.AddRange(encoding.GetBytes(Str.PadOrTrimLeft(description, 15, ' ')));
        return payload.ToArray();
    }

    public override string ToString() {
        return string.Format(ResourceStrings.GetLocalizedString(1533573450), new object[]{GetReportNumber(), GetReportType(), totalAmount, itemCount, code, description});
    }
}
