/*
 * Sends printer output to PNG preview files instead of to hardware, using a connector that does
 * nothing. Connect takes the session's PngPreviewPrinter, sets its output folder and line width
 * from the connect parameters, and then runs the base connect. GetAttributes provides default
 * settings, including a folder under the user's personal directory.
 */
using System;
using System.IO;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class FileDeviceDriver : ConnectorDriver<EmptyDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// The preview printer passed here is the session object that Connect later casts back to
	/// PngPreviewPrinter.
	/// </summary>
	public FileDeviceDriver() : base(new PngPreviewPrinter())
	{
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo(StringDecoder.GetString(442661892)) };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		// This default folder sits under Environment.SpecialFolder.Personal, which is the home
		// directory on Unix-like systems.
		string desktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringDecoder.GetString(442661951));
		return new SerializableDictionary<string, object> {
			  { StringDecoder.GetString(442661934), true },
			  { StringDecoder.GetString(442662085), desktopPath },
			  { StringDecoder.GetString(442659309), true },
			  { StringDecoder.GetString(442659202), 384 },
			  { StringDecoder.GetString(442659431), true },
			  { StringDecoder.GetString(442659354), false },
			  { StringDecoder.GetString(442659378), true },
			  { StringDecoder.GetString(442649046), true },
			  { StringDecoder.GetString(442651936), true },
			  { StringDecoder.GetString(442659544), true },
			  { StringDecoder.GetString(442659570), true },
		};
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		// These settings must be applied before base.Connect. The Path entry must be a string and
		// CharsPerLine must be a boxed int, or the casts throw.
		PngPreviewPrinter driver = (PngPreviewPrinter) GetDeviceSession();
		driver.SetOutputDirectory((string) cp[ConnectParameters.Path]);
		driver.SetDotsPerLine((int) cp[ConnectParameters.CharsPerLine]);

		base.Connect(cp);
	}
}
