/*
 * Drives serial scales and gives card readers a base with a recognition event. Every scale getter
 * or setter calls SendMessage, which under a per-instance lock sends a request through Connector,
 * lets ReceiveMessage gather a fixed-length reply byte by byte, raises OnSerialCommandSent with
 * both arrays, and decodes the reply into fields the caller then reads. Each request gets two
 * attempts: a timeout or short reply moves on to the next, while an IOException disposes the
 * connector, recreates the port and throws HardwareErrorException. If the connector is not
 * connected or both attempts fail, the caller gets the previously stored value.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware
{
#region Drivers
#region Bimco
namespace Drivers
{
/// <summary>
/// Talks to a scale whose every exchange carries a price: the request holds the price in packed
/// decimal, and the four-byte reply holds a weight in packed decimal plus a checksum byte.
/// </summary>
public abstract class BimcoScale : ElectronicScaleBase
{
    private const int RESPONSE_SIZE = 4;
    /// <summary>
    /// This holds the last weight that decoded. A reply of 0xBB or a failed exchange leaves it as
    /// it was, so GetWeight can return a stale value, or 0 before the first reply.
    /// </summary>
    private double lastReceivedValue = 0;
    /// <summary>
    /// Held for a whole request and reply, so two calls on this driver cannot interleave their
    /// bytes on the connector.
    /// </summary>
    private readonly Object syncRoot = new Object();
    /// <summary>
    /// Two send attempts per request, the second after 100 ms if the first timed out; a reply read
    /// gives up after ten byte reads fail in a row, sleeping 5 ms before each read and after each
    /// failure.
    /// </summary>
    protected const int MSG_SEND_RETRIES = 2;
    protected const int MSG_SEND_RETRY_WAIT = 100;
    protected const int MSG_RECEIVE_RETRIES = 10;
    protected const int MSG_RECEIVE_RETRY_WAIT = 5;
    protected BimcoScale() : this(new SerialDeviceConnector()) { }
    protected BimcoScale(DeviceConnector deviceConnector) : base(deviceConnector) { }
    public override void Initialize() { }
    /// <summary>
    /// A weight read sends the same frame as SetPrice(0), so it also passes a zero price to the
    /// scale.
    /// </summary>
    public override void GetWeight(out Double weight)
    {
        SendMessage(0);
        weight = lastReceivedValue;
    }
    /// <summary>
    /// The weight in the reply to this price frame is still decoded and stored, even though this
    /// method does not return it.
    /// </summary>
    public override void SetPrice(Double price)
    {
        SendMessage(price);
    }
    public override void GetWeightAndSetPrice(out Double weight, Double price)
    {
        SendMessage(price);
        weight = lastReceivedValue;
    }
    /// <summary>
    /// Turns the price into cents, writes them as eight decimal digits and packs each digit pair
    /// into one byte by reading it as hex, lowest pair first, between a 238 start byte and a 170
    /// end byte. Example: 12.34 becomes 1234, then "00001234", then the bytes 238, 0x34, 0x12,
    /// 0x00, 0x00, 170.
    /// </summary>
    private Byte[] PackMessage(Double price)
    {
        price = Math.Round(price*100);
        // Caps at the largest eight-digit value so the padded string never holds more than four
        // digit pairs.
        price = Math.Min(price, 99999999);
        var nfi = new System.Globalization.NumberFormatInfo {NumberGroupSeparator = String.Empty};
        var strResult = price.ToString(nfi);
        strResult = strResult.PadLeft(8, '0');
        var message = new List<Byte> {238};
        for (var i = strResult.Length - 2; i >= 0; i = i - 2)
            message.Add(Convert.ToByte(strResult.Substring(i, 2), 16));
        message.Add(170);
        return message.ToArray();
    }
    private void SendMessage(Double price)
    {
        var message = PackMessage(price);
        lock (syncRoot)
        {
            for (var i = 0; i < MSG_SEND_RETRIES; i++)
            {
                try
                {
                    // A disconnected connector ends the call at once, with no attempt and no
                    // exception.
                    if (!Connector.IsConnected)
                        return;
                    Connector.SendMessage(message);
                    var response = ReceiveMessage();
                    // The event gets the raw request and reply before decoding, so it fires even
                    // for a reply whose checksum fails.
                    OnSerialCommandSent(new SerialCommandArgs(message, response));
                    if (response.Length == 1 && response[0] == 0xBB) return;
                    // A checksum mismatch decodes to 0 and so replaces the stored weight with 0
                    // instead of retrying; dividing by 1000 gives three decimal places, e.g. 12345
                    // becomes 12.345.
                    lastReceivedValue = DecodeValue(response) / 1000;
                    return;
                }
                catch (TimeoutException)
                { Thread.Sleep(MSG_SEND_RETRY_WAIT); }
                catch (CommandNotAcknowledgedException)
                { }
                catch (System.IO.IOException)
                {
                    // An I/O failure is not retried: the connector is disposed (a second I/O error
                    // there is ignored), the port is recreated and the caller gets
                    // HardwareErrorException.
                    try { Connector.Dispose(); }
                    catch (System.IO.IOException) { }
                    SerialConnector.CreatePort();
                    throw new HardwareErrorException(new ErrorState("BadSerialPort", HardwareErrorSeverity.Error));
                }
            }
        }
    }
    /// <summary>
    /// Reads until four bytes arrive or ten reads in a row time out or throw
    /// UnauthorizedAccessException, then throws CommandNotAcknowledgedException unless exactly four
    /// arrived, which SendMessage treats as a cue for its next attempt.
    /// </summary>
    private Byte[] ReceiveMessage()
    {
        var response = new List<Byte>();
        var errorCounter = 0;
        while (errorCounter < MSG_RECEIVE_RETRIES && response.Count < RESPONSE_SIZE)
        {
            try
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                var rec = Connector.ReceiveByte();
                response.Add(rec);
                // Resetting on each good byte makes the limit count consecutive failures, so a
                // slow but steady reply is still collected.
                errorCounter = 0;
            }
            catch (TimeoutException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                ++errorCounter;
            }
            catch (UnauthorizedAccessException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                ++errorCounter;
            }
        }
        if (response.Count != RESPONSE_SIZE)
            throw new CommandNotAcknowledgedException("Unable to receive acknoledgement from the scale");
        return response.ToArray();
    }
    /// <summary>
    /// Returns 0 for a wrong length or a bad checksum; otherwise reads each byte as two decimal
    /// digits, most significant byte first. Example: 0x01, 0x23, 0x45 with checksum 0x69 give
    /// 1*10000 + 23*100 + 45 = 12345.
    /// </summary>
    private static Double DecodeValue(Byte[] bytes)
    {
        if (bytes.Length != RESPONSE_SIZE)
            return 0;
        // Byte addition wraps, so the checksum is the sum of the first three bytes modulo 256.
        Byte checkSum = 0;
        for (var i = 0; i < 3; i++)
            checkSum += bytes[i];
        if (checkSum != bytes[3])
            return 0;
        // The tens multiplier is MSG_RECEIVE_RETRIES, whose value 10 is what makes each nibble a
        // decimal digit; changing the retry count would change every decoded weight.
        return (Convert.ToInt32(bytes[0] >> 4) * MSG_RECEIVE_RETRIES + (bytes[0] & 0xF)) * 10000 +
                    (Convert.ToInt32(bytes[1] >> 4) * MSG_RECEIVE_RETRIES + (bytes[1] & 0xF)) * 100 +
                    (Convert.ToInt32(bytes[2] >> 4) * MSG_RECEIVE_RETRIES + (bytes[2] & 0xF));
    }
}
}
#endregion
#region CardReader
namespace Drivers
{
public abstract class CardReaderBase : DriverBase, ICardReaderController
{
    /// <summary>
    /// Backing delegate for CardRecognized; because the event has explicit accessors it cannot be
    /// invoked directly, so subclasses raise it through this field, which is null while no handler
    /// is attached.
    /// </summary>
    protected EventHandler<IdentificationReadArgs> cardRecognized;
    protected CardReaderBase() { }
    public event EventHandler<IdentificationReadArgs> CardRecognized
    { add { cardRecognized += value; } remove { cardRecognized -= value; } }
}
}
#endregion
#region Mettler Scale
namespace Drivers
{
/// <summary>
/// Polls a scale with a single 'P' byte and parses a 29-byte ASCII reply holding weight, price and
/// amount fields.
/// </summary>
public abstract class MettlerToledoScale : ElectronicScaleBase
{
    private const int RESPONSE_SIZE = 29;
    private const int WEIGHT_SIZE = 12;
    private const int PRICE_SIZE = 8;
    private const int AMOUNT_SIZE = 9;
    /// <summary>
    /// Characters stripped from each field before parsing; of the letters, only uppercase K and G
    /// are listed.
    /// </summary>
    private static readonly Byte spaceASCII = Convert.ToByte(' ');
    private static readonly Byte K_ASCII = Convert.ToByte('K');
    private static readonly Byte G_ASCII = Convert.ToByte('G');
    private static readonly Byte dotASCII = Convert.ToByte('.');
    private const Byte STX_ASCII = 2;
    private const Byte CR_ASCII = 13;
    private const Byte LF_ASCII = 10;
    protected const int MSG_SEND_RETRIES = 2;
    protected const int MSG_SEND_RETRY_WAIT = 100;
    protected const int MSG_RECEIVE_RETRIES = 10;
    protected const int MSG_RECEIVE_RETRY_WAIT = 5;
    /// <summary>
    /// All three values are refreshed together from one reply, but each getter starts its own
    /// exchange, so reading weight, price and amount costs three requests and the values may come
    /// from different replies.
    /// </summary>
    private Double currentWeight;
    private Double currentPrice;
    private Double currentAmount;
    private readonly Object syncRoot;
    /// <summary>
    /// Scratch lists that UnpackMessage replaces on every exchange and SendMessage reads right
    /// afterwards inside the same lock.
    /// </summary>
    private List<Byte> weightBytes;
    private List<Byte> priceBytes;
    private List<Byte> amountBytes;
    protected MettlerToledoScale(DeviceConnector connector) : base(connector)
    {
        syncRoot = new object();
    }
    public override void Initialize() { }
    public override void GetWeight(out Double weight)
    {
        SendMessage();
        weight = currentWeight;
    }
    public override void GetPrice(out Double price)
    {
        SendMessage();
        price = currentPrice;
    }
    public override void GetAmount(out Double amount)
    {
        SendMessage();
        amount = currentAmount;
    }
    private static Byte[] PackMessage()
    {
        return new Byte[]{Convert.ToByte('P')};
    }
    private void SendMessage()
    {
        var message = PackMessage();
        lock (syncRoot)
        {
            for (var i = 0; i < MSG_SEND_RETRIES; i++)
            {
                try
                {
                    if (!Connector.IsConnected)
                        return;
                    Connector.SendMessage(message);
                    var response = ReceiveMessage();
                    // Unpacking comes first because the decode steps below read the lists it
                    // fills.
                    UnpackMessage(response);
                    OnSerialCommandSent(new SerialCommandArgs(message, response));
                    // Weight is divided by 1000 and price and amount by 100, since UnpackMessage
                    // has removed any decimal point; a parse failure here throws FormatException,
                    // which none of the catch blocks handle, so it reaches the caller.
                    currentWeight = DecodeValue(weightBytes.ToArray()) / 1000;
                    currentPrice = DecodeValue(priceBytes.ToArray()) / 100;
                    currentAmount = DecodeValue(amountBytes.ToArray()) / 100;
                    return;
                }
                catch (TimeoutException)
                { Thread.Sleep(MSG_SEND_RETRY_WAIT); }
                catch (CommandNotAcknowledgedException)
                { }
                catch (System.IO.IOException)
                {
                    try { Connector.Dispose(); }
                    catch (System.IO.IOException) { }
                    SerialConnector.CreatePort();
                    throw new HardwareErrorException(new ErrorState("BadSerialPort", HardwareErrorSeverity.Error));
                }
            }
        }
    }
    /// <summary>
    /// Same byte-by-byte reader as in BimcoScale, stopping once 29 bytes have arrived.
    /// </summary>
    private Byte[] ReceiveMessage()
    {
        var response = new List<Byte>();
        var errorCounter = 0;
        while (errorCounter < MSG_RECEIVE_RETRIES && response.Count < RESPONSE_SIZE)
        {
            try
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                var rec = Connector.ReceiveByte();
                response.Add(rec);
                errorCounter = 0;
            }
            catch (TimeoutException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                ++errorCounter;
            }
            catch (UnauthorizedAccessException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                ++errorCounter;
            }
        }
        // As in the Bimco driver, anything short of the full 29 bytes counts as not acknowledged,
        // which lets SendMessage retry. UnpackMessage needs at least 29 bytes.
        if (response.Count < RESPONSE_SIZE)
            throw new CommandNotAcknowledgedException("Unable to receive acknoledgement from the scale");
        return response.ToArray();
    }
    /// <summary>
    /// Splits the reply into fixed fields, bytes 0 to 11 for weight, 12 to 19 for price and 20 to
    /// 28 for amount, then strips control characters, unit letters, spaces and dots. Example: a
    /// weight field of STX, three spaces and "0.125 KG" leaves "0125", which parses to 125 and
    /// becomes 0.125 after division by 1000.
    /// </summary>
    private void UnpackMessage(IEnumerable<Byte> receivedMessage)
    {
        var message = new List<Byte>(receivedMessage);
        weightBytes = message.GetRange(0, WEIGHT_SIZE);
        priceBytes = message.GetRange(WEIGHT_SIZE, PRICE_SIZE);
        amountBytes = message.GetRange(WEIGHT_SIZE + PRICE_SIZE, AMOUNT_SIZE);
        Predicate<Byte> cleaner = data =>
            data == STX_ASCII || data == spaceASCII || data == K_ASCII || data == G_ASCII ||
            data == CR_ASCII || data == LF_ASCII || data == dotASCII;
        weightBytes.RemoveAll(cleaner);
        priceBytes.RemoveAll(cleaner);
        amountBytes.RemoveAll(cleaner);
    }
    private static Double DecodeValue(Byte[] bytes)
    {
        // With dots removed the text is a plain run of digits; an empty or non-numeric field makes
        // Double.Parse throw FormatException.
        return Double.Parse(Encoding.ASCII.GetString(bytes));
    }
}
}
#endregion
#region Vedia Scale
namespace Drivers
{
/// <summary>
/// Polls a scale with the bytes 0x00, 0x00, 0x02 and reads an eight-byte packed-decimal weight,
/// with no checksum, over an even-parity serial link.
/// </summary>
public abstract class VediaScale : ElectronicScaleBase
{
    private const int RESPONSE_SIZE = 8;
    private const int WEIGHT_SIZE = 8;
    protected const int MSG_SEND_RETRIES = 2;
    protected const int MSG_SEND_RETRY_WAIT = 100;
    protected const int MSG_RECEIVE_RETRIES = 10;
    protected const int MSG_RECEIVE_RETRY_WAIT = 5;
    private Double currentWeight;
    private readonly Object syncRoot;
    protected VediaScale(DeviceConnector connector) : base(connector)
	{
        SetupConnector();
        syncRoot = new object();
    }
    private void SetupConnector()
    {
        SerialConnector.Parity = Parity.Even;
    }
    public override void Initialize() { }
    public override void GetWeight(out Double weight)
    {
        SendMessage();
        weight = currentWeight;
    }
    private static Byte[] PackMessage()
    {
        return new Byte[]{0x00, 0x00, 0x02};
    }
    private void SendMessage()
    {
        var message = PackMessage();
        lock (syncRoot)
        {
            for (var i = 0; i < MSG_SEND_RETRIES; i++)
            {
                try
                {
                    if (!Connector.IsConnected)
                        return;
                    Connector.SendMessage(message);
                    var response = ReceiveMessage();
                    OnSerialCommandSent(new SerialCommandArgs(message, response));
                    // The whole eight-byte reply is the weight; dividing by 1000 leaves three
                    // decimal places.
                    currentWeight = DecodeValue(response, 0, WEIGHT_SIZE) / 1000;
                    return;
                }
                catch (TimeoutException)
                { Thread.Sleep(MSG_SEND_RETRY_WAIT); }
                catch (CommandNotAcknowledgedException)
                { }
                catch (System.IO.IOException)
                {
                    try { Connector.Dispose(); }
                    catch (System.IO.IOException) { }
                    SerialConnector.CreatePort();
                    // Calling SetupConnector after CreatePort sets even parity on the recreated
                    // port before the error is thrown.
                    SetupConnector();
                    throw new HardwareErrorException(new ErrorState("BadSerialPort", HardwareErrorSeverity.Error));
                }
            }
        }
    }
    /// <summary>
    /// Same reader as in the other drivers, stopping once eight bytes have arrived.
    /// </summary>
    private Byte[] ReceiveMessage()
    {
        var response = new List<Byte>();
        var errorCounter = 0;
        while (errorCounter < MSG_RECEIVE_RETRIES && response.Count < RESPONSE_SIZE)
        {
            try
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                var rec = Connector.ReceiveByte();
                response.Add(rec);
                errorCounter = 0;
            }
            catch (TimeoutException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                ++errorCounter;
            }
            catch (UnauthorizedAccessException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                ++errorCounter;
            }
        }
        if (response.Count < RESPONSE_SIZE)
            throw new CommandNotAcknowledgedException("Unable to receive acknoledgement from the scale");
        return response.ToArray();
    }
    /// <summary>
    /// Reads each byte as two decimal digits with the lowest pair first, weighting byte i by 100 to
    /// the power i - start; as in BimcoScale, MSG_RECEIVE_RETRIES supplies the digit multiplier 10.
    /// Example: 0x45, 0x23, 0x01 then five zero bytes give 45 + 23*100 + 1*10000 = 12345, which
    /// SendMessage turns into 12.345.
    /// </summary>
    private static Double DecodeValue(Byte[] bytes, int start, int size)
    {
        Double result = 0;
        for (var i = size - 1; i >= start; i--)
            result += (((bytes[i] >> 4) * MSG_RECEIVE_RETRIES + (bytes[i] & 0xF)) * Math.Pow(100, i - start));
        return result;
    }
}
#endregion
}
#endregion
}
