/*
 * Reads weight from two Obrarix OD scale models over a serial port. Connect opens the port with
 * 9600 baud, 7 data bits, one stop bit and odd parity by default, turning IO and access failures
 * into HardwareErrorException and disconnecting on any failure. GetWeight repeatedly sends a
 * request and reads a reply through GetMsg until a number followed by "kg" parses or five seconds
 * pass.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
internal  sealed class SerialScaleDriver4 : ElectronicScaleBase<SerialDeviceConnector>, IAddinDriver
{
    private HashSet<DeviceCommands> s_supportedCommands;

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get 
        {
			// Built lazily on first access and reused afterwards; only GetWeight is reported as
			// supported.
			return (s_supportedCommands ?? (s_supportedCommands = new HashSet<DeviceCommands>() { DeviceCommands.GetWeight }));
        }
    }

    // Параметры драйвера для устройства
    public override SerializableDictionary<string, object> GetAttributes()
    {
        SerializableDictionary<string, object> res = new SerializableDictionary<string, object>();
        res.Add(PortNameAttrName, true);
        res.Add(GetDriverAttrName(BaudRateAttrName), true);
        res.Add(BaudRateAttrName, 9600);
		res.Add(GetDriverAttrName(DataBitsAttrName), true);
		// Each plain attribute key holds the default matching what Connect passes to the
		// connector: 7 data bits, one stop bit and parity 1 alongside the odd parity used there.
		res.Add(DataBitsAttrName, 7);
		res.Add(GetDriverAttrName(StopBitsAttrName), true);
		res.Add(StopBitsAttrName, 1);
		res.Add(GetDriverAttrName(ParityAttrName), true);
		res.Add(ParityAttrName, 1);
		return res;
    }

    //Определение устройства
    public override DeviceInfo[]  GetSupportedDevices()
    {
        return new DeviceInfo[] { new DeviceInfo("Obrarix OD", "Obrarix OD-1") , new DeviceInfo("Obrarix OD", "Obrarix OD-3") };
    }

    // Подключиться к устройству    
    public override void  Connect(ConnectParametersCollection parameters)
    {
        if (!Connector.IsConnected)
        {
            Connector.SetPortName(parameters);
            // Подключить базовый интерфейс (последовательный порт)
            Connector.SetBaudRate(parameters, 9600);
            Connector.SetDataBits(parameters, 7);
            Connector.SetStopBits(parameters, StopBits.One);
            Connector.SetParity(parameters, Parity.Odd);
            // Устанавливаем таймауты на прием и передачу данных
            Connector.ReadTimeout = 100;
            Connector.WriteTimeout = 100;
            // The inner catches wrap IO and access errors; the outer catch disconnects for those
            // and any other exception, then rethrows so the caller still sees the failure. Unlike
            // the printer drivers, base.Connect is not called.
            try
            {
                try
                {
                    // Подключиться к устройству
                    Connector.Connect();
                }
                catch (System.IO.IOException err)
                {
                    throw new HardwareErrorException(new ErrorState(DeviceErrorCorder, HardwareErrorSeverity.Error), err);
                }
                catch (UnauthorizedAccessException err1)
                {
                    throw new HardwareErrorException(new ErrorState(DeviceErrorCorder, HardwareErrorSeverity.Error), err1);
                }
            }
            catch (Exception)
            {
                Disconnect();
                throw;
            }
        }
    }
	
	private const string DeviceErrorCorder = "APPKEY_-287827099";
	
	public override void GetWeight(out Double weight)
	{
		// A five second deadline bounds the whole polling loop, with a 100 ms pause after each
		// unusable reply.
		DateTime startTime = DateTime.Now.AddMilliseconds(5000);
		while (DateTime.Now < startTime)
		{
			Connector.SendMessage(new Byte[] { 0x57, 0x0d, 0x0a });
			// Получаем вес
			
			string resultValue = GetMsg().Trim();
			// For a reply "1.250kg", IndexOf gives 5, the substring "1.250" parses with the
			// invariant culture as 1.25, and that is returned.
			int index = resultValue.IndexOf("kg");
			if (index < 0)
			{
				Thread.Sleep(100);
				continue;
			}
			
			double w;
			if (!double.TryParse(resultValue.Substring(0, index), NumberStyles.Any, CultureInfo.InvariantCulture, out w))
			{
				Thread.Sleep(100);
				continue;
			}
			weight = w;
			return;
		}
		// When the deadline passes without a parsable reply, weight is 0 and no exception is
		// raised.
		weight = 0;
	}
	
	private string GetMsg()
	{
		var bytes = new List<byte>();
		// Reading stops at byte 3, at a one second deadline, or after MaxReceiveRetries
		// consecutive timeout or access failures.
		var timeleft = DateTime.Now.AddMilliseconds(1000);
		var retries = 0;
		while (retries < Connector.MaxReceiveRetries && DateTime.Now < timeleft)
		{
			try
			{
				var current = Connector.ReceiveByte();
				// Bytes 13 and 10 are dropped without resetting the retry count.
				if (current == 13 || current == 10)
					continue;
				if (current == 3)
					break;
				bytes.Add(current);
				// Only a stored byte resets the retry count, so retries measure consecutive
				// failures.
				retries = 0;
			}
			catch (TimeoutException)
			{
				Thread.Sleep(100);
				retries++;
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(100);
				retries++;
			}
		}
		// Bytes outside the ASCII range decode as question marks, which then fail the numeric
		// parse in GetWeight.
		return Encoding.ASCII.GetString(bytes.ToArray());
	}
}
