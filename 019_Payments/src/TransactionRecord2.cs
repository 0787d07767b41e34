/*
 * Encodes and decodes a fixed-width transaction record: a two-digit id, a one-byte kind, a
 * 12-digit amount in hundredths, three characters and a four-digit number. The byte constructor
 * reads these from byte 2 onward; GetPayloadBytes writes byte 52 followed by the same fields, 23
 * bytes in all.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Warehouse.Data;

internal sealed class TransactionRecord2 : DeviceCommand
{
    private int _eft_transaction_id;
    private MessageKind2 _trans_type;
    private double _req_amount;
    private string _unidentified_data;
    private int _loyalty_id;

    public TransactionRecord2()
    {
    }

    /// <summary>
    /// The id is two ASCII digits, so "07" gives 7, and the amount is divided by 100, so
    /// "000000012345" gives 123.45. If the amount or the final number fails to parse, that value
    /// becomes 0, and the array must hold at least 24 bytes.
    /// </summary>
    public TransactionRecord2(byte[] data) 
    {
        _eft_transaction_id = (data[2] - '0') * 10;
        _eft_transaction_id = _eft_transaction_id + (data[3] - '0');
        _trans_type = (MessageKind2)data[4];
        Encoding encoding = Encoding.ASCII;
        long amountInHundredths;
        if (long.TryParse(encoding.GetString(data, 5, 12), out amountInHundredths))
        {
            _req_amount = amountInHundredths / (double)100;
        }
        _unidentified_data = encoding.GetString(data, 17, 3);
        int.TryParse(encoding.GetString(data, 20, 4), out this._loyalty_id);
    }

    /// <summary>
    /// GetBatchNumber and SetBatchNumber reach _eft_transaction_id; likewise GetStatus reaches
    /// _trans_type, GetCurrency reaches _unidentified_data and GetSequenceNumber reaches
    /// _loyalty_id.
    /// </summary>
    public int GetBatchNumber()
    {
        return this._eft_transaction_id;
    }

    public void SetBatchNumber(int value)
    {
        this._eft_transaction_id = value;
    }

    public MessageKind2 GetStatus()
    {
        return this._trans_type;
    }

    public void SetStatus(MessageKind2 value)
    {
        this._trans_type = value;
    }

    public double GetAmount()
    {
        return this._req_amount;
    }

    public void SetAmount(double value)
    {
        this._req_amount = value;
    }

    public string GetCurrency()
    {
        return this._unidentified_data;
    }

    public void SetCurrency(string value)
    {
        this._unidentified_data = value;
    }

    public int GetSequenceNumber()
    {
        return this._loyalty_id;
    }

    public void SetSequenceNumber(int value)
    {
        this._loyalty_id = value;
    }

    protected override byte[] GetPayloadBytes()
    {
        List<byte> list = new List<byte>();
        list.Add((byte)52);
        // Only the last two decimal digits of the id are written, so 123 is sent as "23".
        list.Add((byte)(this.GetBatchNumber() / 10 % 10 +(int)'0'));
        list.Add((byte)(this.GetBatchNumber() % 10 + (int)'0'));
        list.Add((byte)this.GetStatus());
        // The amount is rounded to whole hundredths and cast to int before padding to 12
        // characters, so 12.34 becomes "000000001234".
        list.AddRange(Encoding.ASCII.GetBytes(((int)Math.Round(this.GetAmount() * (double)100, 0)).ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(12, '0')));
        list.AddRange(Encoding.ASCII.GetBytes(this._unidentified_data.PadOrTrimLeft(3, '0')));
        list.AddRange(Encoding.ASCII.GetBytes(this._loyalty_id.ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(4, '0')));
        return list.ToArray();
    }


    public override string ToString()
    {
        return string.Format(ResourceStrings.GetLocalizedString(1533573786), GetBatchNumber(), GetStatus(), GetAmount(), _unidentified_data, _loyalty_id);
    }
}
