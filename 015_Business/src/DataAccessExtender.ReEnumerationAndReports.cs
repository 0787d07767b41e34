/*
 * Builds the SQL behind the sales order, warranty card, waste and write-off lists and reports, and
 * renumbers operations of one type in a loop. List methods format a SELECT with alias and group-by
 * fragments from dataProvider, and report methods put columns together from fieldTranslations
 * aliases and dataProvider fragments. Each SQL text ends in WHERE, so the condition is left to
 * ExecuteDataQuery and the DataQuery passed along. Report methods first mark OperationId as the
 * identifying field and fix the operation type on the query. The renumbering loop handles one
 * source operation per pass, reserves a number, rewrites its transferred rows and moves fromNumber
 * past the source ID.
 */
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.AdvancedOperations.Business.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

internal abstract partial class DataAccessExtender : IDataAccessExtender
{
    #region operation numbers reenumeration

    /// <summary>
    /// Repeats passes until no candidate is found, a candidate comes back a second time, or a
    /// candidate has no new transferred rows. A locationId above zero adds a main-location
    /// condition to the partner join, and fromNumber is advanced after every pass.
    /// </summary>
    public void ReEnumerateOperations(OperationType operationType, long locationId, long fromNumber, long count)
    {
        // Holds every source already handled; a repeat ends the method, which keeps the loop from
        // spinning when the query keeps returning the same row.
        HashSet<long> processedOperations = new HashSet<long>();
        // Transferred operation IDs seen in any earlier pass, so each one is handled only by the
        // first source that lists it.
        HashSet<long> addedOperations = new HashSet<long>();
        // The type abbreviation is the prefix of both the reservation key and the final number
        // text.
        string abbr = DataProvider.OperationAbbreviations[operationType];

        while (true)
        {
            // Takes the lowest-numbered operation dated after the latest date among rows of this
            // type and location in the number range; @to is bound to count here. A result of 0 is
            // read as no candidate.
            long operationId = dataProvider.ExecuteScalar<long>(@"SELECT TOP 1 O.[ID] FROM [Operations] O
                    INNER JOIN [MainLocationPartners] L ON L.[PartnerID] = O.[PartnerID]" + (locationId > 0 ? " AND L.[MainLocationID] = @locationId" : string.Empty) + @"
                    WHERE O.[Date] > (SELECT MAX([Date]) FROM [Operations] WHERE [Number] >= @fromNumber AND [NumberEx] <= @to AND [Client_ID] = @locationId AND [Type] = @type)
                    ORDER BY O.[Number]",
                    new DbParam("@locationId", locationId),
                    new DbParam("@fromNumber", fromNumber),
                    new DbParam("@to", count),
                    new DbParam("@type", operationType));
            if (operationId == 0 || processedOperations.Contains(operationId)) return;
            processedOperations.Add(operationId);

            // Operations of the same type whose TransferID points at the chosen source.
            var ids = dataProvider.ExecuteList<long>(@"SELECT ID FROM [Operations] WHERE [TransferID] = @id AND [Type] = @type",
                new DbParam("@id", operationId),
                new DbParam("@type", (int)operationType));
            // Walks backwards so RemoveAt does not shift entries still to be visited. Example: ids
            // [10, 11, 12] with 11 seen in an earlier pass leaves [10, 12], and 10 and 12 are
            // recorded.
            for (int i = ids.Count - 1; i >= 0; --i)
            {
                if (addedOperations.Contains(ids[i])) ids.RemoveAt(i);
                else addedOperations.Add(ids[i]);
            }

            // Ends the whole method rather than skipping to the next candidate.
            if (ids.Count == 0) return;

            // Finds the latest non-null NumberEx dated before the earliest row of this type whose
            // NumberEx is at or above fromNumber, which is bound to @to in this query.
            long lastNumber = dataProvider.ExecuteScalar<long>(@"SELECT TOP 1 O.[NumberEx] FROM [Operations] O
                    INNER JOIN [MainLocationPartners] L ON L.[PartnerID] = O.[PartnerID]" + (locationId > 0 ? " AND L.[MainLocationID] = @locationId" : string.Empty) + @"
                    WHERE O.[Date] < (SELECT MIN([Date]) FROM [Operations] WHERE [NumberEx] >= @to AND [Client_ID] = @locationId AND [Type] = @type) AND O.[NumberEx] IS NOT NULL
                    ORDER BY O.[Date] DESC",
                    new DbParam("@locationId", locationId),
                    new DbParam("@to", fromNumber),
                    new DbParam("@type", (int)operationType));
            // A null or negative result counts as 0 and is then incremented, so the first number
            // tried is at least 1. Example: 41 found gives 42.
            long number = dataProvider.IsDBNull(lastNumber) ? 0 : Convert.ToInt64(lastNumber);
            if (number < 0) number = 0;
            number++;
            bool isSuccess = false;
            long first = number;
            // Tries up to 100 consecutive numbers. Example: starting at 42, if 42 through 141 are
            // all refused, the exception reports 42 as the first number tried.
            for (int i = 0; i < 100; ++i)
            {
                // Invariant culture keeps the digits of the reservation key the same whatever the
                // current culture is.
                string s = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (dataProvider.SetOperationIdInUse(abbr + s))
                {
                    isSuccess = true;
                    break;
                }
                number++;
            }
            if (!isSuccess)
                throw new OperationNumberReservationException(first, operationType, locationId, OperationState.Incoming);

            // The same parameter array is passed to the four updates that follow.
            var param = new DbParam[] {
                new DbParam("@number", number),
                new DbParam("@operationId", operationId),
                new DbParam("@type", (int)operationType) };
            // Stores in Log of each transferred row of this type a varbinary(8) built from the
            // row's ID, a colon and 5; SQL Server truncates that text to 8 bytes when it is
            // longer.
            dataProvider.ExecuteNonQuery(@"UPDATE A SET
                    A.[Log] = CAST(RTRIM(B.[ID]) + ':' + RTRIM(5) AS varbinary(8))
                    FROM [Operations] A, [Operations] B
                    WHERE B.[TransferID] = @operationId AND A.[Type] = @type AND A.[ID] = B.[ID]", param);

            // Sets Number and NumberEx to the row's own ID for the source and its transferred
            // rows. The final update selects rows whose Number equals their ID as text, so it
            // needs this step to run first.
            dataProvider.ExecuteNonQuery(@"UPDATE [Operations] SET [Number] = [ID], [NumberEx] = [ID] WHERE ([TransferID] = @operationId AND [Type] = @type) OR [ID] = @operationId", param);
            // Detaches rows whose ParentID is the source. Rows that lose their TransferID here are
            // still reached by the final update through the @id list.
            dataProvider.ExecuteNonQuery(@"UPDATE [Operations] SET [ParentID] = NULL, [TransferID] = NULL WHERE [ParentID] = @operationId AND [Type] = @type", param);
            dataProvider.ExecuteNonQuery(@"UPDATE [Operations] SET [Log] = NULL WHERE [ID] = @operationId", param);

            // Any operation of this pass whose number still equals its own ID gets the type
            // abbreviation plus the source operation ID. For example, with source ID 57 the new
            // number is the abbreviation followed by "57".
            dataProvider.ExecuteNonQuery(@"UPDATE [Operations] SET [Number] = @operationId WHERE [Number] = CONVERT(nvarchar(50), [ID])
                    AND ([ID] = @sourceId OR ([TransferID] = @sourceId AND [Type] = @type) OR [ID] IN (" + string.Join(",", ids.Select((id, i) => "@id" + i.ToString(CultureInfo.InvariantCulture))) + "))",
                new[] {
                    new DbParam("@operationId", abbr + operationId.ToString(CultureInfo.InvariantCulture)),
                    new DbParam("@sourceId", operationId),
                    new DbParam("@type", (int)operationType) }
                .Concat(ids.Select((id, i) => new DbParam("@id" + i.ToString(CultureInfo.InvariantCulture), id))).ToArray());

            // Example: with source ID 57 the next pass searches from 58.
            fromNumber = operationId + 1;
        }

    }

    #endregion operation numbers reenumeration

    #region Sales orders reporting

    /// <summary>
    /// Lists sales orders with four totals rounded to DecimalPlaces. Committed sums Price of type
    /// 18 rows, received sums Price of types 4 and 14, and refund sums Credit of type 3, each over
    /// rows whose TransferID is the order. ISNULL turns orders without such rows into 0.
    /// </summary>
    public IManageableListModel<T> GetAllSalesOrders<T>(DataQuery query)
    {
        string select = @"SELECT {0},
	CONVERT(NUMERIC(30, " + DataProvider.DecimalPlaces + @"), S.[SumTotal]) AS [PriceTotal],
	CONVERT(NUMERIC(30, " + DataProvider.DecimalPlaces + @"), ISNULL(C.[Sum], 0)) AS [CommitedTotal],
	CONVERT(NUMERIC(30, " + DataProvider.DecimalPlaces + @"), ISNULL(P.[Sum], 0)) AS [ReceivedTotal],
	CONVERT(NUMERIC(30, " + DataProvider.DecimalPlaces + @"), ISNULL(R.[Sum], 0)) AS [RefundTotal]
FROM [Operations] O
	{1}
	LEFT OUTER JOIN (SELECT T.[TransferID], SUM(T.[Price]) AS [Sum]
		FROM [v_OperationsCommited] T
		WHERE T.[Type] = 18 GROUP BY T.[TransferID]) C ON C.[TransferID] = O.[ID]
	LEFT OUTER JOIN (SELECT T.[TransferID], SUM(T.[Price]) AS [Sum]
		FROM [v_OperationsRelated] T
		WHERE T.[Type] IN (4, 14) GROUP BY T.[TransferID]) P ON P.[TransferID] = O.[ID]
	LEFT OUTER JOIN (SELECT T.[TransferID], SUM(T.[Credit]) AS [Sum]
		FROM [v_OperationsRelated] T
		WHERE T.[Type] = 3 GROUP BY T.[TransferID]) R ON R.[TransferID] = O.[ID]
WHERE";
        // {0} receives the partner-location select aliases, and {1} places the group-by fragment
        // right after FROM.
        return dataProvider.ExecuteDataQuery<T>(query, string.Format(select, dataProvider.OperationMainLocationPartnerAliases, dataProvider.OperationMainLocationPartnerGroupBy));
    }

    /// <summary>
    /// Returns one row per detail line, joined to Items, with lot columns and joins chosen by
    /// dataProvider from the query and price-out columns.
    /// </summary>
    public DataQueryResult ReportSalesOrders(DataQuery query)
    {
        string sql = @"SELECT " + fieldTranslations.GetFieldAlias(DataField.OperationId) + ", " + fieldTranslations.GetFieldAlias(DataField.OperationNumber) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDate) + ", " + fieldTranslations.GetFieldAlias(DataField.PartnerName) + ", " + fieldTranslations.GetFieldAlias(DataField.AddressName) + ", " + fieldTranslations.GetFieldAlias(DataField.Remarks) + ", " + dataProvider.GetReportLotSelect(query) + ", " + fieldTranslations.GetFieldAlias(DataField.Qty) + ", " + dataProvider.GetOperationPriceOutColumns(query, true, false) + ", " + fieldTranslations.GetFieldAlias(DataField.Total) + ", " + dataProvider.GetOperationStatusColumn(query) + @" FROM [Operations] O
	INNER JOIN [OperationDetails] D ON D.[OperationID] = O.[ID]
	INNER JOIN [Items] I ON I.[ID] = D.[ItemID]" + dataProvider.GetReportLotJoin(query) + @"
WHERE";

        // Must run before executing so the filter ExecuteDataQuery builds is bound to operation
        // IDs and to the SalesOrder type.
        query.SetId(DbTable.Operations, DataField.OperationId).SetConstant(DataField.OperationType, OperationType.SalesOrder);

        return dataProvider.ExecuteDataQuery(query, sql);
    }

