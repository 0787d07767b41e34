/*
 * A receipt formatter that, for signed operations, prints a verification block before the standard
 * footer. The block is a centered QR code between paper feeds, then the device ID and verification
 * code on left-aligned lines.
 */
using Warehouse.Business.Devices;
using Warehouse.Hardware.Obrarix;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

sealed class SignatureReceiptDriver<T> : ReceiptFormatter<T> where T : DeviceConnector, new()
{
	public SignatureReceiptDriver(FiscalPrinterBase4<T> driver) : base(driver)
	{
	}

	public override void PrintFooter(Operation operation)
	{
		var signedOperation = operation as ISignedOperation;
		// The object casts make these comparisons plain reference null checks, which skip any
		// overloaded equality operators. Operations without a signature print only the base
		// footer.
		if ((object)signedOperation != null && (object)signedOperation.Signature != null)
		{
			SaleSignature signature = signedOperation.Signature;
			// Alignment goes back to left after the QR code, so the following text and the base
			// footer do not print centered.
			Driver.PaperFeed();
			Driver.SetAlignment(DriverBase.TextAlign.Center);
			Driver.PrintQRCode(signature.ReceiptVerificationQRCode);
			Driver.PaperFeed();
			Driver.SetAlignment(DriverBase.TextAlign.Left);
			Driver.PrintFreeText("Device ID: " + signature.DeviceId);
			Driver.PrintFreeText("Verification code: " + signature.ReceiptVerificationCode);
		}
		base.PrintFooter(operation);
	}
}
