/*
 * Serial scale driver that reports a weight on request. Connect opens the port at 9600 baud with a
 * 1000 read timeout and turns open failures into HardwareErrorException. GetWeight then repeatedly
 * sends a request and reads the reply through ReceiveString until a reply looks like a weight or
 * five seconds pass. Connect must have succeeded before GetWeight, because GetWeight uses the
 * connector directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialScaleDriver6 : ElectronicScaleBase<SerialDeviceConnector>, IAddinDriver
{
    public SerialScaleDriver6()
    {
       
    }

    /// <summary>
    /// Built on the first get and cached, so every call returns the same set instance.
    /// </summary>
    private HashSet<DeviceCommands> _supportedCommands;

    #region ElectronicScaleBase members

    /// <summary>
    /// Gets hash set of supported commands
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            return _supportedCommands??(_supportedCommands= new HashSet<DeviceCommands>(){DeviceCommands.GetWeight});
        }
    }
    /// <summary>
    /// Returns static device attributes
    /// </summary>
    /// <returns>Dictionary of static attributes</returns>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add("Serial", true);
        return attributes;
    }
    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo("Skylab", "E-501")
        };
    }

    #endregion


    public override void Connect(ConnectParametersCollection connectParameters)
    {
        // Nothing happens when the port is already open. Only unexpected exceptions trigger
        // Disconnect, and they are rethrown unchanged.
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(connectParameters);
            Connector.BaudRate = 9600;
            Connector.ReadTimeout = 1000;

            try
            {
                Connector.Connect();
            }
            catch (System.IO.IOException ex)
            {
                throw new HardwareErrorException(new ErrorState(Translator.GetString("Connection Error"), HardwareErrorSeverity.Error), ex);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                throw new HardwareErrorException(new ErrorState(Translator.GetString("Error on COM port opening."), HardwareErrorSeverity.Error), ex);
            }
            catch (Exception)
            {
                Disconnect();
                throw;
            }
        }
    }
    /// <summary>
    /// Gets weight from the scale.
    /// </summary>
    public override void GetWeight(out double weight)
    {
        // Each attempt logs the raw traffic, so a rejected reply can be written to the error log
        // together with its bytes.
        var time = DateTime.Now.AddMilliseconds(5000);
        
        while (DateTime.Now < time)
        {

            Connector.StartDataLogging();
            Connector.SendMessage(new byte[] {0x57, 0x0d, 0x0a});// W
            var echo = ReceiveString();
            var logging = Connector.FinishDataLogging();
            // A reply is accepted only if it is at least five characters long and ends in 'g'.
            // Otherwise the method waits 100 ms and retries until the five-second deadline.
            if (echo.Length < 5 || !echo.EndsWith("g"))
            {
                ErrorHandling.LogError(string.Format("Read invalid weight {0} length {1}", logging, echo.Length));
                System.Threading.Thread.Sleep(100);
                continue;
            }
            // Drops the last two characters, so "1.250kg" becomes "1.250", which parses with the
            // invariant culture as 1.25. If parsing fails, TryParse sets weight to 0 and the
            // method still returns.
            echo = echo.Substring(0, echo.Length - 2);

            double.TryParse(echo, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out weight);
                
            return;
        }
        // Reached only when no acceptable reply arrived within five seconds.
        weight = 0;
    }

    private string ReceiveString()
    {
        List<byte> response = new List<byte>();
        var time = DateTime.Now.AddMilliseconds(1000);
        int retries = 0;
        // Reading stops after one second or after MaxReceiveRetries consecutive failed reads. Each
        // received byte resets the failure count.
        while (retries < Connector.MaxReceiveRetries && DateTime.Now < time)
        {
            try
            {
                var readByte = Connector.ReceiveByte();
                // CR and LF bytes are skipped. Byte 0x53 ends the reply and is not included in it.
                if (readByte == 10 || readByte == 13)
                {
                    continue;
                }

                if (readByte == 0x53)
                {
                    break;
                }
                    response.Add(readByte);
                    retries = 0;
                
            }
            catch (TimeoutException)
            {
                System.Threading.Thread.Sleep(5);
                retries++;
            }
            catch (UnauthorizedAccessException)
            {
                System.Threading.Thread.Sleep(5);
                retries++;
            }

        }

        // The collected bytes are decoded as ASCII. If nothing arrived, the result is an empty
        // string.
        return Encoding.ASCII.GetString(response.ToArray());

    }
}
