/*
 * Prints sale return operations, gated on the sale return access restriction. CanPrintOperation
 * ignores the given id and checks only that access. PrintOperations checks the access again and
 * gives EntityPrinter the loader, a document factory, the title and a print dialog factory.
 */
using System.Collections.Generic;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Data.Utils;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.AdvancedOperations.Presentation.Dialogs;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class ReturnOperationPrinter : IOperationPrinter
{
	public OperationType SupportedType => OperationType.SaleReturn;
	
	public bool CanPrintOperation(SourceItemId o) => BusinessDomain.RestrictionTree.HasAccess(Constants.SaleReturnOperation);

	/// <summary>
	/// The &amp;&amp; short-circuits, so without access nothing is loaded or printed and false is
	/// returned.
	/// </summary>
	public bool PrintOperations(IEnumerable<long> o)
		=> BusinessDomain.RestrictionTree.HasAccess(Constants.SaleReturnOperation) &&
		   EntityPrinter.PrintOperations(o, Return.GetById, @as => new ReturnDocument(@as),
			   Translator.GetString($"Print sale return"),
			   documents => new DocumentPrintDialog(documents));
}
