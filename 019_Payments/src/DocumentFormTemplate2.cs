/*
 * Form template extension that hands its receipt form provider base a new PaymentReceiptForm each
 * time a sample document is requested.
 */
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Component.Documenting;
using Warehouse.Data;

[Mono.Addins.Extension("/Warehouse/Business/Documenting/FormTemplate")]
sealed class DocumentFormTemplate2 : ReceiptFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new PaymentReceiptForm();
	}
}
