/*
 * Data-access helpers for consignments, consignment returns, credit notes and CRM activities, plus
 * a few bulk updates of operation details and item availability. Each method builds SQL text from
 * resource strings, column aliases from fieldTranslations and dialect-specific fragments from
 * dataProvider, then runs it through dataProvider. Both fields are shared by every method and are
 * swapped together only through the Provider setter, so aliases always come from the current
 * provider. Report methods also configure the incoming DataQuery with SetId or SetConstant before
 * running it. AddUpdateConsignment is the one write path that checks stock per line before saving
 * that line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.Model;

internal abstract partial class DataAccessExtender : IDataAccessExtender
{
    #region Consignment operations

    /// <summary>
    /// Returns consignment detail rows lazily. With RetrievalMode.DistinctItem the filter is an
    /// item id and lot id pair, and operationNumber is ignored. Any other mode filters by operation
    /// number, and itemId and lotId are ignored. Modes other than Default also rewrite part of the
    /// default aliases and add extra join and grouping fragments. DistinctItem adds one more
    /// trailing fragment.
    /// </summary>
    public LazyListModel<T> GetConsignmentDetails<T>(RetrievalMode rm, long operationNumber, long itemId, long lotId)
    {
        DbParam[] parameters;
        string whereClause;
        // The where clause and its parameter array are chosen together, so the placeholder names
        // in the SQL always match the DbParam objects passed at the end.
        if (rm == RetrievalMode.DistinctItem)
        {
            DbParam itemIdParam = new DbParam("ItemId", itemId);
            DbParam lotIdParam = new DbParam("LotId", lotId);
            whereClause = string.Format(ResourceStrings.GetString(-936551266), itemIdParam.ParameterName, lotIdParam.ParameterName);
            parameters = new DbParam[] { itemIdParam, lotIdParam };
        }
        else
        {
            DbParam operationNumberParam = new DbParam("OperationNumber", operationNumber);
            whereClause = string.Format(ResourceStrings.GetString(-936551221), operationNumberParam.ParameterName);
            parameters = new DbParam[] { operationNumberParam };
        }

        // This query object is built only to feed GetOperationDetailTotalOut. It carries
        // VAT-inclusive pricing and the configured currency precision and rounding, so the total
        // column matches application settings.
        DataQuery query = new DataQuery { VatIsIncluded = true, CurrencyPrecision = BusinessDomain.AppConfiguration.CurrencyPrecision, RoundPrices = BusinessDomain.AppConfiguration.RoundedPrices };
        // Each argument fills a numbered slot in the resource template. Reordering or removing an
        // argument shifts every later slot, so the argument order must match the template exactly.
        string selectStr = string.Format(ResourceStrings.GetString(-936551195),
            rm == RetrievalMode.Default
                ? dataProvider.OperationDefaultAliases
                : dataProvider.OperationDefaultAliases.Replace(ResourceStrings.GetString(-936550904), ResourceStrings.GetString(-936550874)),
            dataProvider.GetOperationDetailMeasureColumn(),
            fieldTranslations.GetFieldAlias(DataField.ItemName),
            fieldTranslations.GetFieldAlias(DataField.ItemDescription),
            fieldTranslations.GetFieldAlias(DataField.ItemMeasUnit),
            fieldTranslations.GetFieldAlias(DataField.ItemMeasUnit2),
            fieldTranslations.GetFieldAlias(DataField.ItemMeasRatio),
            fieldTranslations.GetFieldAlias(DataField.ItemGroupId),
            fieldTranslations.GetFieldAlias(DataField.ItemCode),
            whereClause,
            rm == RetrievalMode.Default
                ? string.Empty
                : string.Format(ResourceStrings.GetString(-936550821), ResourceStrings.GetString(-936550796), fieldTranslations.GetFieldAlias(DataField.OperationDetailReferenceId)),
            rm == RetrievalMode.Default
                ? string.Empty
                : string.Format(ResourceStrings.GetString(-936552051), dataProvider.OperationDefaultGroupBy),
            dataProvider.GetOperationDetailTotalOut(query),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailNote),
            rm == RetrievalMode.DistinctItem
                ? string.Format(ResourceStrings.GetString(-936552387), ResourceStrings.GetString(-936550796))
                : string.Empty);
        // The parameters here are the same instances whose ParameterName values were formatted
        // into whereClause above.
        return dataProvider.ExecuteLazyModel<T>(selectStr, parameters);
    }

    /// <summary>
    /// Saves each detail line of a consignment, checking available quantity for each line before
    /// writing it. Lines are handled in enumeration order, and one SqlHelper is reused for all of
    /// them.
    /// </summary>
    public void AddUpdateConsignment<T>(object op, IEnumerable<T> items, bool checkSerialNumbers, bool addItemInfo, ItemsManagementType itemsManagementType) where T : class
    {
        SqlHelper sql = dataProvider.GetSqlHelper();
        foreach (T i in items)
        {
            // ChangeObject points the helper at the current line. GetObjectValue and
            // sql.Parameters below both read from that line, so this call must come first in each
            // pass.
            sql.ChangeObject(i);
            // The quantity field is converted to double, so any numeric type stored on the line is
            // accepted for the comparison.
            double baseMeasureQuantity = Convert.ToDouble(sql.GetObjectValue(DataField.OperationDetailQuantity));
            // The availability query takes its parameters from the helper, meaning it is evaluated
            // for whatever line ChangeObject last selected.
            double availableQuantity = dataProvider.ExecuteScalar<double>(ResourceStrings.GetString(-936552408), sql.Parameters);
            // The insert or update is refused when the requested base-measure quantity exceeds
            // the scalar returned by the availability query. The check runs per line before that
            // line is written, so lines written before a failing one are already saved.
            if (baseMeasureQuantity > availableQuantity)
                throw new InsufficientItemAvailabilityException((string)sql.GetObjectValue(DataField.ItemName), (long)sql.GetObjectValue(DataField.OperationDetailItemId));
            // The true argument and DataField.OperationDetailActualPriceIn are passed through
            // unchanged to AddUpdateDetail for every line.
            dataProvider.AddUpdateDetail(op, i, checkSerialNumbers, itemsManagementType, addItemInfo, DataField.OperationDetailActualPriceIn, true);
        }
    }

    /// <summary>
    /// Builds the consignments report by alternating resource-string fragments with column aliases.
    /// The lot select and lot join fragments depend on the query, so the same DataQuery must be
    /// used for the SELECT text and for execution.
    /// </summary>
    public DataQueryResult ReportConsignments(DataQuery query)
    {
        string selectStr =
            ResourceStrings.GetString(-936551555) + fieldTranslations.GetFieldAlias(DataField.OperationNumber) +
            ResourceStrings.GetString(-936551538) + fieldTranslations.GetFieldAlias(DataField.OperationDate) +
            ResourceStrings.GetString(-936551518) + fieldTranslations.GetFieldAlias(DataField.ItemCode) +
            ResourceStrings.GetString(-936551436) + fieldTranslations.GetFieldAlias(DataField.ItemName) +
            ResourceStrings.GetString(-936551443) + fieldTranslations.GetFieldAlias(DataField.PartnerName) +
            ResourceStrings.GetString(-936551790) + fieldTranslations.GetFieldAlias(DataField.LocationName) +
            ResourceStrings.GetString(-936551726) + dataProvider.GetReportLotSelect(query) +
            ResourceStrings.GetString(-936551689) + fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity) +
            ResourceStrings.GetString(-936572017) + dataProvider.GetOperationPriceOutColumns(query, true, false) +
            ResourceStrings.GetString(-936549057) + fieldTranslations.GetFieldAlias(DataField.OperationType) +
            ResourceStrings.GetString(-936549048) + fieldTranslations.GetFieldAlias(DataField.OperationId) +
            ResourceStrings.GetString(-936548967) + dataProvider.GetReportLotJoin(query) +
            ResourceStrings.GetString(-936549127);
        // The row id is a composite of operation number and operation type, so two rows with the
        // same number but different types stay distinct.
        query.SetId(DbTable.Operations, DataField.OperationNumber, DataField.OperationType);

        // No explicit parameters are passed; any filtering comes from the DataQuery itself.
        return dataProvider.ExecuteDataQuery(query, selectStr, new DbParam[] { });
    }

    /// <summary>
    /// Builds the consignee debt report from a single formatted template. The last slot is filled
    /// with another resource fragment rather than an alias.
    /// </summary>
    public DataQueryResult ReportConsigneesDebt(DataQuery query)
    {
        string baseQuery = string.Format(ResourceStrings.GetString(-936548458),
            fieldTranslations.GetFieldAlias(DataField.PaymentOperationId),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            fieldTranslations.GetFieldAlias(DataField.PaymentMode),
            fieldTranslations.GetFieldAlias(DataField.PaymentAmount),
            ResourceStrings.GetString(-936561345));

        // Rows are identified by payment id, and 0 is passed to SetHiddenColumns on the same
        // query.
        query.SetId(DbTable.Payments, DataField.PaymentId)
                .SetHiddenColumns(0);

        return dataProvider.ExecuteDataQuery(query, baseQuery, new DbParam[] { });
    }

    /// <summary>
    /// Consignment flow report listing item codes, barcodes, catalogs, payment mode, lot and price
    /// and VAT columns. As in ReportConsignments, the lot fragments are built from the same query
    /// that is executed.
    /// </summary>
    public DataQueryResult ReportConsignmentsFlow(DataQuery query)
    {
        string selectStr =
            ResourceStrings.GetString(-936550036) + fieldTranslations.GetFieldAlias(DataField.OperationNumber) +
            ResourceStrings.GetString(-936549979) + fieldTranslations.GetFieldAlias(DataField.PaymentOperationId) +
            ResourceStrings.GetString(-936549900) + fieldTranslations.GetFieldAlias(DataField.PartnerName) +
            ResourceStrings.GetString(-936550374) + fieldTranslations.GetFieldAlias(DataField.ItemCode) +
            ResourceStrings.GetString(-936550309) + fieldTranslations.GetFieldAlias(DataField.ItemName) +
            ResourceStrings.GetString(-936550288) + fieldTranslations.GetFieldAlias(DataField.ItemBarcode1) +
            ResourceStrings.GetString(-936550271) + fieldTranslations.GetFieldAlias(DataField.ItemBarcode2) +
            ResourceStrings.GetString(-936550214) + fieldTranslations.GetFieldAlias(DataField.ItemBarcode3) +
            ResourceStrings.GetString(-936550177) + fieldTranslations.GetFieldAlias(DataField.ItemCatalog1) +
            ResourceStrings.GetString(-936550164) + fieldTranslations.GetFieldAlias(DataField.ItemCatalog2) +
            ResourceStrings.GetString(-936549631) + fieldTranslations.GetFieldAlias(DataField.ItemCatalog3) +
            ResourceStrings.GetString(-936572017) + dataProvider.GetOperationDetailMeasureColumn() +
            ResourceStrings.GetString(-936549574) + fieldTranslations.GetFieldAlias(DataField.LocationName) +
            ResourceStrings.GetString(-936549506) + fieldTranslations.GetFieldAlias(DataField.PaymentMode) +
            ResourceStrings.GetString(-936572017) + dataProvider.GetReportLotSelect(query) +
            ResourceStrings.GetString(-936549475) + fieldTranslations.GetFieldAlias(DataField.OperationDate) +
            ResourceStrings.GetString(-936549450) + fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity) +
            ResourceStrings.GetString(-936549404) + fieldTranslations.GetFieldAlias(DataField.OperationDetailPriceOut) +
            ResourceStrings.GetString(-936549788) + fieldTranslations.GetFieldAlias(DataField.OperationDetailVatOut) +
            ResourceStrings.GetString(-936547054) + fieldTranslations.GetFieldAlias(DataField.OperationDetailVatIn) +
            ResourceStrings.GetString(-936546926) + fieldTranslations.GetFieldAlias(DataField.OperationVatOut) +
            ResourceStrings.GetString(-936547320) + fieldTranslations.GetFieldAlias(DataField.OperationDetailTotalIn) +
            ResourceStrings.GetString(-936547192) + fieldTranslations.GetFieldAlias(DataField.OperationDetailTotalOut) +
            ResourceStrings.GetString(-936546522) + fieldTranslations.GetFieldAlias(DataField.OperationDetailLot) +
            ResourceStrings.GetString(-936546310) + fieldTranslations.GetFieldAlias(DataField.PartnerCode) +
            ResourceStrings.GetString(-936549048) + fieldTranslations.GetFieldAlias(DataField.OperationId) +
            ResourceStrings.GetString(-936546658) + dataProvider.GetReportLotJoin(query) +
            ResourceStrings.GetString(-936547894);

        // Unlike ReportConsignments, the id is the operation number alone, and OperationType is
        // fixed to Consign as a constant for this report.
        query.SetId(DbTable.Operations, DataField.OperationNumber)
             .SetConstant(DataField.OperationType, OperationType.Consign);

        return dataProvider.ExecuteDataQuery(query, selectStr, new DbParam[] { });
    }

    #endregion

    /// <summary>
    /// Returns the highest consignment invoice number stored for a partner, or -1 when the query
    /// yields a database null. That covers a partner with no matching rows.
    /// </summary>
    public long GetLastConsignmentInvoiceNumber(long partnerId)
    {
        // The same resource expression is wrapped once in the provider's numeric-check statement
        // and once in its cast-to-long statement, so the dialect-specific SQL comes from
        // dataProvider.
        object res = dataProvider.ExecuteScalar(string.Format(ResourceStrings.GetString(-936548182),
            dataProvider.GetIsNumericStatement(ResourceStrings.GetString(-936568228)),
            dataProvider.GetCastAsLongStatement(ResourceStrings.GetString(-936568228))),
            new DbParam("PartnerId", partnerId),
            new DbParam("OperationType", 16)
            );

        // The null check goes through the provider because the scalar may come back as DBNull
        // rather than a CLR null.
        if (!dataProvider.IsDBNull(res))
            return Convert.ToInt64(res);

        return -1;
    }

    /// <summary>
    /// Returns a long-to-long map read from one query. It uses the same numeric-check and cast
    /// fragments over the same expression as GetLastConsignmentInvoiceNumber.
    /// </summary>
    public Dictionary<long, long> GetConsignmentInvoiceMap()
    {
        return dataProvider.ExecuteDictionary<long, long>(string.Format(ResourceStrings.GetString(-936547415),
          dataProvider.GetIsNumericStatement(ResourceStrings.GetString(-936568228)),
          dataProvider.GetCastAsLongStatement(ResourceStrings.GetString(-936568228))));
    }

    #region ConsignmentReturns

    /// <summary>
    /// Lists consignment returns using the provider's main location and partner aliases and
    /// grouping. Filtering and paging come from the supplied DataQuery.
    /// </summary>
    public IManageableListModel<T> GetAllConsignmentReturns<T>(DataQuery query)
    {
        string selectClause = string.Format(ResourceStrings.GetString(-936547650), dataProvider.OperationMainLocationPartnerAliases, dataProvider.OperationMainLocationPartnerGroupBy);
        return dataProvider.ExecuteDataQuery<T>(query, selectClause);
    }
    #endregion

    #region CreditNotes

    /// <summary>
    /// Lists credit notes with the same alias and grouping fragments as consignment returns but a
    /// different template.
    /// </summary>
    public LazyListModel<T> GetAllCreditNotes<T>(DataQuery query)
    {
        string selectClause = string.Format(ResourceStrings.GetString(-936544848), dataProvider.OperationMainLocationPartnerAliases, dataProvider.OperationMainLocationPartnerGroupBy);
        return dataProvider.ExecuteDataQuery<T>(query, selectClause);
    }

    /// <summary>
    /// Loads a single credit-note document by id. The text is the document's default aliases plus
    /// the payment operation id alias, closed by a fragment that uses the DocumentId parameter.
    /// </summary>
    public T GetCreditNoteDocumentById<T>(long documentId)
    {
        return dataProvider.ExecuteObject<T>(ResourceStrings.GetString(-936545038)
    + dataProvider.DocumentDefaultAliases + ResourceStrings.GetString(-936544494)
    + fieldTranslations.GetFieldAlias(DataField.PaymentOperationId) + ResourceStrings.GetString(-936544463), new DbParam("DocumentId", documentId));
    }

    /// <summary>
    /// Loads one credit note by fiscal number. The numeric-check and cast-to-long statements wrap
    /// the same expression used by the invoice-number queries above, so the number is compared as a
    /// long.
    /// </summary>
    public T GetCreditNoteDocumentByNumber<T>(long fiscalNumber)
    {
        return dataProvider.ExecuteObject<T>(ResourceStrings.GetString(-936545038)
    + dataProvider.DocumentDefaultAliases + ResourceStrings.GetString(-936544494)
    + fieldTranslations.GetFieldAlias(DataField.PaymentOperationId) + ResourceStrings.GetString(-936544748) +
    dataProvider.GetIsNumericStatement(ResourceStrings.GetString(-936568228)) + ResourceStrings.GetString(-936544582) +
    dataProvider.GetCastAsLongStatement(ResourceStrings.GetString(-936568228)) + ResourceStrings.GetString(-936544599), new DbParam("DocumentNumber", fiscalNumber));
    }

    /// <summary>
    /// Same shape as GetCreditNoteDocumentByNumber, but it wraps a different expression and returns
    /// an array, because several documents can share the matched number.
    /// </summary>
    public T[] GetAllCreditNoteDocumentsByExternalNumber<T>(long documentNumber)
    {
        return dataProvider.ExecuteArray<T>(ResourceStrings.GetString(-936545038)
    + dataProvider.DocumentDefaultAliases + ResourceStrings.GetString(-936544494)
    + fieldTranslations.GetFieldAlias(DataField.PaymentOperationId) + ResourceStrings.GetString(-936544748) +
    dataProvider.GetIsNumericStatement(ResourceStrings.GetString(-936544528)) + ResourceStrings.GetString(-936544582) +
    dataProvider.GetCastAsLongStatement(ResourceStrings.GetString(-936544528)) + ResourceStrings.GetString(-936544599), new DbParam("DocumentNumber", documentNumber));
    }

    /// <summary>
    /// Credit-notes-issued report. Two expressions are cast to long in the SELECT, and the VAT,
    /// price and total columns for both the in side and the out side come from the same query
    /// passed to the totals helpers.
    /// </summary>
    public DataQueryResult ReportCreditNotesIssued(DataQuery query)
    {
        string selectStr =
            ResourceStrings.GetString(-936546028) + dataProvider.GetCastAsLongStatement(ResourceStrings.GetString(-936568228)) +
            ResourceStrings.GetString(-936546012) + fieldTranslations.GetFieldAlias(DataField.DocumentNumber) +
            ResourceStrings.GetString(-936546007) + fieldTranslations.GetFieldAlias(DataField.DocumentDate) +
            ResourceStrings.GetString(-936545948) + dataProvider.GetCastAsLongStatement(ResourceStrings.GetString(-936544528)) +
            ResourceStrings.GetString(-936545838) + fieldTranslations.GetFieldAlias(DataField.DocumentReferenceNumber) +
            ResourceStrings.GetString(-936551518) + fieldTranslations.GetFieldAlias(DataField.ItemCode) +
            ResourceStrings.GetString(-936551436) + fieldTranslations.GetFieldAlias(DataField.ItemName) +
            ResourceStrings.GetString(-936545853) + fieldTranslations.GetFieldAlias(DataField.LocationName) +
            ResourceStrings.GetString(-936546185) + fieldTranslations.GetFieldAlias(DataField.DocumentReason) +
            ResourceStrings.GetString(-936546134) + fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity) +
            ResourceStrings.GetString(-936546074) + fieldTranslations.GetFieldAlias(DataField.OperationVatIn) +
            ResourceStrings.GetString(-936545495) + fieldTranslations.GetFieldAlias(DataField.OperationPriceIn) +
            ResourceStrings.GetString(-936545386) + dataProvider.GetOperationDetailTotalIn(query) +
            ResourceStrings.GetString(-936545354) + fieldTranslations.GetFieldAlias(DataField.OperationTotalIn) +
            ResourceStrings.GetString(-936545350) + fieldTranslations.GetFieldAlias(DataField.OperationVatOut) +
            ResourceStrings.GetString(-936545300) + fieldTranslations.GetFieldAlias(DataField.OperationPriceOut) +
            ResourceStrings.GetString(-936545386) + dataProvider.GetOperationDetailTotalOut(query) +
            ResourceStrings.GetString(-936545354) + fieldTranslations.GetFieldAlias(DataField.OperationTotalOut) +
            ResourceStrings.GetString(-936545708);
        // Rows are keyed by document id, and DocumentType is fixed to CreditNote, so the report
        // only shows credit notes whatever filters the caller adds.
        query.SetId(DbTable.Documents, DataField.DocumentId)
            .SetConstant(DataField.DocumentType, DocumentType.CreditNote);

        return dataProvider.ExecuteDataQuery(query, selectStr);
    }

    #endregion

    #region Crm activities

    /// <summary>
    /// Lists CRM activities filtered by the chosen search sources. BuildSearchSourcesStatement
    /// fills the parameter list as a side effect, and that list is what is passed to
    /// ExecuteDataQuery, so the placeholders in the filter and the parameters always come from the
    /// same call.
    /// </summary>
    public LazyListModel<T> GetAllCrmActivities<T>(DataQuery query, CrmActivitySearchSources searchSources, string[] cfValues)
    {
        List<DbParam> parameters = new List<DbParam>();
        string searchSourcesFilter = BuildSearchSourcesStatement(searchSources, cfValues, parameters);
        // The CRM operation type is formatted into the SQL as an integer literal rather than bound
        // as a parameter.
        string selectClause = string.Format(ResourceStrings.GetString(-936543136),
            dataProvider.OperationMainLocationPartnerAliases,
            (int)OperationType.Crm,
            dataProvider.OperationMainLocationPartnerGroupBy,
            fieldTranslations.GetFieldAlias(DataField.CrmActivitySubject),
            searchSourcesFilter,
            fieldTranslations.GetFieldAlias(DataField.CrmActivityStatus));
        return dataProvider.ExecuteDataQuery<T>(query, selectClause, parameters.ToArray());
    }

    /// <summary>
    /// Builds one concatenation expression from the flagged search sources. Each source adds one or
    /// two predicates. They are joined with a separator and passed to the provider's concat
    /// statement. Custom-field values are added to parameters as p0, p1 and so on.
    /// </summary>
    private string BuildSearchSourcesStatement(CrmActivitySearchSources searchSources, string[] cfValues, List<DbParam> parameters)
    {
        List<string> predicates = new List<string>();
        // Null cfValues adds a custom-field predicate with no parameters. An empty array adds
        // nothing for custom fields. A non-empty array adds an IN-list predicate bound to one
        // parameter per value.
        if (searchSources.HasFlag(CrmActivitySearchSources.CustomFields))
        {
            if (cfValues == null)
            {
                predicates.Add(string.Format(ResourceStrings.GetString(-936542224),
                    dataProvider.GetGroupConcatStatement(ResourceStrings.GetString(-936542579), ResourceStrings.GetString(-936542533))));
            }
            else if (cfValues.Length > 0)
            {
                var collArray = new List<string>();
                for (int i = 0; i < cfValues.Length; i++)
                {
                    // Each value gets a placeholder p0, p1 and so on, by its index. For example,
                    // two values produce the IN list "@p0,@p1" along with the parameters p0 and
                    // p1.
                    string paramName = "p" + i.ToString(CultureInfo.InvariantCulture);
                    collArray.Add("@" + paramName);
                    parameters.Add(new DbParam(paramName, cfValues[i]));
                }
                predicates.Add(string.Format(ResourceStrings.GetString(-936542505), dataProvider.GetGroupConcatStatement(ResourceStrings.GetString(-936542579), ResourceStrings.GetString(-936542533))
                    , string.Join(",", collArray)));
            }
        }
        // HasFlag checks each source on its own, so a combined enum value contributes predicates
        // from every set flag, in this fixed order.
        if (searchSources.HasFlag(CrmActivitySearchSources.ItemName))
        {
            predicates.Add(string.Format(ResourceStrings.GetString(-936543929),
                dataProvider.GetGroupConcatStatement(ResourceStrings.GetString(-936544241), ResourceStrings.GetString(-936542533))));
        }
        // A lot search adds two predicates, each over its own group-concatenated expression.
        if (searchSources.HasFlag(CrmActivitySearchSources.LotName))
        {
            predicates.Add(string.Format(ResourceStrings.GetString(-936544206),
                dataProvider.GetGroupConcatStatement(ResourceStrings.GetString(-936544035), ResourceStrings.GetString(-936542533))));
            predicates.Add(string.Format(ResourceStrings.GetString(-936544063),
                dataProvider.GetGroupConcatStatement(ResourceStrings.GetString(-936543267), ResourceStrings.GetString(-936542533))));
        }
        // Serial-number search also adds two predicates. Its second predicate uses the same
        // group-concat expression as the second lot predicate.
        if (searchSources.HasFlag(CrmActivitySearchSources.SerialNumber))
        {
            predicates.Add(string.Format(ResourceStrings.GetString(-936543285),
                dataProvider.GetGroupConcatStatement(ResourceStrings.GetString(-936543602), ResourceStrings.GetString(-936542533))));
            predicates.Add(string.Format(ResourceStrings.GetString(-936543559),
                dataProvider.GetGroupConcatStatement(ResourceStrings.GetString(-936543267), ResourceStrings.GetString(-936542533))));
        }

        var itemsArray = new List<string>();
        // Separators go only between predicates. Three predicates produce "(a)", sep, "(b)", sep,
        // "(c)", which is five elements for GetConcatStatement.
        for (int s = 0; s < predicates.Count; s++)
        {
            if (s > 0)
                itemsArray.Add(ResourceStrings.GetString(-936542533));
            itemsArray.Add("(" + predicates[s] + ")");
        }
        // When no flag matched, GetConcatStatement receives an empty array.
        return dataProvider.GetConcatStatement(itemsArray.ToArray());
    }

    /// <summary>
    /// CRM activities report. The CRM type is formatted into the SQL as an integer and also set as
    /// a constant on the query, with the operation number as the row id.
    /// </summary>
    public DataQueryResult ReportCrmActivities(DataQuery query)
    {
        string selectStr = string.Format(ResourceStrings.GetString(-936540720),
            fieldTranslations.GetFieldAlias(DataField.OperationNumber),
            fieldTranslations.GetFieldAlias(DataField.OperationDate),
            fieldTranslations.GetFieldAlias(DataField.CrmActivitySubject),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            (int)OperationType.Crm,
            ResourceStrings.GetString(-936561345));
        query.SetId(DbTable.Operations, DataField.OperationNumber)
             .SetConstant(DataField.OperationType, OperationType.Crm);

        return dataProvider.ExecuteDataQuery(query, selectStr, new DbParam[] { });
    }
    #endregion

    /// <summary>
    /// Exposes the provider. The setter accepts only a Warehouse.Data.SQL.DataProvider instance;
    /// any other type, or null, leaves the current provider unchanged.
    /// </summary>
    public DataProvider Provider
    {
        get
        {
            return dataProvider;
        }
        set
        {
            Warehouse.Data.SQL.DataProvider v = value as Warehouse.Data.SQL.DataProvider;
            // When the provider changes, fieldTranslations is reassigned together with it, so
            // aliases are always read from the active provider's fields table.
            if (dataProvider != v && v != null)
            {
                dataProvider = v;
                fieldTranslations = v.FieldsTable;
            }
        }
    }

    /// <summary>
    /// Returns a summary of operation details for four fixed operation types, optionally limited by
    /// a purchase date range and one operation type.
    /// </summary>
    public List<T> GetOperationDetailsSummary<T>(DateTime? dateFrom, DateTime? dateTo, int? type)
    {
        // The four type parameters are always bound, whether or not a date or type filter is
        // added.
        var parameters = new List<DbParam>() {
            new DbParam("OperationType0", (int)OperationType.Order),
            new DbParam("OperationType1", (int)OperationType.ReturnStock),
            new DbParam("OperationType2", (int)OperationType.ManuallyAssemble),
            new DbParam("OperationType3", (int)OperationType.KitAssemble),
        };
        string dateFromPredicate;
        // Each date predicate and its parameter are added together, so the SQL never references a
        // parameter that was not added.
        if (dateFrom.HasValue)
        {
            dateFromPredicate = "AND PurchaseDate >= @DateFrom ";
            parameters.Add(new DbParam("DateFrom", dateFrom.Value));
        }
        else
            dateFromPredicate = string.Empty;
        string dateToPredicate;
        if (dateTo.HasValue)
        {
            dateToPredicate = "AND PurchaseDate <= @DateTo ";
            // One day is added to the bound value. For dateTo of 10 March at midnight, DateTo is
            // bound as 11 March at midnight, and the "<=" comparison includes rows up to and
            // including that instant.
            parameters.Add(new DbParam("DateTo", dateTo.Value.AddDays(1)));
        }
        else
            dateToPredicate = string.Empty;
        // The type filter appends the integer value as text to a resource fragment instead of
        // binding a parameter.
        string typePredicate = type.HasValue ? ResourceStrings.GetString(-936566208) + type.Value.ToString() : string.Empty;

        // The date and type predicates are appended after the last fragment, so they extend the
        // statement that fragment ends.
        return dataProvider.ExecuteList<T>(ResourceStrings.GetString(-936540182) +
            fieldTranslations.GetFieldAlias(DataField.OperationDetailId) + ResourceStrings.GetString(-936540666) +
            fieldTranslations.GetFieldAlias(DataField.OperationType) + ResourceStrings.GetString(-936540616) +
            fieldTranslations.GetFieldAlias(DataField.OperationNumber) + ResourceStrings.GetString(-936540586) +
            fieldTranslations.GetFieldAlias(DataField.OperationDate) + ResourceStrings.GetString(-936540596) +
            fieldTranslations.GetFieldAlias(DataField.OperationLocationId) + ResourceStrings.GetString(-936540570) +
            fieldTranslations.GetFieldAlias(DataField.OperationDetailItemId) + ResourceStrings.GetString(-936540514) +
            fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity) + ResourceStrings.GetString(-936540492) +
            fieldTranslations.GetFieldAlias(DataField.OperationDetailLotId) + ResourceStrings.GetString(-936540510) +
            fieldTranslations.GetFieldAlias(DataField.OperationDetailPriceIn) + ResourceStrings.GetString(-936540475) +
            fieldTranslations.GetFieldAlias(DataField.OperationUserId) + ResourceStrings.GetString(-936540417) +
                dateFromPredicate + dateToPredicate + typePredicate, parameters.ToArray());
    }

    /// <summary>
    /// Returns the earliest date among operations of the same four types, or null when the scalar
    /// is empty. A fixed DateMin of 1 January 2000 is also bound for the query.
    /// </summary>
    public DateTime? GetFirstOperationDate()
    {
        return dataProvider.ExecuteScalar<DateTime?>(ResourceStrings.GetString(-936541878),
            new DbParam("OperationType0", (int)OperationType.Order),
            new DbParam("OperationType1", (int)OperationType.ReturnStock),
            new DbParam("OperationType2", (int)OperationType.ManuallyAssemble),
            new DbParam("OperationType3", (int)OperationType.KitAssemble),
            new DbParam("DateMin", new DateTime(2000, 1, 1)));
    }

    /// <summary>
    /// Counterpart of GetFirstOperationDate for the latest date, with the same four type parameters
    /// but no DateMin.
    /// </summary>
    public DateTime? GetLastOperationDate()
    {
        return dataProvider.ExecuteScalar<DateTime?>(ResourceStrings.GetString(-936542191),
            new DbParam("OperationType0", (int)OperationType.Order),
            new DbParam("OperationType1", (int)OperationType.ReturnStock),
            new DbParam("OperationType2", (int)OperationType.ManuallyAssemble),
            new DbParam("OperationType3", (int)OperationType.KitAssemble));
    }

    /// <summary>
    /// Updates the price in of the specified operation details with the given operation ids.
    /// </summary>
    public void UpdateOperationDetailsPriceIn(IList<long> operationDetailIds, double priceIn)
    {
        // Return if empty
        if (operationDetailIds.Count == 0)
            return;

        // Loop through batches
        int start = 0;
        // Ids are processed in consecutive batches. Each batch is limited by the provider's
        // MaxParams, by the ids left and by a hard cap of 1000. With 2500 ids and no MaxParams,
        // the batches are 1000, 1000 and 500.
        int left = operationDetailIds.Count;
        // paramValue is declared outside the loop and passed by ref, so each id's IN-list entry is
        // whatever TryGetInlinedParameter leaves in it for that id.
        string paramValue = null;
        while (left > 0)
        {
            // Get current batch size
            int size = Math.Min(dataProvider.MaxParams ?? int.MaxValue, left);
            // The PriceIn parameter is added to every batch in addition to the id parameters.
            size = Math.Min(size, 1000);

            // Create where in statement
            var idList = new List<string>();

            // Add batch params
            var dbParams = new List<DbParam>() { new DbParam("PriceIn", priceIn) };
            // Parameter names use the global index i, not the index within the batch, so names are
            // unique across all batches.
            for (int i = start; i < start + size; i++)
            {
                // Try to inline
                string paramName = "OperationDetailIdParam" + i.ToString(CultureInfo.InvariantCulture);
                var param = new DbParam(paramName, operationDetailIds[i]);
                // A parameter is bound only when the provider does not inline it. An inlined id
                // adds nothing to dbParams.
                if (!dataProvider.TryGetInlinedParameter(param, ref paramValue))
                    dbParams.Add(param);

                // Add the id param name to the id list
                idList.Add(paramValue);
            }
            // The collected entries are comma-joined between two resource fragments to form the
            // UPDATE statement.
            string whereInStatement = string.Join(",", idList);

            dataProvider.ExecuteNonQuery(ResourceStrings.GetString(-936542028)
                                     + whereInStatement + ResourceStrings.GetString(-936567209), dbParams.ToArray());

            // Progress advances by the number of entries added, which equals size, so start and
            // left stay in step until left reaches zero.
            start += idList.Count;
            left -= idList.Count;
        }
    }

    /// <summary>
    /// Updates the Vat in the specified operation details.
    /// </summary>
    public void UpdateOperationDetailsVatIn(DateTime purchaseDateFrom, OperationType[] operationTypesIn, bool setInclusive)
    {
        // Create where in statement
        string operationTypeIn = string.Join(",", operationTypesIn.Select(x => ((int)x).ToString(CultureInfo.InvariantCulture)));

        // The operation types are written as comma-separated invariant-culture integers; types
        // whose values are 3 and 7 give "3,7". The literal 1 is likewise written in invariant
        // form, and the purchase date is bound as a parameter.
        string where = ResourceStrings.GetString(-936542006) + operationTypeIn +
                       ResourceStrings.GetString(-936541982) + 1.ToString(CultureInfo.InvariantCulture) + ResourceStrings.GetString(-936541376);

        // Update
        dataProvider.ExecuteNonQuery(setInclusive ?
            ResourceStrings.GetString(-936541187) + where + ResourceStrings.GetString(-936541656)
                 : ResourceStrings.GetString(-936541321) + where + ResourceStrings.GetString(-936541251)
                 , new DbParam[] { new DbParam("PurchaseDateFrom", purchaseDateFrom) });
    }

    /// <summary>
    /// Writes a new availability for an item in a physical warehouse, skipping the write when the
    /// stored entry is in the state marked by 1 and already matches at the given precision.
    /// </summary>
    public void SetItemAvailability(long itemId, long physicalWarehouseId, double newAvailability, double prevAvailability, int precision)
    {
        // Get the current availability entry
        var entry = dataProvider.ExecuteObject<ObjectsContainer<double?, int>>(ResourceStrings.GetString(-936541566),
            new DbParam("PhysicalWarehouseId", physicalWarehouseId), new DbParam("ItemId", itemId));

        // Validate entry at post synchronized state
        if (entry.Value1.HasValue && entry.Value2 == 1)
        {
            // Round both
            double v1 = Number.Round(entry.Value1.Value, precision);
            // Both values are rounded to the same precision before the comparison, so differences
            // smaller than that precision do not trigger a write.
            double v2 = Number.Round(newAvailability, precision);

            // If equal don't do anything
            if (Number.IsEqualTo(v1, v2))
                return;
        }

        // Reset post sync state
        dataProvider.ExecuteNonQuery(ResourceStrings.GetString(-936538822),
            new DbParam("PhysicalWarehouseId", physicalWarehouseId), new DbParam("ItemId", itemId));

        // Update warehouse availability
        dataProvider.ExecuteNonQuery(ResourceStrings.GetString(-936538783),
            new DbParam("PhysicalWarehouseId", physicalWarehouseId), new DbParam("ItemId", itemId),
            new DbParam("Reservation", newAvailability), new DbParam("Demand", prevAvailability));
    }
}
