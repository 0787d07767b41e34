/*
 * Registers as the operation printer for proforma invoices and lets them be printed only when the
 * user may preview operations. The availability check and the print call both test the same
 * OperationPreview restriction. Printing passes the selected ids to EntityPrinter, together with a
 * loader by id, a single-receipt factory, a translated title and a factory for printing several
 * invoices at once.
 */
#region

using System.Collections.Generic;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Resources;
using Warehouse.AdvancedOperations.Presentation.Dialogs;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

#endregion

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class ProformaInvoiceOperationPrinter : IOperationPrinter
{
    #region Implementation of IOperationPrinter

    public OperationType SupportedType => OperationType.ProformaInvoice;

    /// <summary>
    /// The selection is not inspected; only the user's preview right decides.
    /// </summary>
    public bool CanPrintOperation(SourceItemId selection)
    {
        return BusinessDomain.RestrictionTree.HasAccess( RestrictedResources.OperationPreview );
    }

    public bool PrintOperations(IEnumerable<long> selection)
    {
        // When access is denied the method returns false without printing. Otherwise the result is
        // whatever EntityPrinter reports.
        if ( BusinessDomain.RestrictionTree.HasAccess( RestrictedResources.OperationPreview ) == false )
            return false;

        return EntityPrinter.PrintOperations<ProformaInvoice>(
            selection,
            ProformaInvoice.GetById,
            o => new ProformaInvoiceReceipt( o ),
            Translator.GetString( "Proforma Invoice" ),
            o => new PrintMultipleProformaInvoices( o ) );
    }

    #endregion
}
