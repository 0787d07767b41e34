/*
 * Drives a display device through VFDDisplayBase, registered as an add-in driver. GetAttributes
 * returns fixed defaults keyed by StringTable strings. Connect sets the port, baud rate and
 * encoding while disconnected, then the inherited displayCharsPerLine, before calling
 * base.Connect.
 */
using System;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Mono.Addins;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
    public sealed class GenericVFDDisplay : VFDDisplayBase, IAddinDriver
	{
        public GenericVFDDisplay()
        {
        }

		public override SerializableDictionary<string, object> GetAttributes()
		{
			var res=new SerializableDictionary<string,object>();
			res.Add(StringTable.Get(901873687), true);
			res.Add(StringTable.Get(901873672), true);
			res.Add(StringTable.Get(901873699), 9600);
			res.Add(StringTable.Get(901873755), true);
			res.Add(StringTable.Get(901873743), 1251);
			res.Add(StringTable.Get(901874542), true);
			res.Add(StringTable.Get(901874573), true);
			res.Add(StringTable.Get(901875473), true);
			res.Add(StringTable.Get(901874636), 20);
			res.Add(StringTable.Get(901875510), 10);
			return res;
		}
		
		public override DeviceInfo[] GetSupportedDevices()
		{
            return new DeviceInfo[]{new DeviceInfo(StringTable.Get(901875546))};
		}

        public override void Connect(ConnectParametersCollection parameters)
        {
            if (!Connector.IsConnected)
            {
                Connector.SetPortName(parameters);
                Connector.SetBaudRate(parameters);
                SetEncoding(parameters);
            }
            // When the flag is false, displayCharsPerLine keeps whatever value it had; when it is
            // true, the value is reset from LineWidth on every call, connected or not.
            Boolean s = (Boolean)parameters[ConnectParameters.PrintLogo];
            if (s)
            {
                displayCharsPerLine = (Int32)parameters[ConnectParameters.LineWidth];
            }
            base.Connect(parameters);
        }
	}
}
