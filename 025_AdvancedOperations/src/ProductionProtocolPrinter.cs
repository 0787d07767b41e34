using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Search;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class ProductionProtocolPrinter : IOperationPrinter
{
	public OperationType SupportedType => OperationType.ComplexProduction;

	/// <summary>
	/// The same two checks are repeated in PrintOperations, because printing can be requested
	/// without asking this method first.
	/// </summary>
	public bool CanPrintOperation(SourceItemId o) =>
		!PresentationDomain.CheckPurchasePricesDisabled() &&
		BusinessDomain.RestrictionTree.HasAccess("/advanced-operations/craftsmen-production-protocol");

	public bool PrintOperations(IEnumerable<long> o)
	{
		if (PresentationDomain.CheckPurchasePricesDisabled())
		{
			return false;
		}

		if (!BusinessDomain.RestrictionTree.HasAccess("/advanced-operations/craftsmen-production-protocol"))
		{
			return false;
		}

		return EntityPrinter.PrintOperations<ComplexProduction>(o, ComplexProduction.GetById, p => new ProductionProtocol(p), Translator.GetString(39286), d => new PrintMultipleProductionProtocols(d));
	}
}
