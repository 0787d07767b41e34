/*
 * Defines a report query filtered by document serial, document date, item, location and operation
 * user, sorted by serial, time, item id and area. Execution delegates to the data access
 * provider's ReportItemsPreparation. It then renames three status columns to headings built from
 * the current profile's status display texts, so the column names match the wording users see for
 * each status.
 */
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

sealed class OrderReportQuery : ReportQueryBase
{
    public OrderReportQuery()
    {
        this.Name = Translator.GetString(TranslatableStrings.MonitoreaReport);

        this.AppendFilter(new FilterRange(false, true, DataFilterLabel.DbDocumentSerial, DataField.DocumentSerial));
        this.AppendFilter(new FilterDateRange(false, true, DataFilterLabel.DbDocumentDate, DataField.DocumentDate));
        this.AppendFiltersForItem(true, true, true, true, false, false, false);
        this.AppendFiltersForLocation(false, true, true, false);
        this.AppendFiltersForOperationUser(true, false);
        this.AppendFiltersForOperationLoggedInUser(false, false);

        this.AppendOrder(new Order(DataField.DocumentSerial, DataField.DocumentTime, DataField.ItemId, DataField.DocumentArea));
    }

    public override string HelpFile
    {
        get
        {
            return "id.lantalor.reporting.monitorea";
        }
    }

    public override DataQueryResult ExecuteReport(DataQuery query)
    {
        DataQueryResult result = BusinessDomain.DataAccessProvider.ReportItemsPreparation(query);
        FieldTranslationCollection fields = BusinessDomain.DataAccessProvider.FieldsTable;
        // Per-profile settings supply the status texts used to format the translated heading
        // template.
        OrderDisplaySettings h = OrderDisplaySettings.GetCurrentProfileSettings();

        // Each column is located by its field alias, so the rename depends on the provider's alias
        // table matching the result's column names.
        result.RenameColumn(fields.GetFieldAlias(DataField.Preparing), string.Format(Translator.GetString(TranslatableStrings.NameOf_heading), h.GetStatusDisplayText(OrderStatus.Preparing)));
        result.RenameColumn(fields.GetFieldAlias(DataField.ReadyToServe), string.Format(Translator.GetString(TranslatableStrings.NameOf_heading), h.GetStatusDisplayText(OrderStatus.ReadyToServe)));
        result.RenameColumn(fields.GetFieldAlias(DataField.Served), string.Format(Translator.GetString(TranslatableStrings.NameOf_heading), h.GetStatusDisplayText(OrderStatus.Served)));

        return result;
    }
}
