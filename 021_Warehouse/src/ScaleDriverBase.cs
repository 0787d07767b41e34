/*
 * Talks to a serial scale through a binary exchange that carries a price out and a weight back.
 * Every public weight or price call goes through UpdateScale, which encodes the price and, under
 * syncRoot, sends it and reads a four-byte reply. When the reply yields a nonzero weight, that
 * value divided by 1000 is stored in _weight. GetWeight sends price 0, and callers receive _weight
 * as the last exchange left it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Globalization;

using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Business.Devices;

internal abstract class ScaleDriverBase: ElectronicScaleBase<SerialDeviceConnector>
{
    /// <summary>
    /// Starts at 0, so a read before any successful reply returns 0.
    /// </summary>
    private double _weight = 0;

    /// <summary>
    /// Does no setup and does not call the base Initialize.
    /// </summary>
    public override void Initialize()
    {
    }

    public override void GetWeight(out double weight)
    {
        UpdateScale(0);

        weight = _weight;
    }

    public override void SetPrice(double price)
    {
        UpdateScale(price);
    }

    public override void GetWeightAndSetPrice(out double weight, double price)
    {
        UpdateScale(price);

        weight = _weight;
    }

    /// <summary>
    /// Encodes cents as packed decimal digits, least significant pair first, between 0xEE and 0xAA.
    /// For example, 12.34 becomes 1234, then "00001234", then the pairs 34, 12, 00, 00 parsed as
    /// hex, giving EE 34 12 00 00 AA. Values above 999999.99 are capped.
    /// </summary>
    private byte[] EncodePrice(double price)
    {
        price = Math.Round(price * 100f, MidpointRounding.AwayFromZero);
        price = Math.Min(price, 99999999d);

        NumberFormatInfo numberFormat = new NumberFormatInfo();
        numberFormat.NumberGroupSeparator = String.Empty;
        string strDigits = price.ToString("F0", numberFormat).PadLeft(8, '0');

        List<byte> result = new List<byte>() { 0xEE };

        for (int digitIndex = strDigits.Length - 2; digitIndex >= 0; digitIndex -= 2)
            result.Add(Convert.ToByte(strDigits.Substring(digitIndex, 2), 16));

        result.Add(0xAA);

        return result.ToArray();
    }

    private void UpdateScale(double price)
    {
        Connector.StartDataLogging();
        byte[] response = null;
        byte[] c = EncodePrice(price);

        lock (syncRoot)
        {
            // Two attempts are made. A timeout waits 100 ms before the next try, and a
            // non-acknowledged reply retries at once. Running out of attempts with no reply at all
            // is an error, so the old _weight is not taken for a reading.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    // A closed port ends the call without error and without changing _weight.
                    if (!Connector.IsConnected)
                    {
                        Connector.FinishDataLogging();
                        return;
                    }

                    Connector.SendMessage(c);
                    response = ReceiveWeight();
                    if ((response.Length == 1) && (response[0] == 187)) // OK
                        return;

                    // CalculateWeight returns 0 for a bad checksum or a bad length, so a corrupt
                    // reply and a true zero reading are treated alike and retried.
                    _weight = CalculateWeight(response) / 1000f;

                    if (_weight == 0)
                    {
                        string dataLog = Connector.FinishDataLogging();
                        ErrorHandling.LogError(String.Format("{0}; response length={1}", dataLog, response.Length), ErrorSeverity.Error);
                        throw new CommandNotAcknowledgedException("weight is equals 0");
                    }
                    return;
                }
                catch (TimeoutException)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                catch (CommandNotAcknowledgedException)
                { }
                catch (System.IO.IOException err)
                {
                    // An IO failure is not retried; it ends the loop at once with a hardware
                    // error.
                    ErrorHandling.LogError("Number of retries exceeded. " + Connector.FinishDataLogging(), ErrorSeverity.Error);
                    throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304),
                                                                    HardwareErrorSeverity.Error), err);
                }
            }
        }

        ErrorHandling.LogError("Number of retries exceeded. " + Connector.FinishDataLogging(), ErrorSeverity.Error);
        // A reply that arrived but gave zero weight leaves response non-null, so this path only
        // logs and returns with _weight at 0. The error is thrown only when no four-byte reply
        // ever arrived.
        if (response == null)
            throw new HardwareErrorException(new ErrorState(ErrorText.ConnectionProblem, HardwareErrorSeverity.Error));
    }

    /// <summary>
    /// Reads bytes 5 ms apart until four have arrived. The retry count resets after each byte
    /// received, so only ten timeouts or access errors in a row end the read. Fewer than four bytes
    /// throws CommandNotAcknowledgedException, which UpdateScale treats as a retryable attempt.
    /// </summary>
    private byte[] ReceiveWeight()
    {
        List<byte> responseVector = new List<byte>();

        int retryCount = 0;

        while ((retryCount < 10) && (responseVector.Count < 4))
        {
            try
            {
                System.Threading.Thread.Sleep(5);
                byte b = Connector.ReceiveByte();
                responseVector.Add(b);

                retryCount = 0;
            }
            catch (TimeoutException)
            {
                System.Threading.Thread.Sleep(5);
                ++retryCount;
            }
            catch (UnauthorizedAccessException)
            {
                System.Threading.Thread.Sleep(5);
                ++retryCount;
            }
        }

        if (responseVector.Count != 4)
            throw new CommandNotAcknowledgedException(StringDecoder.GetString(442647332));

        return responseVector.ToArray();
    }

    /// <summary>
    /// The fourth byte must equal the byte sum of the first three, modulo 256. Each byte holds two
    /// decimal digits: 01 23 45 with checksum 69 gives 1*10000 + 23*100 + 45 = 12345, which
    /// UpdateScale turns into 12.345.
    /// </summary>
    private static double CalculateWeight(byte[] response)
    {
        if (response.Length != 4)
            return 0;

        byte sum = 0;
        for (int i = 0; i < response.Length - 1; ++i)
            sum += response[i];

        if (sum != response[3])
            return 0;

        return ((response[0] >> 4) * 10 + (response[0] & 0x0f)) * 10000
            + ((response[1] >> 4) * 10 + (response[1] & 0x0f)) * 100
            + ((response[2] >> 4) * 10 + (response[2] & 0x0f));
    }
}