    /// <summary>
    /// Aggregates quantity with SUM(D.[Qty]) and adds price-out and total-out expressions, with a
    /// constant Status of 0. Placeholder {7} is the lot join, placed in FROM, and {14} is the lot
    /// group fragment, appended after WHERE.
    /// </summary>
    public DataQueryResult ReportSalesOrdersByTotal(DataQuery query)
    {
        string sql = string.Format(@"SELECT {0}, {1}, {2}, {3}, {4}, {5}, {6},
	{8}, {9} AS {10}, SUM(D.[Qty]) AS {11}, {12} AS {13}
	FROM [Operations] O
	INNER JOIN [OperationDetails] D ON D.[OperationID] = O.[ID]
	INNER JOIN [Items] I ON I.[ID] = D.[ItemID]{7}
WHERE{14}",
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            fieldTranslations.GetFieldAlias(DataField.OperationNumber),
            fieldTranslations.GetFieldAlias(DataField.DocumentDate),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            fieldTranslations.GetFieldAlias(DataField.AddressName),
            fieldTranslations.GetFieldAlias(DataField.Remarks),
            dataProvider.GetReportLotSelect(query),
            dataProvider.GetReportLotJoin(query),
            "0 AS [Status]",
            dataProvider.GetOperationDetailPriceOut(query),
            fieldTranslations.GetFieldAlias(DataField.PriceOut),
            fieldTranslations.GetFieldAlias(DataField.QtyTotal),
            dataProvider.GetOperationDetailTotalOut(query),
            fieldTranslations.GetFieldAlias(DataField.TotalOut),
            dataProvider.GetReportLotGroup(query));

        // Same id and type settings as the detail report, so both reports filter on sales orders
        // the same way.
        query.SetId(DbTable.Operations, DataField.OperationId).SetConstant(DataField.OperationType, OperationType.SalesOrder);

        return dataProvider.ExecuteDataQuery(query, sql);
    }

