/*
 * Fiscal printer base that takes OpenFiscal out of its parent's supported commands and throws
 * NotSupportedException if it is called. Initialization fails unless the workflow localization
 * code is one of two accepted codes.
 */
using System;
using System.Collections.Generic;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;

internal class FiscalPrinterBase3<T0> : UsnFiscalPrinter<T0> where T0 : DeviceConnector, new() {
  HashSet<DeviceCommands> supportedCommands;

  public override HashSet<DeviceCommands> SupportedCommands {
    get {
      // The set is copied from the base set on first access and then reused.
      if(supportedCommands == null) {
        supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
        supportedCommands.Remove(DeviceCommands.OpenFiscal);
      }

      return supportedCommands;
    }
  }

  public override void OpenFiscal() {
    throw new NotSupportedException();
  }

  public override void Initialize() {
    // The localization check runs before base.Initialize, so no base initialization happens for
    // other localizations.
    if(!BusinessDomain.WorkflowManager.LocalizationCode.IsIn(new string[] { FirstLocalizationCode, SecondLocalizationCode }))
      throw new HardwareErrorException(new ErrorState(UnsupportedLocalizationMessage, HardwareErrorSeverity.Error), null);

    base.Initialize();
  }
}
