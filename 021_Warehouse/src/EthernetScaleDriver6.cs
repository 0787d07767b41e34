/*
 * Two add-in drivers registered at the drivers extension path. EthernetScaleDriver6 talks to a
 * scale over UDP. Connect configures the datagram connector and initializes it. SetItemInScale
 * polls with ENQ until byte 0x06 arrives, sends one fixed-layout item packet, then reads reply
 * bytes, with each wait capped at ten seconds. Item names are encoded through cyrillicDictionary
 * at one byte per character. SerialPrinterDriver7 only supplies a device list, attributes, a frame
 * end byte and a pattern string to TimedSerialDriverBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;


[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetScaleDriver6 : ElectronicScaleBase<EthernetDeviceConnector>, IAddinDriver
{
    public EthernetScaleDriver6()
    {
        
    }

    #region ElectronicScaleBase members

    /// <summary>
    /// Gets collection of supported Obrarix devices.
    /// </summary>
    /// <returns>array of supported devices</returns>
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo("Obrarix", "Obrarix Scale 1.0"),
        };
    }

    /// <summary>
    /// Returns static device attributes
    /// </summary>
    /// <returns>Dictionary of static attributes</returns>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add("NetworkDevice", true);
        attributes.Add("DefaultConnectionType", StringDecoder.GetString(442647873));
        attributes.Add("RemoteMessage", true);
        attributes.Add("MessagePort", 1111);
        return attributes;
    }

    /// <summary>
    /// Gets hash set of supported commands
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // A new set is built on every get, so a caller that edits the returned set changes
            // nothing the driver holds.
            return new HashSet<DeviceCommands> { DeviceCommands.SetItemInScale };
        }
    }

    #endregion

    /// <summary>
    /// Connects device by provided connect parameters collection.
    /// You must override this method if your device is virtual (Without explicit connector)
    /// </summary>
    /// <param name="connectParameters">Connect params collections</param>
    public override void Connect(ConnectParametersCollection connectParameters)
    {

        // Endpoint and UDP datagram settings are applied only while disconnected, so an open
        // connection is not reconfigured.
        if (!Connector.IsConnected)
        {
            Connector.SetNetworkAddress(connectParameters);
            Connector.SetNetworkPort(connectParameters);

            Connector.ReadTimeout = 1000;
            Connector.ProtocolType = ProtocolType.Udp;
            Connector.SocketType = SocketType.Dgram;
            Connector.AutoDisconnect = false;
        }

        // Initialize runs on every Connect, even when already connected. Any failure while
        // connecting or initializing closes the connector and is rethrown as a
        // HardwareErrorException wrapping the original exception.
        try
        {
            if (!Connector.IsConnected)
            {
                Connector.Connect();
            }
            Initialize();
        }
        catch (Exception exc)
        {
            Disconnect();
            throw new HardwareErrorException(new ErrorState("Connection Error", HardwareErrorSeverity.Error), exc);
        }
    }
    /// <summary>
    /// Sets item data in Scale display
    /// </summary>
    /// <param name="code">Code</param>
    /// <param name="name">Name</param>
    /// <param name="price">Price</param>
    /// <param name="barcode">Barcode</param>
    /// <param name="totalExpirationPeriod">Item Expiration Period</param>
    public override void SetItemInScale(string code, string name, double price, string barcode, string unit, ItemExpirationPeriodProperty totalExpirationPeriod)
    {
        // Only the digits of code count, so "A-0123" gives 123. A code of 0 or above 25000 returns
        // without sending anything, and the caller gets no error.
        int icode = Convert.ToInt32(Str.Filter(code, char.IsDigit));
        if (icode == 0 || icode > 25000) return;
        // Polls with ENQ until byte 0x06 arrives or ten seconds pass. Socket errors on reads are
        // ignored and polling resumes. If the deadline passes, the packet below is still sent.
        DateTime stopTime = DateTime.Now.AddSeconds(10);
        //Wait Cts
        while (DateTime.Now < stopTime)
        {
            Connector.SendMessage(new byte[] { 0x05 }/*ENQ*/);
            try
            {
                if (Connector.ReceiveByte() == 0x06)
                {
                    break;
                }
            }
            catch (SocketException)
            {
                
            }
        }


        // The packet opens with a fixed seven-byte header, followed by the item code as two
        // little-endian bytes: 123 gives 0x7B, 0x00.
        List<byte> packet = new List<byte> { 3, 0x57, 0x57, 0x30, 0x30, 0x33, 0x30 };
        packet.Add((byte)icode);
        packet.Add((byte)(icode >> 8));

        // Five characters from index 2 of barcode are digit-filtered and sent as four
        // little-endian bytes. For a barcode starting "2100042" this value is 42.
        var bcode = Convert.ToInt32(Str.Filter(barcode.Substring(2, 5), char.IsDigit));
        packet.Add((byte)bcode);
        packet.Add((byte)(bcode >> 8));
        packet.Add((byte)(bcode >> 16));
        packet.Add((byte)(bcode >> 24));

        // The name always takes exactly 56 bytes: shorter names are padded with NUL characters and
        // longer ones are cut.
        name = Str.PadOrTrimRight(name, 56, '\0');
        packet.AddRange(name.Select(EncodeCyrillicHexcode).ToArray());

        // Price is capped at 9999.99 and sent in hundredths as four little-endian bytes: 12.34
        // becomes 1234, which is sent as 0xD2, 0x04, 0x00, 0x00.
        price = Math.Min(price, 9999.99);
        int intprice = (int)Math.Round(price * 100);

        packet.Add((byte)intprice);//price 
        packet.Add((byte)(intprice >> 8));
        packet.Add((byte)(intprice >> 16));
        packet.Add((byte)(intprice >> 24));

        packet.AddRange(new byte[4]);//noplu counter

        // The first two barcode characters are parsed as a decimal byte, so "21" gives 21.
        // Convert.ToByte throws for text that is not a number or for values over 255.
        packet.Add(Convert.ToByte(barcode.Substring(0, 2)));//scale code
        packet.AddRange(new byte[3]);//frow dlina shtrixcode

        packet.Add((byte)(barcode.Contains("шт.") ? 0 : 128));//units              

        packet.AddRange(new byte[7]);//176 another params we didn't use
        // The whole packet is 89 bytes long.
        Connector.SendMessage(packet.ToArray());
        //Wait Cts
        stopTime = DateTime.Now.AddSeconds(10);
        // Reply reading: countAck counts consecutive 0x02 bytes and resets on any other byte.
        // After two in a row, every further byte increments countEOT, and the second such byte
        // ends the wait. The ten-second deadline also ends it, and the outcome is not reported to
        // the caller.
        int countEOT = 0;
        int countAck = 0;
        while (DateTime.Now < stopTime)
        {

            try
            {
                var ans = Connector.ReceiveByte();
                if (countAck < 2)
                {
                    if (ans == 0x02)
                    {
                        countAck++;
                        continue;
                    }
                    countAck = 0;
                    continue;
                }
                countEOT++;
                if (countEOT == 2) break;
            }
            catch (SocketException)
            {
            }

        }

    }

    /// <summary>
    /// Close connection opened by Connect.
    /// You must override this method if your device is virtual (Without explicit connector).
    /// </summary>
    public override void Disconnect()
    {
        // The null check lets Disconnect run from Connect's failure path even when no connector is
        // present.
        if (Connector != null && Connector.IsConnected)
        {
            Connector.Disconnect();
        }
    }

    private static readonly Dictionary<char, byte> cyrillicDictionary = new Dictionary<char, byte>
    {
        { 'ა', 0xC0 },
        { 'ბ', 0xC1 },
        { 'გ', 0xC3 },
        { 'დ', 0xC4 },
        { 'ე', 0xC5 },
        { 'ვ', 0xC2 },
        { 'ზ', 0xC7 },
        { 'თ', 0xD4 },
        { 'ი', 0xC8 },
        { 'კ', 0xCA },
        { 'ლ', 0xCB },
        { 'მ', 0xCC },
        { 'ნ', 0xCD },
        { 'ო', 0xCE },
        { 'პ', 0xCF },
        { 'ჟ', 0xC6 },
        { 'რ', 0xD0 },
        { 'ს', 0xD1 },
        { 'ტ', 0xD2 },
        { 'უ', 0xD3 },
        { 'ფ', 0xDA },
        { 'ქ', 0xDC },
        { 'ღ', 0xD9 },
        { 'ყ', 0xDB },
        { 'შ', 0xD8 },
        { 'ჩ', 0xD7 },
        { 'ც', 0xD6 },
        { 'ძ', 0xA8 },
        { 'წ', 0xDD },
        { 'ჭ', 0xDE },
        { 'ხ', 0xD5 },
        { 'ჯ', 0xB8 },
        { 'ჰ', 0xDF },
    };

    /// <summary>
    /// A character listed in cyrillicDictionary maps to its table byte. Any other character is cast
    /// to byte, which keeps only the low eight bits of its UTF-16 value, so ASCII letters and NUL
    /// padding pass through unchanged.
    /// </summary>
    private byte EncodeCyrillicHexcode(char c)
    {
        byte ret;
        if (!cyrillicDictionary.TryGetValue(c, out ret))
            return (byte)c;

        return ret;
    }
}

/// <summary>
/// A label printer driver that leaves framing and reading to TimedSerialDriverBase. It only
/// supplies the two device entries, serial attributes at 9600, an LF frame end and a pattern
/// string.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialPrinterDriver7 : TimedSerialDriverBase, IAddinDriver
{
    public SerialPrinterDriver7()
    {
    }

    /// <summary>
    /// Gets collection of supported Obrarix devices.
    /// </summary>
    /// <returns>array of supported devices</returns>
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo("Obrarix", "Obrarix Label  printer 1.0"),
            new DeviceInfo("Obrarix", "Obrarix Label  printer 1.0 Gap"),
        };
    }

    /// <summary>
    /// Returns static device attributes
    /// </summary>
    /// <returns>Dictionary of static attributes</returns>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add("Serial", true);
        attributes.Add(StringDecoder.GetString(442650084), true);
        attributes.Add(StringDecoder.GetString(442650001), 9600);
        return attributes;
    }
    protected override byte? GetFrameEndByte()
    {
        return 10; // LF
    }

    protected override string GetWeightPattern()
    {
        return "scales/obrarix/label";
    }

}