    #endregion Sales orders reporting

    #region Warranty cards reporting

    /// <summary>
    /// PriceTotal is the summed Credit of related rows whose type is WarrantyCard, and 0 when there
    /// are none. Here {1} is that type's number and {2} is the group-by fragment.
    /// </summary>
    public LazyListModel<T> GetAllWarrantyCards<T>(DataQuery query)
    {
        string select = @"SELECT {0},
	ISNULL(W.[Sum], 0) AS [PriceTotal]
FROM [Operations] O
	{2}
	LEFT OUTER JOIN (SELECT T.[TransferID], SUM(T.[Credit]) AS [Sum] FROM [v_OperationsRelated] T
		WHERE T.[Type] = {1} GROUP BY T.[TransferID]) W ON W.[TransferID] = O.[ID]
WHERE";
        return dataProvider.ExecuteDataQuery<T>(query, string.Format(select, dataProvider.OperationMainLocationPartnerAliases, (int)OperationType.WarrantyCard, dataProvider.OperationMainLocationPartnerGroupBy));
    }

    /// <summary>
    /// Gives the warranty and credit note numbers and a Credit column. Without ISNULL, Credit stays
    /// NULL for cards that have no related rows. {9} is the type number and {10} the literal Status
    /// column.
    /// </summary>
    public DataQueryResult ReportWarrantyCards(DataQuery query)
    {
        string sql = string.Format(@"SELECT {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {10}, W.[Credit] AS [Credit]
	FROM [Operations] O
		LEFT OUTER JOIN (SELECT T.[TransferID], SUM(T.[Credit]) AS [Credit] FROM [v_OperationsRelated] T
			WHERE T.[Type] = {9} GROUP BY T.[TransferID]) W ON W.[TransferID] = O.[ID]
WHERE",
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            fieldTranslations.GetFieldAlias(DataField.OperationNumber),
            fieldTranslations.GetFieldAlias(DataField.WarrantyCardNumber),
            fieldTranslations.GetFieldAlias(DataField.WarrantyCardCreditNotesNumber),
            fieldTranslations.GetFieldAlias(DataField.DocumentDate),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            fieldTranslations.GetFieldAlias(DataField.AddressName),
            fieldTranslations.GetFieldAlias(DataField.Remarks),
            fieldTranslations.GetFieldAlias(DataField.Qty),
            (int)OperationType.WarrantyCard,
            "0 AS [Status]");

        query.SetId(DbTable.Operations, DataField.OperationId).SetConstant(DataField.OperationType, OperationType.WarrantyCard);

        return dataProvider.ExecuteDataQuery(query, sql);
    }

