using System;
using System.Collections.Generic;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix;

/// <summary>
/// Фискальный принтер без открытия обычного фискального чека.
/// </summary>
class RestrictedFiscalPrinterDriver<T0> : FiscalPrinterDriver<T0> where T0 : DeviceConnector, new()
{
	/// <summary>
	/// The supported commands.
	/// </summary>
	HashSet<DeviceCommands> supportedCommands;

	/// <summary>
	/// Construct the instance.
	/// </summary>
	public RestrictedFiscalPrinterDriver()
	{
	}

	/// <summary>
	/// Возвращает поддерживаемые данным драйвером команды.
	/// </summary>
	/// <value>Поддерживаемые драйвером команды.</value>
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if (this.supportedCommands == null)
			{
				this.supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				// OpenFiscalDocument is removed so callers do not offer the ordinary fiscal
				// receipt, which OpenFiscal refuses.
				this.supportedCommands.Remove(DeviceCommands.OpenFiscalDocument);
			}

			return this.supportedCommands;
		}
	}

	/// <summary>
	/// Открывает фискальный чек.
	/// </summary>
	public override void OpenFiscal()
	{
		// Ordinary fiscal receipts are never opened by this driver.
		throw new NotSupportedException();
	}

	/// <summary>
	/// Initializes the FP, checking the localization.
	/// </summary>
	public override void Initialize()
	{
		// Only the "en-GB" and "en" localizations may initialize; any other raises a critical
		// hardware error before base initialization.
		if (BusinessDomain.WorkflowManager.LocalizationCode.IsIn("en-GB", "en") == false)
		{
			throw new HardwareErrorException(new ErrorState("_NotSupportedByLocalization_", HardwareErrorSeverity.Critical), null);
		}

		base.Initialize();
	}
}
