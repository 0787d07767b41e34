/*
 * Registers a receipt form template whose preview is built from a new CustomerSlipPrinter
 * document; all other behaviour comes from ReceiptFormProvider.
 */
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;

[Mono.Addins.Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class SampleFormTemplate : ReceiptFormProvider
{
    public SampleFormTemplate() : base()
    {
    }

    protected override DocumentBase CreateSampleDocument() => new CustomerSlipPrinter();
}
