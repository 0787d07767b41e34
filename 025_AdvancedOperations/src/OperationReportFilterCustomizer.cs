/*
 * Adds an operation-status filter to operation reports, but only for the incoming, reconciliation,
 * sale, reserved and service types whose add-on properties contain the warranty property.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Data;

[Mono.Addins.Extension("/Warehouse/Business/OperationReport/Customizer")]
internal sealed class OperationReportFilterCustomizer : IOperationReportCustomizer
{
	public int Order => 1;
	
	public FilterBase GetFilter(OperationType o)
	{
		// Returning default (null) means this customizer contributes no filter for that type.
		if (o != OperationType.Incoming && o != OperationType.Reconciliation && o != OperationType.Sale && 
			o != OperationType.Reserved && o != OperationType.Service) return default;

		if (!OperationProperty.GetAddonProperties(o, false).Any(property => property.Contains(AdvancedOperationsConstants.WarrantyProperty)))
			return default;

		// The single choice filter is bound to the OperationStatus field and offers every
		// translated status.
		return new FilterChoose(false, false, Translator.GetAllOperationStatusFilters(),
			DataFilterLabel.Operation_Status, new[] {(DbField) DataField.OperationStatus});
	}
}
