/*
 * Drives an ESC/POS text printer over Ethernet as an add-in driver, built on EscPOSTextPrinerBase.
 * GetAttributes returns fixed defaults keyed by StringTable strings. Connect passes the parameters
 * to connector and base-class setters, then to base.Connect.
 */
using System;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Newtonsoft.Json;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
    public sealed class GenericEscPOSTextEPrinter : EscPOSTextPrinerBase<EthernetDeviceConnector>, IAddinDriver
	{
		public GenericEscPOSTextEPrinter()
		{}

        public override DeviceInfo[] GetSupportedDevices()
		{
            return new DeviceInfo[]{new DeviceInfo(StringTable.Get(901875070))};
		}

        public override SerializableDictionary<String, object> GetAttributes()
		{
			var res=new SerializableDictionary<String,object>();
			res.Add(StringTable.Get(901874864), true);
			res.Add(StringTable.Get(901874861), true);
			res.Add(StringTable.Get(901874885), 23);
			res.Add(StringTable.Get(901873755), true);
			res.Add(StringTable.Get(901873743), 866);
			res.Add(StringTable.Get(901875076), true);
			res.Add(StringTable.Get(901875107), 36);
			res.Add(StringTable.Get(901875167), true);
			res.Add(StringTable.Get(901875197), 0);
			res.Add(StringTable.Get(901875200), true);
			// The value of this entry is a StringTable string rather than a literal, looked up on
			// each call.
			res.Add(StringTable.Get(901875262), StringTable.Get(901875289));
			res.Add(StringTable.Get(901874668), true);
			res.Add(StringTable.Get(901874697), false);
			res.Add(StringTable.Get(901875315), true);
			res.Add(StringTable.Get(901874763), true);
			return res;
		}
		
        public override void Connect(ConnectParametersCollection parameters)
		{
			// The endpoint, characters per line, encoding and blank lines before cut are applied
			// only while disconnected; on an open link they keep their earlier values and only
			// base.Connect runs.
			if(!Connector.IsConnected) {
				Connector.SetNetworkAddress(parameters);
				Connector.SetNetworkPort(parameters);
				SetTextCharsPerLine(parameters);
				SetEncoding(parameters);
				SetBlankLinesBeforeCut(parameters);
			}
			base.Connect(parameters);
		}
	}
}
