using Mono.Addins;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using Warehouse.Hardware;

/// <summary>
/// Form template whose page size follows the current cash receipt printer.
/// </summary>
[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class ReceiptFormTemplate2 : XmlFormProviderBase {
    protected override Warehouse.Business.Documenting.DocumentBase CreateSampleDocument() {
        return new TanzaniaReceipt();
    }
    
    /// <summary>
    /// Falls back to 350 by 1000 when the receipt printer driver does not report status. A reported
    /// status with no width or height yields 0 for that side, not the fallback.
    /// </summary>
    public override Warehouse.Business.Geometry.SizeI PageSize {
        get {
            IStatusProvider statusProvider;
            statusProvider = BusinessDomain.DeviceManager.CashReceiptPrinterDriver as IStatusProvider;
            if ((statusProvider == null)) {
                return new Warehouse.Business.Geometry.SizeI(0x15e, 0x3e8);
            }
            // GetStatus is called twice, once per dimension, so the printer may be queried twice
            // per read.
            return new Warehouse.Business.Geometry.SizeI(statusProvider.GetStatus().ErrorCode().GetValueOrDefault(), statusProvider.GetStatus().StatusCode().GetValueOrDefault());
        }
    }
}
