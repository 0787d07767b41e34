/*
 * Plugs into the operation printer extension point to print consignments. CanPrintOperation and
 * PrintOperations both check only that the user has the consignment view restriction, and the
 * source item id is never inspected. When access is granted, PrintOperations passes the ids to
 * EntityPrinter along with factories for loading each consignment, building its protocol document
 * and creating the dialog.
 */
using System.Collections.Generic;

using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.AdvancedOperations.Presentation.Dialogs;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Search;

using Operation = Warehouse.AdvancedOperations.Business.Operations.Consignment;
using Detail = Warehouse.AdvancedOperations.Business.Operations.ConsignmentDetail;

namespace Warehouse.AdvancedOperations
{
	[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
	sealed class ConsignmentDocumentPrinter : IOperationPrinter
	{
		public OperationType SupportedType => OperationType.Consignment;

		public bool CanPrintOperation(SourceItemId o)
		{
			return BusinessDomain.RestrictionTree.HasAccess(Restrictions.Consignments.View);
        }

        public bool PrintOperations(IEnumerable<long> o)
        {
            if (!BusinessDomain.RestrictionTree.HasAccess(Restrictions.Consignments.View))
            {
                // A missing view right returns false before any consignment is loaded.
                return false;
            }

            // Each id is loaded with RetrievalMode.Default, wrapped in a ConsignmentProtocol form and
            // shown through a DocumentsDialog under the translated title.
            return EntityPrinter.PrintOperations(o, A =>
				Operation.GetById(A, RetrievalMode.Default), O => new ConsignmentProtocol(O), Translator.GetString("Consignment protocol"), R => new DocumentsDialog(R));
		}
		
	}
}
