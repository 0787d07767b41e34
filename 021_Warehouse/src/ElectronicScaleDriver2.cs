using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Mono.Addins;

using Newtonsoft.Json;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;

using Warehouse.Data;
using Warehouse.Data.DataBinding;

using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

//scales
[Extension("/Warehouse/Business/Drivers")]
internal sealed class ElectronicScaleDriver2 : ElectronicScaleBase<SerialDeviceConnector>, IAddinDriver
{
	#region Commands
	private HashSet<DeviceCommands> supportedCommands;
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if(this.supportedCommands == null) {
				this.supportedCommands = new HashSet<DeviceCommands> {
					//Commands
					DeviceCommands.GetWeightInformation
				};
			}
			return this.supportedCommands;
		}
	}
	#endregion

	#region Attributes
	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> res = new SerializableDictionary<string, object>();
		res.Add(ConnectParameters.PortName, true);
		return res;
	}
	public override DeviceInfo[] GetSupportedDevices()
	{
		DeviceInfo[] res;
		res = new DeviceInfo[] {
			new DeviceInfo(TranslationKeys.TYPE_BELBALANCE, TranslationKeys.DEVICE_BELBALANCE_DESCRIPTION)
		};

		return res;
	}
	#endregion

	#region Connect
	public override void Connect(ConnectParametersCollection parameters)
	{
		// The port settings and opening happen only when the device is not connected yet. The 300
		// ms read timeout keeps each byte read inside GetWeight's one-second loop short.
		if(false == Connector.IsConnected) {
			Connector.SetPortName(parameters);
			Connector.BaudRate = 9600;
			Connector.ReadTimeout = 300;


			try {
				Connector.Connect();

			} catch(System.IO.IOException exception) {
				throw new HardwareErrorException(new ErrorState(TranslationKeys.ERROR_CANNOT_OPEN_PORT, HardwareErrorSeverity.Error), exception);
			} catch(UnauthorizedAccessException exception) {
				throw new HardwareErrorException(new ErrorState(TranslationKeys.ERROR_CANNOT_OPEN_PORT, HardwareErrorSeverity.Error), exception);
			} catch(Exception) {
				Disconnect();
				throw;
			}


		}
	}
	#endregion

	#region Receive Weight
	public override void GetWeight(out double weight)
	{
		//0xAA - send a request to the device
		//0xBB - the result is invalid
		Connector.SendMessage(new byte[] { 0xAA });
		int val;
		List<byte> buffer = new List<byte>();
		DateTime timeout = DateTime.Now.AddMilliseconds(1000);

		while(DateTime.Now < timeout) {
			try {
				// receive the byte
				byte b = Connector.ReceiveByte();
				// 0xBB drops any bytes already gathered, so a frame always starts again from its
				// first byte and never mixes two readings.
				if(b == 0xBB) {   // result is invalid
					buffer.Clear();
					Thread.Sleep(5);
					continue;
				}
				buffer.Add((byte)b);
				// The first three bytes carry six BCD digits, high nibble first, and the fourth
				// byte is read but not used in the value. Bytes 0x01 0x23 0x45 give
				// 0+10000+2000+300+40+5 = 12345, so the weight is 12.345.
				if(buffer.Count == 4) {
					//BCD bytes:
					val = ((buffer[0] >> 4) & 0x0F) * 100000; //byte 1
					val += (buffer[0] & 0x0F) * 10000;        //byte 1
					val += ((buffer[1] >> 4) & 0x0F) * 1000;  //byte 2
					val += (buffer[1] & 0x0F) * 100;          // byte 2
					val += ((buffer[2] >> 4) & 0x0F) * 10;    //byte 3
					val += (buffer[2] & 0x0F);                //byte 3
					weight = val / 1000.0;
					return;
				}
			} catch(TimeoutException) {
				Thread.Sleep(5);
			} catch(UnauthorizedAccessException) {
				Thread.Sleep(5);
			}
		}
		// A weight of 0 is also what the caller gets when no full frame arrived within the
		// deadline.
		weight = 0;
	}
	#endregion
}
