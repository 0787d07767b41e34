/*
 * Drives an ESC/POS text printer over a serial port, built on EscPOSTextPrinerBase and registered
 * at the drivers extension path. GetAttributes repeats the Ethernet text printer's defaults, with
 * the serial image printer's serial entries in place of the network ones. Connect configures the
 * port, baud rate, handshake and text layout, opens the connector, then calls base.Connect.
 */
using System;
using System.IO.Ports;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	public sealed class GenericEscPOSTextSPrinter : EscPOSTextPrinerBase<SerialDeviceConnector>
	{
		public GenericEscPOSTextSPrinter()
		{}

        public override DeviceInfo[] GetSupportedDevices()
		{
            return new DeviceInfo[]{new DeviceInfo(StringTable.Get(901875310))};
		}
		
        public override SerializableDictionary<String, object> GetAttributes()
		{
			var res=new SerializableDictionary<String,object>();
			res.Add(StringTable.Get(901873687), true);
			res.Add(StringTable.Get(901873672), true);
			res.Add(StringTable.Get(901873699), 9600);
			res.Add(StringTable.Get(901874953), true);
			res.Add(StringTable.Get(901874987), 0);
			res.Add(StringTable.Get(901873755), true);
			res.Add(StringTable.Get(901873743), 866);
			res.Add(StringTable.Get(901875076), true);
			res.Add(StringTable.Get(901875107), 36);
			res.Add(StringTable.Get(901875167), true);
			res.Add(StringTable.Get(901875197), 0);
			res.Add(StringTable.Get(901875200), true);
			res.Add(StringTable.Get(901875262), StringTable.Get(901875289));
			res.Add(StringTable.Get(901874668), true);
			res.Add(StringTable.Get(901874697), false);
			res.Add(StringTable.Get(901875315), true);
			res.Add(StringTable.Get(901874763), true);
			return res;
		}
		
		public override void Connect(ConnectParametersCollection parameters)
		{
			if(!Connector.IsConnected) {
				Connector.SetPortName(parameters);
				Connector.SetBaudRate(parameters);
				Connector.Handshake=(Handshake)parameters[ConnectParameters.Handshake];
				// Text layout is set before the port is opened and, like the port settings, is
				// skipped when the connector is already connected.
				SetTextCharsPerLine(parameters);
				SetEncoding(parameters);
				SetBlankLinesBeforeCut(parameters);
				// IOException and UnauthorizedAccessException become a critical
				// HardwareErrorException; any other exception triggers Disconnect and is rethrown
				// unchanged.
				try {
					Connector.Connect();
				} catch(System.IO.IOException ex) {
                    throw new HardwareErrorException(new ErrorState(StringTable.Get(901875018), HardwareErrorSeverity.Critical), ex);
				} catch(UnauthorizedAccessException ex) {
                    throw new HardwareErrorException(new ErrorState(StringTable.Get(901875018), HardwareErrorSeverity.Critical), ex);
				} catch(Exception) {
					Disconnect();
					throw;
				}
			}
			base.Connect(parameters);
		}
	}	
}
