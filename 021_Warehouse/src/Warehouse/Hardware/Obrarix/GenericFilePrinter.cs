/*
 * Configures an image printer whose connector takes a file path and a line width, registered as an
 * add-in driver. The generic connector type is EmptyDeviceConnector, while the base receives a
 * FileImageConnector. Connect fetches that connector back through GetConnector and sets its target
 * file and line width on every call.
 */
using System;
using System.IO;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Extension("/Warehouse/Business/Drivers")]
    public sealed class GenericFilePrinter : ImagePrinter<EmptyDeviceConnector>, IAddinDriver
	{
        public GenericFilePrinter() : base(new FileImageConnector())
		{
		}

		public override DeviceInfo[] GetSupportedDevices()
		{
            return new DeviceInfo[]{new DeviceInfo(StringTable.Get(901875382))};
		}

		public override SerializableDictionary<String, object> GetAttributes()
		{
            // The default path is rebuilt on each call from the Personal folder of the current
            // user, so it follows the account running the process.
            String s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringTable.Get(901875411));
			var res=new SerializableDictionary<String,object>();
            res.Add(StringTable.Get(901875420), true);
            res.Add(StringTable.Get(901875445), s);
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
            FileImageConnector s = (FileImageConnector)GetConnector();
            s.FilePrn = (String)parameters[ConnectParameters.FilePrintFile];
            s.PrnLineWidth = (Int32)parameters[ConnectParameters.LineWidth];
			base.Connect(parameters);
		}
	}
}
