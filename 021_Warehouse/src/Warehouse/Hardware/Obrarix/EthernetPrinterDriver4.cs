/*
 * Registers a network printer driver. It adds cash-drawer kicking to its base commands, supplies
 * default connection and receipt settings, and sets up address, port and encoding before the
 * connector opens. It reads status by sending a fixed byte sequence and testing two bits of the
 * reply, and sets text size with the GS ! command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
	sealed class EthernetPrinterDriver4 : LicensedDriverBase<EthernetDeviceConnector>, IAddinDriver
	{
		/// <summary>
		/// Cached command set, built lazily by SupportedCommands.
		/// </summary>
		HashSet<DeviceCommands> supportedCommands;
		public override HashSet<DeviceCommands> SupportedCommands {
			get {
				// Built on first read from a copy of the base set, so the base set itself is left
				// unchanged and every later read returns the same instance.
				if(this.supportedCommands == null)
				{
					this.supportedCommands = new HashSet<DeviceCommands>((IEnumerable<DeviceCommands>)base.SupportedCommands);
					this.supportedCommands.Add(DeviceCommands.KickCashDrawer);
				}
				return this.supportedCommands;
			}
		}

		public override string Name {
			get {
				return "HP-210";
			}
		}

		public override string Description {
			get {
				return Translator.GetString("Bitek Fiscal Ethernet Driver");
			}
		}

		public override DeviceInfo[] GetSupportedDevices() {
			return new[]
			{
				new DeviceInfo("HP-210", "1.0"),
				new DeviceInfo("HP-210", "bcd")
			};
		}
		public override SerializableDictionary<string, object> GetAttributes() {
			var dictionary = new SerializableDictionary<string, object>();
			dictionary.Add("AllowPreferencesChanges", true);
			dictionary.Add("AllowCustomPorts", true);
			dictionary.Add("UseDnsResolver", true);
			dictionary.Add("Port", 9100);
			dictionary.Add("UsePrinting", true);
			dictionary.Add("CustomEncodingPage", 28595);
			dictionary.Add("CanSpecifyTimeout", true);
			dictionary.Add("Timeout", "3");
			dictionary.Add("MustReadBuffer", true);
			dictionary.Add("ReadBufferInSeparateThread", false);
			dictionary.Add("UseReceiptTotal", true);
			dictionary.Add("ClearNonFiscalReceiptBeforePrint", true);
			dictionary.Add("SagaConnection", true);
			dictionary.Add("SagaInitMessages", true);
			dictionary.Add("UseCashDrawer", true);
			dictionary.Add("SagaConnectionTimeOut", 8);
			// The dictionary goes through WithReceiptSettings, and that call's result is what gets
			// returned.
			return WithReceiptSettings(dictionary);
		}

		public override void Initialize() {
			// Set before base.Initialize runs, so anything the base derives from textCharsPerLine
			// during initialization sees 48.
			textCharsPerLine = 48;
			base.Initialize();
		}

		public override void Connect(Warehouse.Business.Devices.ConnectParametersCollection cpar) {
			// Address, port and encoding are only set up when not yet connected; base.Connect runs
			// in both cases.
			if(!Connector.IsConnected)
			{
				Connector.SetNetworkAddress(cpar);
				Connector.SetNetworkPort(cpar);
				this.SetEncoding(cpar);

				// IOException and UnauthorizedAccessException are wrapped as a critical hardware
				// error. Any exception, wrapped or not, reaches the outer handler, which calls
				// Disconnect before rethrowing.
				try
				{
					try
					{
						Connector.Connect();
					}
					catch(IOException ex)
					{
						throw new HardwareErrorException(new ErrorState("IP Address is not correct"
							, HardwareErrorSeverity.Critical)
							, ex);
					}
					catch(UnauthorizedAccessException ex2)
					{
						throw new HardwareErrorException(new ErrorState("IP Address is not correct"
							, HardwareErrorSeverity.Critical)
							, ex2);
					}
				}
				catch(Exception)
				{
					Disconnect();
					throw;
				}
			}
			base.Connect(cpar);
		}


		public override void GetStatus() {
			this.SendMessageWithAnswer(1, new byte[]
		   {
			   (byte)0x10,
			   (byte)0x04,
			   (byte)0x04,
			   (byte)0x10,
			   (byte)0x04,
			   (byte)0x04,
		   });

			// Bits 0x20 and 0x40 of the first reply byte mark an error: a reply of 0x12 gives 0x12
			// & 0x60 = 0 and clears the state, while 0x72 gives 0x60, sets it and throws.
			if((base.receivedMessage[0] & 0x60) == 0)
			{
				lastErrorState.Unset ("UnsetErrorCompatibility");
			}
			else
			{
				lastErrorState.SetError("UnsetErrorCompatibility");
				throw new HardwareErrorException(lastErrorState);
			}
		}

		protected override void SendTextModeCommand(int width, int height) {
			// Width and height are clamped to 1..8, so 0 becomes 1 and 12 becomes 8.
			if(width > 8)
				width = 8;
			else if(width < 1)
				width = 1;

			if(height > 8)
				height = 8;
			else if(height < 1)
				height = 1;

			// Width minus one fills the high nibble and height minus one the low nibble: width 2,
			// height 3 gives 0x10 | 0x02 = 0x12.
			byte gsExcVal = (byte)(((width - 1) & 0xF) << 4);
			gsExcVal |= (byte)((height - 1) & 0xF);

			SendMessage(new byte[]
			{
			   (byte)0x1D,
			   (byte)0x21,
			   (byte)gsExcVal
			});
		}
	}
}
