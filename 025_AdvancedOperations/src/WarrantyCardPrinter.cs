/*
 * Prints warranty card operations behind the PrintWarrantyCard access right. CanPrintOperation
 * checks only that right and ignores the id it is given. PrintOperations returns false without the
 * right; otherwise it hands the ids to EntityPrinter along with a loader by id, a document
 * factory, a translated title and a factory for the dialog that shows several cards.
 */
using System;
using System.Collections.Generic;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;

using Mono.Addins;

[Extension( "/Warehouse/Presentation/OperationPrinter" )]
internal sealed class WarrantyCardPrinter : IOperationPrinter
{
	public OperationType SupportedType => OperationType.WarrantyCard;

	public bool CanPrintOperation( SourceItemId operationId )
	{
		return BusinessDomain.RestrictionTree.HasAccess( Accesses.Operations.OperationPrinters.PrintWarrantyCard );
	}

	public bool PrintOperations( IEnumerable<Int64> operationIDs )
	{
		// The right is checked again here, so a caller that skips CanPrintOperation still cannot
		// print without it.
		if( !BusinessDomain.RestrictionTree.HasAccess( Accesses.Operations.OperationPrinters.PrintWarrantyCard ) )
		{
			return false;
		}

		return EntityPrinter.PrintOperations( operationIDs,
											  WarrantyCard.GetById,
											  dataSource => new Warehouse.AdvancedOperations.Business.Documents.WarrantyCardDocument( dataSource ),
											  Translator.GetString( "Print guest check-out list" ),
											  documents => new PrintMultipleWarrantyCardsDialog( documents ) );
	}
}
