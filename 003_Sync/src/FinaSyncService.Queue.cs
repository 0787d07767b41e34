using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Sync.Common.Fina;

/// <summary>
/// The marks the Fina feed keeps on a sale: the workstation that sends it (Fina), and how far it went (the connector's
/// Status: none yet, the document sent, or the payments sent too).
/// </summary>
sealed partial class FinaSyncService
{
	private const string FinaPropertyName = "Fina";
	private const string FinaPropertyStatusName = "Status";
	private const string FinaUnfisPropertyStatusName = FinaConnector.SALE_SENT_STATUS;
	private const string FinaPaymentsPropertyStatusName = FinaConnector.SENT_STATUS;

	/// <summary>The marks of this workstation's sales whose status is the one given (null: none yet).</summary>
	private static IEnumerable<OperationProperty> GetQueue(string status) =>
		OperationProperty.GetAll(OperationType.Sale, key: FinaPropertyName, stringValueExact: OperationProperty.ToStringValue(BusinessDomain.CurrentWorkstation.Id), status: OperationProperty.StatusType.Active)
			.Where(p => (OperationProperty.GetAll(OperationType.Sale, p.OperationNumber, key: FinaPropertyStatusName).FirstOrDefault()?.StringValue ?? string.Empty) == (status ?? string.Empty));
}
