/*
 * Form template add-in for cash receipts. SourceType chooses the document type from the workflow's
 * localization code. The sample document is always a DefaultCashReceipt. PageSize is taken from
 * the cash-receipt printer driver's status when that driver implements IStatusProvider, and is 350
 * by 1000 otherwise.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
sealed class WarehouseDocumentFormTemplate2 : XmlFormProviderBase
{
    public Type SourceType
    {
        get
        {
            // Only the first decoded localization code selects ReceiptForm; the second code and
            // every other value yield DefaultCashReceipt.
            if (BusinessDomain.WorkflowManager.LocalizationCode == StringDecoder.GetString(442660471))
            {
                return typeof(ReceiptForm);
            }
            else if (BusinessDomain.WorkflowManager.LocalizationCode == StringDecoder.GetString(442660472))
            {
                return typeof(DefaultCashReceipt);
            }
            return typeof(DefaultCashReceipt);
        }
    }

    protected override DocumentBase CreateSampleDocument()
    {
        return new DefaultCashReceipt();
    }

    public override SizeI PageSize
    {
        get
        {
            var driver = BusinessDomain.DeviceManager.CashReceiptPrinterDriver as IStatusProvider;
            if (driver == null)
            {
                return new SizeI(350, 1000);
            }
            
            // Width comes from ErrorCode and height from StatusCode, each falling back to 0 when
            // absent. GetStatus is called separately for each value.
            return new SizeI(driver.GetStatus().ErrorCode().GetValueOrDefault(), driver.GetStatus().StatusCode().GetValueOrDefault());
        }
    }
}
