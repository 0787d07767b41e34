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
internal sealed class DocumentPrinterDriver : ConnectorDriver<EmptyDeviceConnector>, IAddinDriver
{
	public DocumentPrinterDriver() : base(new FilePrinterDriver())
	{
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]{ new DeviceInfo(StringDecoder.GetString(442662040)) };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		// The default output folder sits under the user's personal folder and is reported as a
		// default attribute.
		string outputDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringDecoder.GetString(442661951));
		SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
		attributes.Add(StringDecoder.GetString(442661934), true);
		attributes.Add(StringDecoder.GetString(442662085), outputDirectory);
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
		// The constructor always supplies a FilePrinterDriver, so this cast holds.
		FilePrinterDriver baseConnector = (FilePrinterDriver)(object)GetDeviceSession();
		baseConnector.SetOutputDirectory((string)parameters[ConnectParameters.OutputDirectory]);
		// PaperWidth is read without checking a flag, so the parameter must always be present as
		// an int.
		baseConnector.SetPrintWidth((int)parameters[ConnectParameters.PaperWidth]);
		if ((bool)parameters[ConnectParameters.UseMarginLeft])
		{
			baseConnector.SetLeftMargin(new int?((int)parameters[ConnectParameters.MarginLeft]));
		}
		else
		{
			baseConnector.SetLeftMargin(null);
		}
		if ((bool)parameters[ConnectParameters.UseMarginTop])
		{
			baseConnector.SetRightMargin(new int?((int)parameters[ConnectParameters.MarginTop]));
		}
		else
		{
			baseConnector.SetRightMargin(null);
		}
		base.Connect(parameters);
	}
}
