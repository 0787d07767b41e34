/*
 * Builds and runs SQL for operations and their details through dataProvider, with every statement
 * text taken from ResourceStrings by numeric key and filled with field aliases from
 * fieldTranslations and fragments from dataProvider. CollectBounds fills a per-location dictionary
 * that SaveBounds later writes out, so CollectBounds has to run, possibly several times, before
 * SaveBounds. AddUpdateOperation sorts details into updates, skips and one bulk insert. The list
 * and report methods pass a formatted statement and the caller's DataQuery to ExecuteDataQuery.
 * The filter methods grow a DbParam list and the SQL fragments together, so each generated
 * parameter name has a bound value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Data.SQL;

#region Direct SQL Operations DAL
internal abstract partial class DataAccessExtender : Warehouse.AdvancedOperations.Business.Data.IDataAccessExtender
{
    /// <summary>
    /// Merges one batch of (type, id) pairs into the bounds for locationId, keeping per type the
    /// largest id that is zero or more under the type key, and the smallest id below -10 under the
    /// negated type key.
    /// </summary>
    private void CollectBounds(Dictionary<long, Dictionary<int, long>> targetIdsByLocation, List<ObjectsContainer<int, long>> srcsNTargets, long locationId)
    {
        Dictionary<int, long> targetIds;
        // The inner dictionary is created only on the first call for a location and reused
        // afterwards, so repeated calls for the same location accumulate into one set of bounds.
        if (!targetIdsByLocation.TryGetValue(locationId, out targetIds))
        {
            targetIds = new Dictionary<int, long>();
            targetIdsByLocation[locationId] = targetIds;
        }
        foreach (var src in srcsNTargets)
        {
            int srcType = src.Value1;
            // Pairs whose type is above 1000 are skipped; types 71, 72 and 106 are folded into 36,
            // so for example ids of type 72 and ids of type 36 compete for the same bound.
            if (srcType <= 1000)
                srcType = Array.IndexOf(new int[] { 71, 72, 106 }, srcType) >= 0 ? 36 : srcType;
            else
                continue;

            long srcId = src.Value2;
            // Ids from -10 to -1 are ignored; only ids below -10 and ids of zero or more are kept.
            if (srcId >= -10 && srcId < 0)
                continue;

            long targetId;
            // Negative ids are stored under -srcType so they never overwrite the non-negative
            // bound of the same type; SaveBounds reads the key's sign back to tell the two apart.
            if (srcId < -10)
            {
                // Keeps the most negative id, e.g. for type 36 the ids -50 then -20 leave
                // targetIds[-36] = -50.
                if (!targetIds.TryGetValue(-srcType, out targetId)
                    || targetId > srcId)
                    targetIds[-srcType] = srcId;
            }
            else
            {
                // Keeps the largest id, e.g. (71, 500) then (36, 800) leave targetIds[36] = 800,
                // because 71 was folded into 36; an id of 0 is stored when the key has no entry
                // yet.
                if (!targetIds.TryGetValue(srcType, out targetId)
                    || targetId < srcId)
                    targetIds[srcType] = srcId;
            }
        }
    }

    /// <summary>
    /// Writes each collected bound with two statements per (location, type key) pair, run in that
    /// order: the first is bound with the location, type and the -100 parameter, the second also
    /// with the bound id.
    /// </summary>
    private void SaveBounds(Dictionary<long, Dictionary<int, long>> targetIdsByLocation)
    {
        SqlHelper sqlHelper = dataProvider.GetSqlHelper();
        // One parameter object with the value -100 is shared by every statement this method runs.
        DbParam paramReader = new DbParam(ResourceStrings.GetString(-936566128), -100);
        foreach (var valuePair in targetIdsByLocation)
        {
            // paramId holds the location key and is reused for all type keys of that location.
            DbParam paramId = new DbParam(ResourceStrings.GetString(-936566154), valuePair.Key);
            foreach (var targetPair in valuePair.Value)
            {
                // The stored type is the absolute key, so keys 36 and -36 both bind 36; the key's
                // sign only chooses which resource fragment is formatted into the first statement.
                DbParam paramType = new DbParam(ResourceStrings.GetString(-936568820), Math.Abs(targetPair.Key));
                DbParam paramTargetId = new DbParam(ResourceStrings.GetString(-936544563), targetPair.Value);
                // The key's sign picks one of two resource fragments for the {0} slot, separating
                // the bound kept for negative ids from the bound kept for non-negative ids.
                dataProvider.ExecuteNonQuery(string.Format(ResourceStrings.GetString(-936526324), targetPair.Key < 0 ? ResourceStrings.GetString(-936526122) : ResourceStrings.GetString(-936526162)), paramId, paramType, paramReader);
                // The second statement gets the SQL helper's current-date and current-update-time
                // expressions as {0} and {1}, and is the only one bound with the target id.
                dataProvider.ExecuteNonQuery(string.Format(ResourceStrings.GetString(-936526114), sqlHelper.CurrentDateValue, sqlHelper.CurrentUpdateDateTimeValue), paramId, paramTargetId, paramType, paramReader);
            }
        }
    }

    #region Data Actions
    /// <summary>
    /// Each detail is combined with the operation in a fresh SqlHelper and then either queued for
    /// one bulk insert, updated in place, or skipped when nothing changed; an empty details
    /// sequence leaves helper null and runs nothing.
    /// </summary>
    public void AddUpdateOperation(object operation, IEnumerable<object> details)
    {
        // The field list is OperationNonDBFields plus OperationDetailId; Union drops a duplicate
        // if OperationDetailId is already among them. The same list shapes the insert parameters,
        // the change check, the SET clause and the bulk-insert columns.
        var fields = Warehouse.Data.DataProvider.OperationNonDBFields.Union(new[] { DataField.OperationDetailId }).ToArray();
        SqlHelper helper = null;
        var detailParams = new List<List<DbParam>>();
        foreach (var detail in details)
        {
            // A new helper per detail keeps values from one detail out of the next; the last one
            // is kept after the loop to supply the bulk-insert column list.
            helper = dataProvider.GetSqlHelper();
            helper.AddObject(operation);
            helper.AddObject(detail);
            // Only a detail id above zero triggers a lookup of the stored row; Convert.ToInt64
            // turns a null id into 0, so such a detail is treated as new without a query.
            Dictionary<string, object> existing = Convert.ToInt64(helper.GetObjectValue(DataField.OperationDetailId)) > 0 ? (Dictionary<string, object>)dataProvider.ExecuteObject(ResourceStrings.GetString(-936527513), helper.Parameters) : null;
            // A missing stored row, whether from id 0 or an empty lookup, means the detail is
            // queued as a parameter set for the bulk insert.
            if (existing == null)
            {
                detailParams.Add(helper.GetParameters(fields));
                continue;
            }
            // The change check also takes UpdateTime into the compared list; when it reports no
            // change, the detail is skipped with no statement run.
            if (!helper.CheckForChanges(existing, fields.Union(new[] { DataField.UpdateTime }).ToArray()))
            {
                continue;
            }
            // Runs an update whose SET clause the helper builds from the field list, bound with
            // the helper's parameters.
            dataProvider.ExecuteNonQuery(string.Format(ResourceStrings.GetString(-936527435), helper.GetSetStatement(fields)), helper.Parameters);
        }
        // All queued inserts go in one bulk call whose columns come from the last helper, so every
        // detail's helper must yield the same column set.
        if (helper != null && detailParams.Count != 0)
        {
            dataProvider.BulkInsert(ResourceStrings.GetString(-936527394), helper.GetColumns(fields), detailParams, ResourceStrings.GetString(-936527415));
        }
    }

    // The names of the parameters the statements below bind, one per value ({0} is its index).
    private const string SQL_FIELD_TARGET_ID_M = "targetId{0}";
    /// <summary>
    /// Each list in a method restarts its index at 0, so names stay distinct within one call only
    /// because each list has its own prefix, e.g. lotTypeId0 and mainLocationId0.
    /// </summary>
    private const string SQL_PARAM_LOT_TYPE_ID = "lotTypeId{0}";
    private const string SQL_PARAN_MAIN_LOCATION_ID = "mainLocationId{0}";
    private const string SQL_PARAM_LOT_ID = "lotId{0}";
    private const string SQL_PARAM_STATUS = "status{0}";

    /// <summary>Whether a filter's field is the operation's location, which the sale descriptions are filtered by.</summary>
    private static readonly Func<DbField, bool> FILTER_IS_MAIN_LOCATION = field => field.StrongField == DataField.OperationLocationId;

    /// <summary>
    /// Stores each payment through its own entity: a new one is added, a saved one updated.
    /// </summary>
    public void AddUpdatePayments(IEnumerable<object> payments)
    {
        // The foreach casts each element to Payment, so any other element type throws
        // InvalidCastException, and payments committed before it stay committed.
        foreach (Payment payment in payments)
            payment.CommitChanges();
    }

    /// <summary>
    /// Formats the resource statement with the shared operation, location and partner aliases and
    /// grouping, and leaves paging, filtering and sorting to ExecuteDataQuery with the caller's
    /// query.
    /// </summary>
    public LazyListModel<T> GetAllOffers<T>(DataQuery query)
    {
        string sql = string.Format(ResourceStrings.GetString(-936527722),
            dataProvider.OperationMainLocationPartnerAliases,
            dataProvider.OperationMainLocationPartnerGroupBy);

        return dataProvider.ExecuteDataQuery<T>(query, sql);
    }

    /// <summary>
    /// Assembles a per-detail report statement from resource fragments, field aliases and lot and
    /// price fragments the provider derives from the same query, so those fragments match what is
    /// selected.
    /// </summary>
    public DataQueryResult ReportOffers(DataQuery query)
    {
        string sql = string.Concat(ResourceStrings.GetString(-936551555),
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            ResourceStrings.GetString(-936551538),
            fieldTranslations.GetFieldAlias(DataField.OperationDate),
            ResourceStrings.GetString(-936551518),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            ResourceStrings.GetString(-936551436),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            ResourceStrings.GetString(-936526997),
            fieldTranslations.GetFieldAlias(DataField.ItemCode),
            ResourceStrings.GetString(-936551790),
            fieldTranslations.GetFieldAlias(DataField.ItemName),
            ResourceStrings.GetString(-936551726),
            dataProvider.GetReportLotSelect(query),
            ResourceStrings.GetString(-936551689),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity),
            ResourceStrings.GetString(-936572017),
            dataProvider.GetOperationPriceOutColumns(query, true, false),
            ResourceStrings.GetString(-936549048),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailNote),
            ResourceStrings.GetString(-936527336),
            dataProvider.GetReportLotJoin(query),
            ResourceStrings.GetString(-936524422));
        // SetId and SetConstant change the caller's query before it runs, fixing the row id column
        // and limiting rows to offers; they must precede ExecuteDataQuery to take effect.
        query.SetId(DbTable.Operation, DataField.OperationId)
            .SetConstant(DataField.OperationType, OperationType.Offer);
        return dataProvider.ExecuteDataQuery(query, sql);
    }

    /// <summary>
    /// Lists sale rows between fromDate and toDate; each optional array that is null or empty adds
    /// no filter, and each non-empty one adds a fragment with one parameter per element.
    /// </summary>
    public List<T> GetSalesDescription<T>(long[] locations, DateTime fromDate, DateTime toDate, long[] targetOperations = null, long[] targetLotsTypes = null, long[] targetLots = null)
    {
        string salefilter = string.Empty, targetIds = string.Empty;
        // The first three parameters, the sale operation type and the two dates, are always bound
        // whatever filters follow.
        var parameters = new List<DbParam>() { new DbParam(ResourceStrings.GetString(-936524306), (int)OperationType.Sale),
            new DbParam(ResourceStrings.GetString(-936555438), fromDate),
            new DbParam(ResourceStrings.GetString(-936555454), toDate) };

        if (targetOperations != null && targetOperations.Length > 0)
        {
            // The lambda adds each parameter as a side effect and returns its name; ToArray runs
            // it exactly once, so values {10, 20} give targetId0 = 10 and targetId1 = 20 joined by
            // the separator fragment.
            string[] operations = targetOperations.Select((o, i) => { var p = new DbParam(string.Format(SQL_FIELD_TARGET_ID_M, i), o); parameters.Add(p); return p.ParameterName;}).ToArray();
            salefilter += ResourceStrings.GetString(-936524771) + string.Join(ResourceStrings.GetString(-936572017), operations) + ResourceStrings.GetString(-936567209);
        }
        if (targetLotsTypes != null && targetLotsTypes.Length > 0)
        {
            string[] types = targetLotsTypes.Select((o, i) => { var p = new DbParam(string.Format(SQL_PARAM_LOT_TYPE_ID, i), o); parameters.Add(p); return p.ParameterName;}).ToArray();
            salefilter += ResourceStrings.GetString(-936524745) + string.Join(ResourceStrings.GetString(-936572017), types) + ResourceStrings.GetString(-936567209);
        }
        // Each target lot gets a condition that uses its parameter twice; the conditions are
        // joined by one resource string, which also precedes the first of them.
        if (targetLots != null && targetLots.Length > 0)
        {
            var targetCases = new List<string>();
            for (int i = 0; i < targetLots.Length; i++)
            {
                var param = new DbParam(string.Format(ResourceStrings.GetString(-936524715), i), targetLots[i]);
                parameters.Add(param);
                // The same parameter name appears twice in the condition but is bound once.
                targetCases.Add(ResourceStrings.GetString(-936524730) + param.ParameterName + ResourceStrings.GetString(-936524584) + param.ParameterName + ResourceStrings.GetString(-936523967));
            }
            salefilter += ResourceStrings.GetString(-936563429) + string.Join(ResourceStrings.GetString(-936563429), targetCases);
        }

        // A location list changes two places: a fragment added to targetIds, which sits in the
        // selected part of the statement, and a filter on the location parameters.
        if (locations != null && locations.Length > 0)
        {
            targetIds += ResourceStrings.GetString(-936523930);
            string[] locs = locations.Select((loc, i) => { var p = new DbParam(string.Format(SQL_PARAN_MAIN_LOCATION_ID, i), loc); parameters.Add(p); return p.ParameterName; }).ToArray();
            salefilter += ResourceStrings.GetString(-936523843) + string.Join(ResourceStrings.GetString(-936572017), locs) + ResourceStrings.GetString(-936567209);
        }

        // Fixed resource pieces alternate with field aliases and the two built fragments, so an
        // empty targetIds or salefilter simply contributes nothing between its neighbours.
        string sql = ResourceStrings.GetString(-936523823) + fieldTranslations.GetFieldAlias(DataField.OperationDate) +
            ResourceStrings.GetString(-936523804) + fieldTranslations.GetFieldAlias(DataField.PartnerId) +
            ResourceStrings.GetString(-936524279) + fieldTranslations.GetFieldAlias(DataField.ItemId) +
            ResourceStrings.GetString(-936524196) + fieldTranslations.GetFieldAlias(DataField.OperationDetailTargetId) +
            ResourceStrings.GetString(-936524177) + targetIds +
            ResourceStrings.GetString(-936525467) + salefilter +
            ResourceStrings.GetString(-936525344);
        // Rows are mapped to T by ExecuteList with every parameter gathered above.
        return dataProvider.ExecuteList<T>(sql, parameters.ToArray());
    }

    /// <summary>
    /// Lists item availability up to toDate, adding a join only when lot types or target products
    /// need it, and filters for operations, lot types, products and locations.
    /// </summary>
    public List<T> GetItemAvailabilitiesAtDate<T>(long[] locations, DateTime toDate, long[] operations = null, long[] lotsTypes = null, long[] targetProducts = null)
    {
        string joins = string.Empty;
        // satatusfilter starts from a fixed resource fragment and each supplied filter is appended
        // after it; selected stays empty unless locations are given.
        string satatusfilter = ResourceStrings.GetString(-936525771), selected = string.Empty;
        var parameters = new List<DbParam>() { new DbParam(ResourceStrings.GetString(-936541543), toDate)};

        if (operations != null && operations.Length > 0)
        {
            string[] params1 = operations.Select((elem, i) => { var p = new DbParam(string.Format(SQL_FIELD_TARGET_ID_M, i), elem); parameters.Add(p); return p.ParameterName; }).ToArray();
            satatusfilter += ResourceStrings.GetString(-936525787) + string.Join(ResourceStrings.GetString(-936572017), params1) + ResourceStrings.GetString(-936567209);
        }
        if (lotsTypes != null && lotsTypes.Length > 0)
        {
            // The lot-type filter needs an extra join, which is appended to joins before the
            // filter text.
            joins += ResourceStrings.GetString(-936525736);
            string[] types = lotsTypes.Select((elem, i) => { var p = new DbParam(string.Format(SQL_PARAM_LOT_TYPE_ID, i), elem); parameters.Add(p); return p.ParameterName; }).ToArray();
            satatusfilter += ResourceStrings.GetString(-936524745) + string.Join(ResourceStrings.GetString(-936572017), types) + ResourceStrings.GetString(-936567209);
        }
        if (targetProducts != null && targetProducts.Length > 0)
        {
            // The join is appended for target products unless joins already contains the text of
            // resource -936525675.
            if (!joins.Contains(ResourceStrings.GetString(-936525675)))
                joins += ResourceStrings.GetString(-936525736);
            var targetCases = new List<string>();
            for (int i = 0; i < targetProducts.Length; i++)
            {
                // Product parameters use the same name pattern as the lot parameters in
                // GetSalesDescription, and each is referenced twice in its condition.
                var param = new DbParam(string.Format(ResourceStrings.GetString(-936524715), i), targetProducts[i]);
                parameters.Add(param);
                targetCases.Add(ResourceStrings.GetString(-936525646) + param.ParameterName + ResourceStrings.GetString(-936524584) + param.ParameterName + ResourceStrings.GetString(-936523967));
            }
            satatusfilter += ResourceStrings.GetString(-936563429) + string.Join(ResourceStrings.GetString(-936563429), targetCases);
        }

        if (locations != null && locations.Length > 0)
        {
            // Location parameter names are built once and reused in both the filter and the
            // selected fragment, so each location is bound once but referenced twice.
            string[] targetLocationsParams = locations.Select((o, i) => { var p = new DbParam(string.Format(SQL_PARAN_MAIN_LOCATION_ID, i), o); parameters.Add(p); return p.ParameterName; }).ToArray();
            satatusfilter += ResourceStrings.GetString(-936525007) + string.Join(ResourceStrings.GetString(-936572017), targetLocationsParams) + ResourceStrings.GetString(-936567209);

            selected = ResourceStrings.GetString(-936524970) + string.Join(ResourceStrings.GetString(-936572017), targetLocationsParams) + ResourceStrings.GetString(-936567209);
        }

        string sql = ResourceStrings.GetString(-936524983) + joins +
            ResourceStrings.GetString(-936524820) + selected +
            ResourceStrings.GetString(-936525090) + satatusfilter +
            ResourceStrings.GetString(-936522459);

        return dataProvider.ExecuteList<T>(sql, parameters.ToArray());
    }

    /// <summary>
    /// Lists pending purchase-order items between fromDate and toDate, filtered by lot types, lots,
    /// target locations, locations and statuses when those arrays are non-empty.
    /// </summary>
    public List<T> GetPendingPurchaseOrderItems<T>(DateTime fromDate, DateTime toDate, long[] locations, long[] lotsTypes, long[] lots, long[] targetLocations, OperationStatus[] statuses)
    {
        string salefilter = string.Empty, joins = string.Empty;
        // The dates and the purchase-order type are always bound; every other parameter is added
        // only by a non-empty array.
        var parameters = new List<DbParam>() { new DbParam(ResourceStrings.GetString(-936555438), fromDate),
            new DbParam(ResourceStrings.GetString(-936555454), toDate),
            new DbParam(ResourceStrings.GetString(-936522421), (int)OperationType.PurchaseOrder) };

        if (lotsTypes != null && lotsTypes.Length > 0)
        {
            string[] types = lotsTypes.Select((o, i) => { var p = new DbParam(string.Format(SQL_PARAM_LOT_TYPE_ID, i), o); parameters.Add(p); return p.ParameterName; }).ToArray();
            salefilter += ResourceStrings.GetString(-936522397) + string.Join(ResourceStrings.GetString(-936572017), types) + ResourceStrings.GetString(-936567209);
        }
        if (lots != null && lots.Length > 0)
        {
            // A lot filter needs the join from resource -936522342, which is added before the lot
            // parameters.
            joins += ResourceStrings.GetString(-936522342);
            string[] lotParams = lots.Select((o, i) => { var p = new DbParam(string.Format(SQL_PARAM_LOT_ID, i), o); parameters.Add(p); return p.ParameterName; }).ToArray();
            salefilter += ResourceStrings.GetString(-936524745) + string.Join(ResourceStrings.GetString(-936572017), lotParams) + ResourceStrings.GetString(-936567209);
        }
        if (targetLocations != null && targetLocations.Length > 0)
        {
            // For target locations the join is added unless joins already contains the text of
            // resource -936522325.
            if (!joins.Contains(ResourceStrings.GetString(-936522325)))
                joins += ResourceStrings.GetString(-936522342);
            var targetCases = new List<string>();
            for (int i = 0; i < targetLocations.Length; i++)
            {
                var param = new DbParam(string.Format(ResourceStrings.GetString(-936524715), i), targetLocations[i]);
                parameters.Add(param);
                targetCases.Add(ResourceStrings.GetString(-936522252) + param.ParameterName + ResourceStrings.GetString(-936524584) + param.ParameterName + ResourceStrings.GetString(-936523967));
            }
            salefilter += ResourceStrings.GetString(-936563429) + string.Join(ResourceStrings.GetString(-936563429), targetCases);
        }

        if (locations != null && locations.Length > 0)
        {
            string[] fromparams = locations.Select((loc, i) => { var p = new DbParam(string.Format(SQL_PARAN_MAIN_LOCATION_ID, i), loc); parameters.Add(p); return p.ParameterName; }).ToArray();
            salefilter += ResourceStrings.GetString(-936522673) + string.Join(ResourceStrings.GetString(-936572017), fromparams) + ResourceStrings.GetString(-936567209);
        }

        string statusDefined = string.Empty;
        if (statuses != null && statuses.Length > 0)
        {
            // Statuses are bound as their integer values and go into their own fragment, which
            // sits after salefilter in the statement.
            string[] statusParams = statuses.Select((o, i) => { var p = new DbParam(string.Format(SQL_PARAM_STATUS, i), (int)o); parameters.Add(p); return p.ParameterName; }).ToArray();
            statusDefined = ResourceStrings.GetString(-936522656) + string.Join(ResourceStrings.GetString(-936572017), statusParams) + ResourceStrings.GetString(-936567209);
        }

        // Resource pieces, two field aliases, joins, salefilter and statusDefined are concatenated
        // in a fixed order; empty fragments leave their slots blank.
        string sql = ResourceStrings.GetString(-936522616) + fieldTranslations.GetFieldAlias(DataField.PartnerId) +
            ResourceStrings.GetString(-936522549) + fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity) +
            ResourceStrings.GetString(-936521954) + joins +
            ResourceStrings.GetString(-936521952) + salefilter +
            ResourceStrings.GetString(-936522228) + statusDefined +
            ResourceStrings.GetString(-936522205);

        return dataProvider.ExecuteList<T>(sql, parameters.ToArray());
    }

    /// <summary>
    /// Same shape as GetAllOffers, with its own resource statement.
    /// </summary>
    public LazyListModel<T> GetAllProformaInvoices<T>(DataQuery query)
    {
        string sql = string.Format(ResourceStrings.GetString(-936522123),
            dataProvider.OperationMainLocationPartnerAliases,
            dataProvider.OperationMainLocationPartnerGroupBy);

        return dataProvider.ExecuteDataQuery<T>(query, sql);
    }

    /// <summary>
    /// Same build as ReportOffers apart from the final resource fragment, with the constant
    /// operation type set to proforma invoices.
    /// </summary>
    public DataQueryResult ReportProformaInvoices(DataQuery query)
    {
        string sql = string.Concat(ResourceStrings.GetString(-936551555),
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            ResourceStrings.GetString(-936551538),
            fieldTranslations.GetFieldAlias(DataField.OperationDate),
            ResourceStrings.GetString(-936551518),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            ResourceStrings.GetString(-936551436),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            ResourceStrings.GetString(-936526997),
            fieldTranslations.GetFieldAlias(DataField.ItemCode),
            ResourceStrings.GetString(-936551790),
            fieldTranslations.GetFieldAlias(DataField.ItemName),
            ResourceStrings.GetString(-936551726),
            dataProvider.GetReportLotSelect(query),
            ResourceStrings.GetString(-936551689),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity),
            ResourceStrings.GetString(-936572017),
            dataProvider.GetOperationPriceOutColumns(query, true, false),
            ResourceStrings.GetString(-936549048),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailNote),
            ResourceStrings.GetString(-936527336),
            dataProvider.GetReportLotJoin(query),
            ResourceStrings.GetString(-936523442));
        // Sets the row id column and fixes the operation type on the caller's query before running
        // it.
        query.SetId(DbTable.Operation, DataField.OperationId)
            .SetConstant(DataField.OperationType, OperationType.ProformaInvoice);
        return dataProvider.ExecuteDataQuery(query, sql);
    }

    /// <summary>
    /// Formats the purchase-order statement with the shared aliases and grouping and runs it with
    /// the caller's query.
    /// </summary>
    public IManageableListModel<T> GetAllPurchaseOrders<T>(DataQuery query)
    {
        string sql = string.Format(ResourceStrings.GetString(-936523278),
            dataProvider.OperationMainLocationPartnerAliases,
            dataProvider.OperationMainLocationPartnerGroupBy);

        return dataProvider.ExecuteDataQuery<T>(query, sql);
    }

    /// <summary>
    /// Unlike the sales-side reports it uses incoming price columns and adds the operation status
    /// column from the provider.
    /// </summary>
    public DataQueryResult ReportPurchaseOrders(DataQuery query)
    {
        string sql = string.Concat(ResourceStrings.GetString(-936523529),
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            ResourceStrings.GetString(-936522986),
            fieldTranslations.GetFieldAlias(DataField.OperationDate),
            ResourceStrings.GetString(-936551518),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            ResourceStrings.GetString(-936522969),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            ResourceStrings.GetString(-936522935),
            fieldTranslations.GetFieldAlias(DataField.ItemCode),
            ResourceStrings.GetString(-936551790),
            fieldTranslations.GetFieldAlias(DataField.ItemName),
            ResourceStrings.GetString(-936523243),
            dataProvider.GetReportLotSelect(query),
            ResourceStrings.GetString(-936551689),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity),
            ResourceStrings.GetString(-936523206),
            dataProvider.GetOperationPriceInColumns(query, true, false),
            ResourceStrings.GetString(-936549048),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailNote),
            ResourceStrings.GetString(-936523170),
            dataProvider.GetOperationStatusColumn(query),
            ResourceStrings.GetString(-936527336),
            dataProvider.GetReportLotJoin(query),
            ResourceStrings.GetString(-936523149));
        // Sets the id column and limits rows to purchase orders before execution.
        query.SetId(DbTable.Operation, DataField.OperationId)
            .SetConstant(DataField.OperationType, OperationType.PurchaseOrder);
        return dataProvider.ExecuteDataQuery(query, sql);
    }

    /// <summary>
    /// Builds a totals report through one string.Format call with fourteen arguments, so the
    /// resource statement's {0} to {13} placeholders depend on this argument order.
    /// </summary>
    public DataQueryResult ReportPurchaseOrdersByTotal(DataQuery query)
    {
        // Arguments 6 and 7 are the lot select and lot join, argument 11 is the incoming detail
        // total, and argument 13 is the lot grouping, all derived from the same query.
        string sql = string.Format(ResourceStrings.GetString(-936523033),
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            fieldTranslations.GetFieldAlias(DataField.OperationDate),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            fieldTranslations.GetFieldAlias(DataField.ItemCode),
            fieldTranslations.GetFieldAlias(DataField.ItemName),
            dataProvider.GetReportLotSelect(query),
            dataProvider.GetReportLotJoin(query),
            ResourceStrings.GetString(-936561345),
            fieldTranslations.GetFieldAlias(DataField.ReportQuantity),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailPriceIn),
            dataProvider.GetOperationDetailTotalIn(query),
            fieldTranslations.GetFieldAlias(DataField.ReportTotal),
            dataProvider.GetReportLotGroup(query));

        query.SetId(DbTable.Operation, DataField.OperationId)
            .SetConstant(DataField.OperationType, OperationType.PurchaseOrder);
        return dataProvider.ExecuteDataQuery(query, sql);
    }

    /// <summary>
    /// Formats the purchase-return statement with the shared aliases and grouping and runs it with
    /// the caller's query.
    /// </summary>
    public IManageableListModel<T> GetAllPurchaseReturns<T>(DataQuery query)
    {
        string sql = string.Format(ResourceStrings.GetString(-936519746),
            dataProvider.OperationMainLocationPartnerAliases,
            dataProvider.OperationMainLocationPartnerGroupBy);

        return dataProvider.ExecuteDataQuery<T>(query, sql);
    }

    /// <summary>
    /// Per-detail purchase-return report using incoming price columns, with the constant type set
    /// to purchase returns.
    /// </summary>
    public DataQueryResult ReportPurchaseReturns(DataQuery query)
    {
        string sql = string.Concat(ResourceStrings.GetString(-936551555),
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            ResourceStrings.GetString(-936551538),
            fieldTranslations.GetFieldAlias(DataField.OperationDate),
            ResourceStrings.GetString(-936551518),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            ResourceStrings.GetString(-936551436),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            ResourceStrings.GetString(-936551443),
            fieldTranslations.GetFieldAlias(DataField.ItemCode),
            ResourceStrings.GetString(-936551790),
            fieldTranslations.GetFieldAlias(DataField.ItemName),
            ResourceStrings.GetString(-936551726),
            dataProvider.GetReportLotSelect(query),
            ResourceStrings.GetString(-936551689),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity),
            ResourceStrings.GetString(-936572017),
            dataProvider.GetOperationPriceInColumns(query, true, false),
            ResourceStrings.GetString(-936549048),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailNote),
            ResourceStrings.GetString(-936527336),
            dataProvider.GetReportLotJoin(query),
            ResourceStrings.GetString(-936520013));
        query.SetId(DbTable.Operation, DataField.OperationId)
            .SetConstant(DataField.OperationType, OperationType.PurchaseReturn);
        return dataProvider.ExecuteDataQuery(query, sql);
    }

    /// <summary>
    /// Formats the return statement with the shared aliases and grouping and runs it with the
    /// caller's query.
    /// </summary>
    public IManageableListModel<T> GetAllReturns<T>(DataQuery query)
    {
        string sql = string.Format(ResourceStrings.GetString(-936521433),
            dataProvider.OperationMainLocationPartnerAliases,
            dataProvider.OperationMainLocationPartnerGroupBy);

        return dataProvider.ExecuteDataQuery<T>(query, sql);
    }

    /// <summary>
    /// Per-detail return report using outgoing price columns, with the constant type set to
    /// returns.
    /// </summary>
    public DataQueryResult ReportReturns(DataQuery query)
    {
        string sql = string.Concat(ResourceStrings.GetString(-936551555),
            fieldTranslations.GetFieldAlias(DataField.OperationId),
            ResourceStrings.GetString(-936551538),
            fieldTranslations.GetFieldAlias(DataField.OperationDate),
            ResourceStrings.GetString(-936551518),
            fieldTranslations.GetFieldAlias(DataField.PartnerName),
            ResourceStrings.GetString(-936551436),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            ResourceStrings.GetString(-936526997),
            fieldTranslations.GetFieldAlias(DataField.ItemCode),
            ResourceStrings.GetString(-936551790),
            fieldTranslations.GetFieldAlias(DataField.ItemName),
            ResourceStrings.GetString(-936551726),
            dataProvider.GetReportLotSelect(query),
            ResourceStrings.GetString(-936551689),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailQuantity),
            ResourceStrings.GetString(-936572017),
            dataProvider.GetOperationPriceOutColumns(query, true, false),
            ResourceStrings.GetString(-936549048),
            fieldTranslations.GetFieldAlias(DataField.OperationDetailNote),
            ResourceStrings.GetString(-936527336),
            dataProvider.GetReportLotJoin(query),
            ResourceStrings.GetString(-936521672));
        query.SetId(DbTable.Operation, DataField.OperationId)
            .SetConstant(DataField.OperationType, OperationType.Return);
        return dataProvider.ExecuteDataQuery(query, sql);
    }

    /// <summary>
    /// Turns the query's location filter into one of three fixed SQL fragments and then runs the
    /// sale-description statement with the rest of the query.
    /// </summary>
    public IManageableListModel<T> GetAllSaleDescriptions<T>(DataQuery query)
    {
        // Takes the first filter whose fields include the operation's location; any later matching
        // filter is left as it is.
        DataFilter locationFilter = query.Filters.FirstOrDefault(f => f.FilteredFields.Any(FILTER_IS_MAIN_LOCATION));
        // Values that are not an object array count as no value, the same as a missing filter.
        var locationValues = locationFilter?.Values as object[];
        string saleFilter;
        // Only the first value is read and it is unboxed as int: a missing or null value, or -1,
        // selects the first fragment, 2 the second, and any other int the third.
        if (locationValues == null || locationValues.Length == 0 || locationValues[0] == null || (int)locationValues[0] == -1)
        {
            saleFilter = ResourceStrings.GetString(-936521556);
        }
        else if ((int)locationValues[0] == 2)
        {
            saleFilter = ResourceStrings.GetString(-936521532);
        }
        else
        {
            saleFilter = ResourceStrings.GetString(-936521528);
        }
        // The filter is marked not valid once its value has been turned into saleFilter.
        if (locationFilter != null)
        {
            locationFilter.IsValid = false;
        }
        // Fragments, field names and aliases, the outgoing detail total and saleFilter are
        // concatenated in a fixed order, with the shared grouping near the end.
        string sql = ResourceStrings.GetString(-936545038) + dataProvider.OperationMainLocationPartnerAliases +
                     ResourceStrings.GetString(-936523206) + fieldTranslations.GetFieldName(DataField.RequirementDescriptionMainId) + ResourceStrings.GetString(-936546012) +
                     fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionMainId) + ResourceStrings.GetString(-936523206) + fieldTranslations.GetFieldName(DataField.RequirementDescriptionSecondaryId) + ResourceStrings.GetString(-936546012) +
                     fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionSecondaryId) + ResourceStrings.GetString(-936521477) +
                     fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionDemand) + ResourceStrings.GetString(-936545386) +
                     dataProvider.GetOperationDetailTotalOut(query) + ResourceStrings.GetString(-936545354) + fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionDemandValue) +
                     ResourceStrings.GetString(-936520870) + fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionWorkFrom) + ResourceStrings.GetString(-936520851) +
                     fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionWorkFromTime) + ResourceStrings.GetString(-936520777) +
                     fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionDeadline) + ResourceStrings.GetString(-936546007) + fieldTranslations.GetFieldAlias(DataField.RequirementDescriptionDeadlineTime) +
                     ResourceStrings.GetString(-936520756) + saleFilter + ResourceStrings.GetString(-936518394) +
                     dataProvider.OperationMainLocationPartnerGroupBy + ResourceStrings.GetString(-936518279);
        // ExecuteDataQuery gets the query after the location filter was marked not valid.
        return dataProvider.ExecuteDataQuery<T>(query, sql);
    }
    #endregion
}
#endregion
