/*
 * Encodes and decodes framed messages exchanged with a payment device. TransactionRecord parses
 * and builds a fixed-layout ASCII record: a digit pair, a kind byte, fixed-width numeric and text
 * fields, a 12-digit amount in hundredths, then a two-digit length and up to 80 characters of
 * text. DeviceMessage reads a block byte by byte from a DeviceConnector, handles a bare ACK or
 * NAK, splits fields once the 0x03 end marker arrives, and answers with ACK or NAK based on an XOR
 * checksum. Send builds the same shape: 0x02, the header, 0x1C before each field, 0x03 and the
 * checksum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

internal sealed class TransactionRecord : DeviceCommand
{
    private int _cdcNumber;        // Numero Centro CdC (2 cifre)
    private MessageKind2 _cdcType; // Tipo CdC (1 cifra)
    private int _eftNumber;        // Numero Esercizio EFT (8 cifre)
    private int _concessionOp;     // Operazione Concessione (6 cifre)
    private string _eftOperator;   // Operatore EFT (6 cifre) 
    private string _eftPOSId;      // POS Id EFT (15 cifre) 
    private double _amount;        // Importo (12 cifre)
    private string _transactionId; // Transaction Id (2 cifre + valore)

    /// <summary>
    /// Reads fixed offsets: the digit pair at 2-3, the kind at 4, then fields at 5, 13, 19, 25 and
    /// 40, and the text length at 52-53 with the text from 54. Example: '0','7' gives ('0'-48)*10 +
    /// ('7'-48) = 7. Numbers that fail to parse stay 0.
    /// </summary>
    public TransactionRecord(byte[] buffer)
    {
        Encoding encoding = Encoding.ASCII;

        SetDay((buffer[2] - 48) * 10);
        SetDay(GetDay() + (buffer[3] - 48));
        
        SetKind((MessageKind2)buffer[4]);
        
        int.TryParse(encoding.GetString(buffer, 5, 8), out _eftNumber);
        int.TryParse(encoding.GetString(buffer, 13, 6), out _concessionOp);
        _eftOperator = encoding.GetString(buffer, 19, 6); // 6 char
        _eftPOSId = encoding.GetString(buffer, 25, 15); // 15 char

        // Example: "000000012345" gives 123.45.
        if (long.TryParse(encoding.GetString(buffer, 40, 12), out long amount))
        {
            SetAmount(amount / 100.0);
        }

        // Example: bytes '1','2' give 12, so the text spans offsets 54 to 65.
        int tl = (buffer[52] - 48) * 10; // Figura lettura Int, ma nell'array va Char da convertire
        tl += buffer[53] - 48;
        SetText(encoding.GetString(buffer, 54, tl));
    }

    public int GetDay() => _cdcNumber;
    public void SetDay(int value) => _cdcNumber = value;

    public MessageKind2 GetKind() => _cdcType;
    public void SetKind(MessageKind2 value) => _cdcType = value;

    public int GetReceiptNumber() => _eftNumber;
    public void SetReceiptNumber(int value) => _eftNumber = value;

    public int GetSequence() => _concessionOp;
    public void SetSequence(int value) => _concessionOp = value;

    public string GetCode() => _eftOperator;
    public void SetCode(string value) => _eftOperator = value;

    public string GetReference() => _eftPOSId;
    public void SetReference(string value) => _eftPOSId = value;

    public double GetAmount() => _amount;
    public void SetAmount(double value) => _amount = value;

    public string GetText() => _transactionId;
    public void SetText(string value) => _transactionId = value;

    /// <summary>
    /// Fields follow in the constructor's order and widths. PadOrTrimLeft keeps each one at its
    /// fixed width: zeros for numbers, spaces for text.
    /// </summary>
    protected override byte[] GetPayloadBytes()
    {
        List<byte> buffer = new()
        {
            0x53, // 'S'
            (byte)(GetDay() / 10 % 10 + 48),
            (byte)(GetDay() % 10 + 48),
            (byte)GetKind()
        };

        Encoding enc = Encoding.ASCII;

        buffer.AddRange(enc.GetBytes(_eftNumber.ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(8, '0')));
        buffer.AddRange(enc.GetBytes(_concessionOp.ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(6, '0')));
        buffer.AddRange(enc.GetBytes(_eftOperator.PadOrTrimLeft(6, ' ')));
        buffer.AddRange(enc.GetBytes(_eftPOSId.PadOrTrimLeft(15, ' ')));

        // Sent in hundredths, e.g. 12.34 becomes 1234, then "000000001234".
        int am = (int)Math.Round(GetAmount() * 100);
        buffer.AddRange(Encoding.ASCII.GetBytes(am.ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(12, '0')));

        // Truncating the stored text itself keeps the two length digits at most 80.
        if (GetText().Length > 80)
        {
            SetText(GetText().First(80));
        }
        int tl = GetText().Length;
        buffer.Add((byte)(tl / 10 % 10 + 48));
        buffer.Add((byte)(tl % 10 + 48));
        buffer.AddRange(Encoding.ASCII.GetBytes(GetText()));
        
        return buffer.ToArray();
    }

    public override string ToString() => $"Heading = {GetDay()}, CDCType = {GetKind()}, {_eftNumber} {_concessionOp} {_eftOperator} {_eftPOSId} {GetAmount()} {GetText()}";
}

internal sealed class DeviceMessage
{
    /// <summary>
    /// Block header; a synthetic ACK response when the device answered with a single 0x06.
    /// </summary>
    private readonly PaymentMessage Ack;
    /// <summary>
    /// Keyed by message code, so a repeated code replaces the earlier field, both when reading and
    /// in SetField.
    /// </summary>
    private readonly Dictionary<FieldKey, FramedMessage> _dataList = new();

    public DeviceMessage()
    {
        Ack = new PaymentMessage();
    }

    /// <summary>
    /// Returns early if shutdown is set, leaving the message partly filled. A first byte of 0x15
    /// throws, and 0x06 ends the read at once; any other byte starts a header read by
    /// PaymentMessage.
    /// </summary>
    public DeviceMessage(DeviceConnector connector, ManualResetEvent shutdown)
    {
        List<byte> buffer = new();
        Func<bool> isShutdown = () => shutdown.WaitOne(0);
        int end = -1;
        while (true)
        {
            if (isShutdown())
            {
                return;
            }
            byte received = connector.ReceiveByte();
            buffer.Add(received);
            if (buffer.Count == 1)
            {
                if (received == 0x15) // Nack
                {
                    connector.LogTextData("<nNAK ");
                    throw new CommandNotAcknowledgedException();
                }
                if (received == 0x06) // Ack
                {
                    connector.LogTextData("<nACK ");
                    PaymentMessage ack = new PaymentMessage();
                    ack.SetStatus(FrameFlag.NA);
                    ack.SetMode(MessageKind.Response);
                    ack.SetOperation(ControlCode.ACK);
                    Ack = ack;
                    return;
                }
                Ack = new PaymentMessage(connector, buffer, shutdown);
            }
            else if (end < 0 && received == 0x03)
            {
                // Records the end position once. Fields are parsed from fixed offset 13, with each
                // FramedMessage moving cur past itself. The next byte, the checksum, ends the
                // loop.
                end = buffer.Count - 1;
                int cur = 13;
                while (cur < end)
                {
                    FramedMessage data = new(buffer, ref cur);
                    _dataList[data.GetMessageCode()] = data;
                }
            }
            else if (end >= 0 && buffer.Count >= end + 1)
            {
                break;
            }
        }
        connector.LogTextData("<n" + ToString());

        // The device gets ACK or NAK from the checksum result, but the parsed message is kept
        // either way.
        byte checkSum = CalculateChecksum(buffer, end);
        byte blockCheckSum = buffer[end + 1];
        if (checkSum == blockCheckSum)
        {
            connector.SendMessage([0x06]);
            connector.LogTextData("<nACK >");
        }
        else
        {
            connector.SendMessage([0x15]);
            connector.LogTextData("<nNAK >");
        }
    }

    public PaymentMessage GetFrame() => Ack;
    public Dictionary<FieldKey, FramedMessage> GetFields() => _dataList;

    public void SetField(FieldKey field, int value)
    {
        FramedMessage data = new FramedMessage(field).SetPayloadText(value.ToString(CultureInfo.InvariantCulture));
        _dataList[data.GetMessageCode()] = data;
    }

    public void SetField(FieldKey field, string value)
    {
        FramedMessage data = new FramedMessage(field).SetPayloadText(value);
        _dataList[data.GetMessageCode()] = data;
    }

    /// <summary>
    /// The bytes are appended to the payload as they are, with no text conversion.
    /// </summary>
    public void SetField(FieldKey field, IEnumerable<byte> value)
    {
        FramedMessage data = new(field);
        data.GetPayload().AddRange(value);
        _dataList[data.GetMessageCode()] = data;
    }

    public string? GetFieldText(FieldKey field)
    {
        if (!_dataList.TryGetValue(field, out FramedMessage? data))
        {
            return null;
        }
        return data.GetPayloadText();
    }

    /// <summary>
    /// Returns 0 both for a missing field and for non-numeric text, so those cases cannot be told
    /// apart from a real zero.
    /// </summary>
    public int GetFieldNumber(FieldKey field)
    {
        if (!_dataList.TryGetValue(field, out FramedMessage? data) || !int.TryParse(data.GetPayloadText(), out int ivalue))
        {
            return 0;
        }
        return ivalue;
    }

    public void Send(DeviceConnector connector, ref int count, bool increment)
    {
        List<byte> blockHeader = new() { 0x02 };
        if (Ack is not null)
        {
            // The shared counter wraps from 999 back to 1 before it is written as the receipt
            // number.
            if (increment)
            {
                ++count;
                if (count > 999)
                {
                    count = 1;
                }
                Ack.SetReceiptNumber(count);
            }
            blockHeader.AddRange(Ack.Encode());
        }
        foreach (KeyValuePair<FieldKey, FramedMessage> data in _dataList)
        {
            blockHeader.Add(0x1C);
            blockHeader.AddRange(data.Value.ToBytes());
        }
        blockHeader.Add(0x03);
        // The end index is the 0x03 just added, so the checksum covers everything after 0x02 up to
        // and including 0x03, as on receive.
        byte checkSum = CalculateChecksum(blockHeader, blockHeader.Count - 1);
        blockHeader.Add(checkSum);
        byte[] buffer = blockHeader.ToArray();
        connector.SendMessage(buffer);
        connector.LogTextData(">" + ToString());
    }

    /// <summary>
    /// XOR of buffer[1..end]; e.g. 0x31 and 0x03 give 0x32.
    /// </summary>
    private static byte CalculateChecksum(List<byte> buffer, int end)
    {
        byte ck = 0;
        for (int i = 1; i <= end; i++)
        {
            ck ^= buffer[i];
        }
        return ck;
    }

    /// <summary>
    /// Used for the receive and send log lines; fields are joined with '|'.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new("BLOCK (");
        if (Ack is not null)
        {
            _ = sb.Append(Ack);
            _ = sb.Append(' ');
        }
        _ = sb.Append(string.Join("|", _dataList.Select(x => x.Value.ToString())));
        _ = sb.Append(')');
        return sb.ToString();
    }
}
