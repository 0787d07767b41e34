using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class EthernetRegisterDriver : ConnectorDriver<EmptyDeviceConnector>, IAddinDriver
{
	public EthernetRegisterDriver() : base(new EmptyFormPrinterDriver())
	{
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{ new DeviceInfo(StringDecoder.GetString(442659093)) };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442659084), true);
		attributes.Add(StringDecoder.GetString(442659104), true);
		attributes.Add(StringDecoder.GetString(442659265), false);
		attributes.Add(StringDecoder.GetString(442659309), true);
		attributes.Add(StringDecoder.GetString(442659202), 384);
		attributes.Add(StringDecoder.GetString(442659234), true);
		attributes.Add(StringDecoder.GetString(442659392), true);
		attributes.Add(StringDecoder.GetString(442659431), true);
		attributes.Add(StringDecoder.GetString(442659354), false);
		attributes.Add(StringDecoder.GetString(442659378), true);
		attributes.Add(StringDecoder.GetString(442649046), true);
		attributes.Add(StringDecoder.GetString(442651936), true);
		attributes.Add(StringDecoder.GetString(442659544), true);
		attributes.Add(StringDecoder.GetString(442659570), true);
		return attributes;
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// The constructor always supplies an EmptyFormPrinterDriver, so this cast holds.
		EmptyFormPrinterDriver baseConnector = (EmptyFormPrinterDriver)(object)GetDeviceSession();
		baseConnector.SetUseDefaultPrinter((bool)parameters[ConnectParameters.UseDefaultPrinter]);
		baseConnector.SetPrinterName((string)parameters[ConnectParameters.PrinterName]);
		// Both branches call the setter on every connect, so a value from an earlier connect never
		// carries over.
		if ((bool)parameters[ConnectParameters.UseCustomPaperWidth])
		{
			baseConnector.SetCustomPaperWidth(new int?((int)parameters[ConnectParameters.PaperWidth]));
		}
		else
		{
			baseConnector.SetCustomPaperWidth(null);
		}
		if ((bool)parameters[ConnectParameters.UseMarginLeft])
		{
			baseConnector.SetPrinterMarginLeft(new int?((int)parameters[ConnectParameters.MarginLeft]));
		}
		else
		{
			baseConnector.SetPrinterMarginLeft(null);
		}
		if ((bool)parameters[ConnectParameters.UseMarginTop])
		{
			baseConnector.SetPrinterMarginTop(new int?((int)parameters[ConnectParameters.MarginTop]));
		}
		else
		{
			baseConnector.SetPrinterMarginTop(null);
		}
		base.Connect(parameters);
	}
}
