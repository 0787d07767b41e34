/*
 * Registers as the operation printer for inter-unit transfers and lets them be printed only when
 * the user may preview operations. The availability check and the print call both test the
 * OperationPreview restriction. Printing passes the selected ids to EntityPrinter, together with a
 * loader by id, a single-receipt factory, a translated title and a factory for printing several
 * transfer receipts together.
 */
#region

using System.Collections.Generic;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Resources;
using Warehouse.AdvancedOperations.Presentation.Dialogs;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

#endregion

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class TransferOperationPrinter : IOperationPrinter
{
    #region Implementation of IOperationPrinter

    public OperationType SupportedType => OperationType.InterUnitTransfer;

    /// <summary>
    /// Only the user's preview right decides; the selection itself is ignored.
    /// </summary>
    public bool CanPrintOperation(SourceItemId selection)
    {
        return BusinessDomain.RestrictionTree.HasAccess( RestrictedResources.OperationPreview );
    }

    public bool PrintOperations(IEnumerable<long> selection)
    {
        // A denied check returns false before anything is loaded. Otherwise the result comes from
        // EntityPrinter.
        if ( BusinessDomain.RestrictionTree.HasAccess( RestrictedResources.OperationPreview ) == false )
            return false;

        return EntityPrinter.PrintOperations<Transfer>(
            selection,
            Transfer.GetById,
            o => new TransferReceipt( o ),
            Translator.GetString( "Transfer Receipt" ),
            o => new PrintMultipleTransferReceipts( o ) );
    }

    #endregion
}