    #endregion Warranty cards reporting

    #region Wastes reporting

    /// <summary>
    /// PriceTotal is the negated sum of detail totals, so a waste with totals summing to -12.5
    /// shows 12.5. The fragments used describe the main location without its partner.
    /// </summary>
    public IManageableListModel<T> GetAllWastes<T>(DataQuery query)
    {
        string sql = @"SELECT {0}, CONVERT(NUMERIC(30, " + DataProvider.DecimalPlaces + @"), D.[SumTotal] * -1) AS [PriceTotal]
FROM [Operations] O
	{1}
	LEFT OUTER JOIN (SELECT D.[OperationID], SUM(D.[Total]) AS [SumTotal]
		FROM [OperationDetails] D GROUP BY [OperationID]) D ON D.[OperationID] = O.[ID]
WHERE";
        return dataProvider.ExecuteDataQuery<T>(query, string.Format(sql, dataProvider.OperationMainLocationAliases, dataProvider.OperationMainLocationGroupBy));
    }

    /// <summary>
    /// forImport switches to price-in columns and lots joined on LotID; otherwise price-out columns
    /// and lots joined on LotAlienID are used. The measure column is included, and the lot group
    /// fragment is appended after WHERE.
    /// </summary>
    public DataQueryResult ReportWastes(DataQuery query, bool forImport)
    {
        string pricesSelect = forImport ? dataProvider.GetOperationPriceInColumns(query, true, false) : dataProvider.GetOperationPriceOutColumns(query, true, false);
        string joinLots = forImport ? @"LEFT OUTER JOIN [Lots] L ON L.[ID] = D.[LotID]" : "LEFT OUTER JOIN [Lots] L ON L.[ID] = D.LotAlienID";
        string sql = "SELECT " + fieldTranslations.GetFieldAlias(DataField.OperationId) + ", " + fieldTranslations.GetFieldAlias(DataField.OperationNumber) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDate) + ", " + fieldTranslations.GetFieldAlias(DataField.PartnerName) + ", " + fieldTranslations.GetFieldAlias(DataField.AddressName) + ", " + fieldTranslations.GetFieldAlias(DataField.Remarks) + ", " + dataProvider.GetReportLotSelect(query) + ", " + dataProvider.GetOperationDetailMeasureColumn() + ", " + fieldTranslations.GetFieldAlias(DataField.Qty) + ", " + pricesSelect + ", " + fieldTranslations.GetFieldAlias(DataField.Total) + @" FROM [Operations] O
	INNER JOIN [OperationDetails] D ON D.[OperationID] = O.[ID]
	INNER JOIN [Items] I ON I.[ID] = D.[ItemID]" + dataProvider.GetReportLotJoin(query) + @"
	" + joinLots + @"
WHERE" + dataProvider.GetReportLotGroup(query);

