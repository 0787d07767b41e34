/*
 * Serial receipt printer add-in built on the licensed driver base. It adds image printing to the
 * base command set and reports a fixed list of supported devices and attributes. Connect opens the
 * serial port at 115200 baud before the base connect. GetStatus polls the device and sets or
 * clears an error flag from the first reply byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Mono.Addins;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialReceiptPrinter : LicensedDriverBase<SerialDeviceConnector>, IAddinDriver
{
	private HashSet<DeviceCommands> supportedCommands;

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// The set is built once from the base commands plus PrintImage and then cached, so
			// later changes to the base set are not seen.
			if (supportedCommands == null)
			{
				supportedCommands = new HashSet<DeviceCommands> (base.SupportedCommands);
				supportedCommands.Add (DeviceCommands.PrintImage);
			}
			return supportedCommands;
		}
	}

	public override string Name
	{
		get
		{
			return StringDecoder.GetText (442638103);
		}
	}

	public override string Description
	{
		get
		{
			return Translator.GetString (StringDecoder.GetText (442638141), null);
		}
	}

	public override DeviceInfo[] GetSupportedDevices ()
	{
		return new DeviceInfo[] {
			new DeviceInfo (StringDecoder.GetText (442638078), StringDecoder.GetText (442638332)),
			new DeviceInfo (StringDecoder.GetText (442638078), StringDecoder.GetText (442638316)),
			new DeviceInfo (StringDecoder.GetText (442638078), StringDecoder.GetText (442638236)),
			new DeviceInfo (StringDecoder.GetText (442638078), StringDecoder.GetText (442638220)),
			new DeviceInfo (StringDecoder.GetText (442638078), StringDecoder.GetText (442638258)),
			new DeviceInfo (StringDecoder.GetText (442638078), StringDecoder.GetText (442638240)),
		};
	}

	public override SerializableDictionary<string, object> GetAttributes ()
	{
		var attributes = new SerializableDictionary<string, object> ();
		attributes.Add (StringDecoder.GetText (442650061), true);
		attributes.Add (StringDecoder.GetText (442659818), true);
		attributes.Add (StringDecoder.GetText (442659724), StringDecoder.GetText (442659745));
		attributes.Add (StringDecoder.GetText (442659431), true);
		attributes.Add (StringDecoder.GetText (442659354), false);
		attributes.Add (StringDecoder.GetText (442661983), true);
		attributes.Add (StringDecoder.GetText (442649046), true);
		return WithReceiptSettings(attributes);
	}

	public override void Initialize ()
	{
		// Set before base.Initialize so the 42-character width is already in place while base
		// initialization runs.
		textCharsPerLine = 42;
		base.Initialize ();
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		if (Connector.IsConnected == false)
		{
			Connector.SetPortName(connectParameters);
			Connector.BaudRate = 115200;
			SetEncoding(866111);
			// IOException and UnauthorizedAccessException become a locking hardware error. The
			// outer catch disconnects on any failure, these included, and rethrows, so a
			// half-opened port is not left behind.
			try
			{
				try
				{
					Connector.Connect();
				}
				catch (IOException ex)
				{
					throw new HardwareErrorException (new ErrorState (StringDecoder.GetText (442647304), HardwareErrorSeverity.LockingFailure), ex);
				}
				catch (UnauthorizedAccessException ex)
				{
					throw new HardwareErrorException (new ErrorState (StringDecoder.GetText (442647304), HardwareErrorSeverity.LockingFailure), ex);
				}
			}
			catch (Exception)
			{
				Disconnect();
				throw;
			}
		}
		base.Connect(connectParameters);
	}

	public override void GetStatus ()
	{
		SendMessageWithAnswer (1, new byte[] { 16, 4, 4, 16, 4, 4 });
		// Masking with 96 tests bits 5 and 6 of the first reply byte. For example, reply 0x12
		// masks to 0 and clears the error, while 0x32 masks to 0x20, so the error is set and
		// thrown.
		if ((receivedMessage[0] & 96) == 0)
		{
			lastErrorState.Unset (StringDecoder.GetText (442636374));
			return;
		}
		lastErrorState.SetError (StringDecoder.GetText (442636374));
		throw new HardwareErrorException (lastErrorState, null);
	}
}
