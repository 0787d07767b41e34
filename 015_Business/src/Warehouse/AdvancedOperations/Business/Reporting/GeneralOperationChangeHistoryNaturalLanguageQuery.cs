using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    /// <summary>
    /// The change history of one operation told in sentences (GeneralOperationChangeHistoryTranslator),
    /// one row a change with its time.
    /// </summary>
    public class GeneralOperationChangeHistoryNaturalLanguageQuery : ReportQueryBase
    {
        private readonly long operationId;
        private readonly OperationType operationType;

        public GeneralOperationChangeHistoryNaturalLanguageQuery(long operationId, OperationType operationType)
        {
            this.operationId = operationId;
            this.operationType = operationType;
            Name = Translator.GetString("Change history");
        }

        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            return new GeneralOperationChangeHistoryTranslator(operationType).GetOperationChangeHistoryDescriptions(operationId);
        }
    }
}
