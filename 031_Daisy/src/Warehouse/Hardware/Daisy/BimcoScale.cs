/*
 * Drives a serial price-computing scale. GetWeight, SetPrice and GetWeightAndSetPrice all send the
 * same price frame and read back a four-byte weight reply under the shared syncRoot lock.
 * ExchangePrice keeps the decoded weight in lastWeight, so a failed exchange leaves the previous
 * reading in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;

namespace Warehouse.Hardware.Daisy;

public abstract class BimcoScale : ElectronicScaleBase<SerialDeviceConnector>
{
    protected const int MSG_SEND_RETRIES = 2;
    protected const int MSG_SEND_RETRY_WAIT = 100;
    protected const int MSG_RECEIVE_RETRIES = 10;
    protected const int MSG_RECEIVE_RETRY_WAIT = 5;

    /// <summary>
    /// Last weight in kilograms, kept across exchanges and returned by the weight getters.
    /// </summary>
    private double lastWeight = 0.0;
    protected BimcoScale() { }

    public override void Initialize()
    {
    }

    public override void GetWeight(out double weight)
    {
        // Sends a zero price just to trigger a weight reply.
        ExchangePrice(0);
        weight = lastWeight;
    }

    public override void SetPrice(double price)
    {
        ExchangePrice(price);
    }

    public override void GetWeightAndSetPrice(out double weight, double price)
    {
        ExchangePrice(price);
        weight = lastWeight;
    }
    #region Private
    /// <summary>
    /// Builds 0xEE, four BCD bytes with the least significant pair first, then 0xAA. Example: 12.34
    /// becomes "00001234", sent as EE 34 12 00 00 AA. Cents are capped at 99999999.
    /// </summary>
    private byte[] BuildPriceMessage(double price)
    {
        price = Math.Round(price * 100, MidpointRounding.AwayFromZero);
        price = Math.Min(price, 99999999);

        var nfi = new NumberFormatInfo {NumberGroupSeparator = string.Empty};
        string msg = price.ToString(nfi);

        msg = msg.PadLeft(8, '0');

        var res = new List<byte> {0xEE};
        for (int i = msg.Length - 2; i >= 0; i -= 2)
            res.Add(Convert.ToByte(msg.Substring(i, 2), 16));

        res.Add(0xAA);
        return res.ToArray();
    }

    private void ExchangePrice(double price)
    {
        byte[] message = BuildPriceMessage(price);

        // Up to two attempts. A timeout waits 100 ms before retrying, a short reply retries at
        // once, and an I/O error aborts with a hardware error. A disconnected port returns without
        // changing lastWeight.
        lock (syncRoot)
            for (int tries = 0; tries < MSG_SEND_RETRIES; tries++)
                try
                {
                    if (Connector.IsConnected == false)
                        return;

                    Connector.SendMessage(message);

                    // read the ACK
                    byte[] ack = ReadResponse();
                    if (ack.Length == 1 && ack[0] == 0xBB)
                        return;

                    // read the weight
                    lastWeight = DecodeWeight(ack) / 1000.0;
                    return;
                }
                catch (TimeoutException)
                {
                    Thread.Sleep(MSG_SEND_RETRY_WAIT);
                }
                catch (CommandNotAcknowledgedException)
                {
                }
                catch (IOException ioEx)
                {
                    throw new HardwareErrorException(new ErrorState("Failed to read from the port. Wire broken?", HardwareErrorSeverity.Error), ioEx);
                }
    }

    /// <summary>
    /// Collects bytes until it has four, giving up after ten consecutive timeouts. The counter
    /// resets with each byte received, so a slow but steady reply still completes.
    /// </summary>
    private byte[] ReadResponse()
    {
        var data = new List<byte>();
        int timeOutCount = 0;
        while (timeOutCount < MSG_RECEIVE_RETRIES && data.Count < 4)
        {
            try
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                byte b = Connector.ReceiveByte();
                data.Add(b);
                timeOutCount = 0;
            }
            catch (TimeoutException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                timeOutCount++;
            }
            catch (UnauthorizedAccessException)
            {
                Thread.Sleep(MSG_RECEIVE_RETRY_WAIT);
                timeOutCount++;
            }
        }

        if (data.Count != 4)
            throw new CommandNotAcknowledgedException("Insuficient weight! !");

        return data.ToArray();
    }

    /// <summary>
    /// Three BCD bytes followed by a checksum equal to their sum mod 256. Example: 00 12 34 46
    /// decodes to 1234 grams. A wrong checksum yields 0.
    /// </summary>
    private static double DecodeWeight(byte[] response)
    {
        if (response.Length != 4)
            return 0;

        byte sum = 0;
        for (int i = 0; i < 3; i++)
            sum += response[i];
        if (sum != response[3])
            return 0;

        return ((response[0] >> 4) * 10 + (response[0] & 15)) * 10000 + ((response[1] >> 4) * 10 + (response[1] & 15)) * 100 +
               ((response[2] >> 4) * 10 + (response[2] & 15));
    }
    #endregion
}
