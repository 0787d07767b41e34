/*
 * A serial fiscal registrar driver for four listed device models. It fixes text and logo
 * dimensions, and it ensures a shift is open before each fiscal receipt. On first use it reads the
 * operator state from the device, caches it in a nullable flag, and resets the flag after a Z
 * report. It also clears two specific error flags after status parsing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
sealed class FiscalPrinterDriver11 : ClPrinterDriverBase<SerialDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// Null means not yet queried. True means the shift is known to be open. False is set after a Z
	/// report, so the next receipt opens the shift again.
	/// </summary>
	private bool? openFiscalFlag;

	#region Implementation of IAddinDriver

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{ "readDTR", true },
			{ "passwordSel", true },
			{ "password", "0" },
			{ "readCTS", true },
			{ "baudRate", 115200 },
			{ "netPortSave", true },
			{ "encodingSel", 866111 },
			{ "dataBits", true },
			{ "dtrEnable", true }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[]
		{
			new DeviceInfo(DeviceClasses.FiscalRegistrar, "ШБВ-0.6(3,6)-1/20-RS"),
			new DeviceInfo(DeviceClasses.FiscalRegistrar, "ШБВ-0.6(3,6)-1/20-1-Е"),
			new DeviceInfo(DeviceClasses.FiscalRegistrar, "ШБВ-3(15)-2/20-RS"),
			new DeviceInfo(DeviceClasses.FiscalRegistrar, "ШБВ-3(15)-2/20-1-Е")
		};
	}

	public override void Initialize()
	{
		// These dimensions are assigned before base.Initialize, so they are already in place when
		// the base class runs.
		fiscalTextCharsPerLine = 30;
		nonFiscalTextCharsPerLine = 46;
		itemNameCharsPerLine = 72;
		graphicalLogoWidth = 432;
		graphicalLogoHeight = 96;
		base.Initialize();
	}

	public override void Connect(ConnectParametersCollection connectParameters)
	{
		if (!Connector.IsConnected)
		{
			Connector.SetPortName(connectParameters);
			Connector.SetBaudRate(connectParameters, 9600);
			SetPassword(connectParameters);
			SetEncoding(connectParameters);
		}
		base.Connect(connectParameters);
	}
	#endregion

	public override void OpenFiscal()
	{
		// The running balance restarts at zero for every new receipt.
		balance = 0;
		CheckOperatorPassword();
		// The arguments are tab-separated: "1", the operator password, "1", "0" and an empty
		// trailing field. They are sent with command byte 0x30.
		var stb = new StringBuilder();
		stb.Append('1');
		stb.Append('\t');
		stb.Append(operatorPassword);
		stb.Append('\t');
		stb.Append('1');
		stb.Append('\t');
		stb.Append('0');
		stb.Append('\t');
		stb.Append('\t');
		SendMessage(0x30, DeviceCommands.OpenFiscalChequeType51, defaultEnc.GetBytes(stb.ToString()));
	}

	private void CheckOperatorPassword()
	{
		if (!openFiscalFlag.HasValue)
		{
			//получаем флаг текущего оператора
			this.SendMessage((byte)(0x4D), DeviceCommands.ReadOperatorInfo00, Array.Empty<byte>());
			// The reply is split on tabs. A second field of "0" marks the shift as open, so
			// nothing more is sent. A reply with fewer than two fields throws.
			var mRes = defaultEnc.GetString(receivedArguments).Split('\t');
			openFiscalFlag = mRes[1] == "0";        //открытая смена или закрытая Да-открытая
		}

		if (!openFiscalFlag.Value)       //если смена уже открыта, то ничего не делать
		{
			// This sends the same 0x30 command as OpenFiscal, but with "4" in the fourth field.
			// The flag is then set to true so later receipts skip this step.
			var stb = new StringBuilder();
			stb.Append('1');
			stb.Append('\t');
			stb.Append(operatorPassword);
			stb.Append('\t');
			stb.Append('1');
			stb.Append('\t');
			stb.Append('4');
			stb.Append('\t');
			stb.Append('\t');
			SendMessage(0x30, DeviceCommands.OpenFiscalChequeType51, defaultEnc.GetBytes(stb.ToString()));
			openFiscalFlag = true;
		}
	}

	public override void DailyZReport(bool write, out string fiscal, out Dictionary<FiscalPrinterTaxGroup, double> taxAmounts)
	{
		base.DailyZReport(write, out fiscal, out taxAmounts);
		// Clearing the flag after the report forces CheckOperatorPassword to send the
		// shift-opening command again.
		openFiscalFlag = false;
	}

	protected override void ParseStatus(byte[] statusBytes)
	{
		base.ParseStatus(statusBytes);
		// These two conditions are removed after the base parse, so they never remain in the
		// reported error state.
		lastErrorState.Unset("SENSITIVE_CUPBORD_TOP_EXTERNAL");
		lastErrorState.Unset("SENSITIVE_CUPBORD_TOP");
	}
}
