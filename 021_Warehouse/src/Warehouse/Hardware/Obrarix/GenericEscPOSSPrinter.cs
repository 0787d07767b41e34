/*
 * Drives an ESC/POS image printer over a serial port, registered as an add-in driver.
 * GetAttributes returns fixed defaults keyed by StringTable strings, and its last eight entries
 * match the Ethernet image printer's. Connect sets the port, baud rate and handshake and opens the
 * serial connector itself. It then sets the dot width on the EscPosImageConnector returned by
 * GetConnector and calls base.Connect.
 */
using System;
using System.IO.Ports;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
    public sealed class GenericEscPOSSPrinter : ImagePrinter<SerialDeviceConnector>, IAddinDriver
	{
		public GenericEscPOSSPrinter() : base(new EscPosImageConnector<SerialDeviceConnector>())
		{
		}

        public override DeviceInfo[] GetSupportedDevices()
		{
            return new DeviceInfo[]{new DeviceInfo(StringTable.Get(901874914))};
		}

        public override SerializableDictionary<String, object> GetAttributes()
		{
			var res=new SerializableDictionary<String,object>();
			res.Add(StringTable.Get(901873687), true);
			res.Add(StringTable.Get(901873672), true);
			res.Add(StringTable.Get(901873699), 9600);
			res.Add(StringTable.Get(901874953), true);
			res.Add(StringTable.Get(901874987), 0);
			res.Add(StringTable.Get(901874542), true);
			res.Add(StringTable.Get(901874573), true);
			res.Add(StringTable.Get(901874641), true);
			res.Add(StringTable.Get(901874636), 384);
			res.Add(StringTable.Get(901874668), true);
			res.Add(StringTable.Get(901874697), false);
			res.Add(StringTable.Get(901874721), true);
			res.Add(StringTable.Get(901874763), true);
			return res;
		}

        public override void Connect(ConnectParametersCollection parameters)
		{
			if(!Connector.IsConnected) {
				Connector.PortName=(String)parameters[ConnectParameters.Port];
				Connector.BaudRate=(Int32)parameters[ConnectParameters.BaudRate];
				Connector.Handshake=(Handshake)parameters[ConnectParameters.Handshake];
				// The inner catches turn I/O and access failures into a critical
				// HardwareErrorException; the outer catch receives that wrapper or any other
				// error, calls Disconnect and rethrows, so every failed open is followed by
				// Disconnect before the error reaches the caller.
				try {
					try {
						Connector.Connect();
					} catch(System.IO.IOException ex) {
                        throw new HardwareErrorException(new ErrorState(StringTable.Get(901875018), HardwareErrorSeverity.Critical), ex);
					} catch(UnauthorizedAccessException ex) {
                        throw new HardwareErrorException(new ErrorState(StringTable.Get(901875018), HardwareErrorSeverity.Critical), ex);
					}
				} catch(Exception) {
					Disconnect();
					throw;
				}
			}
            EscPosImageConnector<SerialDeviceConnector> s = (EscPosImageConnector<SerialDeviceConnector>)GetConnector();
            // This is read on each call even when already connected, so the dot width can change
            // without reopening the port.
            Boolean s1 = (Boolean)parameters[ConnectParameters.PrintLogo];
            if (s1)
            {
                s.DotsPerLine = (Int32)parameters[ConnectParameters.LineWidth];
            }
			base.Connect(parameters);
		}
	}
}