        query.SetId(DbTable.Operations, DataField.OperationId).SetConstant(DataField.OperationType, OperationType.Waste);

        return dataProvider.ExecuteDataQuery(query, sql);
    }

    #endregion Wastes reporting

    #region Write-offs reporting

    /// <summary>
    /// Unlike wastes, the summed detail total is not negated, and the fragments used are the
    /// partner-location ones.
    /// </summary>
    public IManageableListModel<T> GetAllWriteOffs<T>(DataQuery query)
    {
        string sql = @"SELECT {0}, CONVERT(NUMERIC(30, " + DataProvider.DecimalPlaces + @"), D.[SumTotal]) AS [PriceTotal]
FROM [Operations] O
	{1}
	LEFT OUTER JOIN (SELECT D.[OperationID], SUM(D.[Total]) AS [SumTotal]
		FROM [OperationDetails] D GROUP BY [OperationID]) D ON D.[OperationID] = O.[ID]
WHERE";
        return dataProvider.ExecuteDataQuery<T>(query, string.Format(sql, dataProvider.OperationMainLocationPartnerAliases, dataProvider.OperationMainLocationPartnerGroupBy));
    }

    /// <summary>
    /// forImport only switches between price-in and price-out columns; this report has no measure
    /// column and no lot group suffix.
    /// </summary>
    public DataQueryResult ReportWriteOffs(DataQuery query, bool forImport)
    {
        string pricesSelect = forImport ? dataProvider.GetOperationPriceInColumns(query, true, false) : dataProvider.GetOperationPriceOutColumns(query, true, false);
        string sql = @"SELECT " + fieldTranslations.GetFieldAlias(DataField.OperationId) + ", " + fieldTranslations.GetFieldAlias(DataField.OperationNumber) + @",
	" + fieldTranslations.GetFieldAlias(DataField.DocumentDate) + ", " + fieldTranslations.GetFieldAlias(DataField.PartnerName) + ", " + fieldTranslations.GetFieldAlias(DataField.AddressName) + ", " + fieldTranslations.GetFieldAlias(DataField.Remarks) + ", " + dataProvider.GetReportLotSelect(query) + ", " + fieldTranslations.GetFieldAlias(DataField.Qty) + ", " + pricesSelect + ", " + fieldTranslations.GetFieldAlias(DataField.Total) + @" FROM [Operations] O
	INNER JOIN [OperationDetails] D ON D.[OperationID] = O.[ID]
	INNER JOIN [Items] I ON I.[ID] = D.[ItemID]" + dataProvider.GetReportLotJoin(query) + @"
WHERE";

        // Restricts the report to WriteOff operations, keyed by operation ID.
        query.SetId(DbTable.Operations, DataField.OperationId).SetConstant(DataField.OperationType, OperationType.WriteOff);

        return dataProvider.ExecuteDataQuery(query, sql);
    }

    #endregion Write-offs reporting
}
