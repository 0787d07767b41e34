/*
 * Drives an ESC/POS image printer over Ethernet, registered as an add-in driver. The base
 * ImagePrinter gets an EscPosImageConnector around the Ethernet connector. GetAttributes returns
 * fixed defaults keyed by StringTable strings. Connect fills in the endpoint and dot width on the
 * connectors, then passes the same parameters to base.Connect.
 */
using System;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
	public sealed class GenericEscPOSEPrinter : ImagePrinter<EthernetDeviceConnector>, IAddinDriver
	{
		public GenericEscPOSEPrinter() : base(new EscPosImageConnector<EthernetDeviceConnector>())
		{
		}
		
		public override DeviceInfo[] GetSupportedDevices()
		{
            return new DeviceInfo[]{new DeviceInfo(StringTable.Get(901874795))};
		}
		
		public override SerializableDictionary<String,object> GetAttributes()
		{
			var res=new SerializableDictionary<String,object>();
			res.Add(StringTable.Get(901874864), true);
			res.Add(StringTable.Get(901874861), true);
			res.Add(StringTable.Get(901874885), 23);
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
			// The endpoint is written only while disconnected, so calling Connect on an open link
			// keeps the earlier address and port.
			if(!Connector.IsConnected) {
				Connector.NetworkAddress=(String)parameters[ConnectParameters.NetworkAddress];
				Connector.NetworkPort=(Int32)parameters[ConnectParameters.NetworkPort];
			}
            // The ESC/POS image connector passed to the base constructor is GetConnector's.
            EscPosImageConnector<EthernetDeviceConnector> s = (EscPosImageConnector<EthernetDeviceConnector>)GetConnector();
            // This branch runs on every call, connected or not; the unboxing casts throw if a key
            // holds null or a value of a different type.
            Boolean s1 = (Boolean)parameters[ConnectParameters.PrintLogo];
            if (s1)
            {
                s.DotsPerLine = (Int32)parameters[ConnectParameters.LineWidth];
            }
			base.Connect(parameters);
		}
	}
}
