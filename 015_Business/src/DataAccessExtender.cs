/*
 * Reads and updates booking rows of the operation table: each method builds one SQL statement with
 * string.Format, always filters on optn_type equal to the Booking operation type, and passes it
 * with a matching DbParam list to dataProvider. Column names and result aliases come from
 * fieldTranslations keyed by DataField, and dataProvider adapts names and supplies dialect
 * fragments such as day differences and tag lists. The Report methods take a DataQuery, pull out
 * date or product-group filters they handle themselves, switch those filters off, and turn their
 * values into clauses or parameters. ExecuteDataQuery then runs the statement, and some methods
 * rename columns afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.AdvancedOperations.Business.Data;

internal abstract partial class DataAccessExtender : IDataAccessExtender
{
    /// <summary>
    /// Runs every statement in this class and supplies SQL fragments for the database in use, such
    /// as group-by text, tag lists and day differences.
    /// </summary>
    private Warehouse.Data.SQL.DataProvider dataProvider;
    /// <summary>
    /// Maps each DataField to its column name and to the alias that result columns carry, so result
    /// columns line up with DataField names.
    /// </summary>
    private FieldTranslationCollection fieldTranslations;

    public abstract void OptimizeDatabaseAfterDelete();

    /// <summary>
    /// Builds a filtered booking list joined to resource, location and partner, and returns it as a
    /// lazy model of T. Each optional filter is added only when its value is present, and the same
    /// HasValue test adds the matching parameter, so placeholders and parameters stay in step. The
    /// date columns come in as bookingBeginDateCheckString and bookingEndDateCheckString and are
    /// pasted after "o.".
    /// </summary>
    public IManageableListModel<T> GetAllBookings<T>(long? resourceId, long? locationId, long? partnerId, DateTime? beginDate, DateTime? endDate, bool? openOnly, int? take, string bookingBeginDateCheckString, string bookingEndDateCheckString, string bookedResourceName)
    {
        // With openOnly true, rows pass whose booked-resource column is NULL, 5 or 4. With false,
        // rows pass only if the column is neither value, and a NULL column fails both "<>" tests,
        // so it is dropped. With null, no clause is added.
        var resourceFilter = string.Empty;
        if (openOnly == true)
            resourceFilter = string.Format("AND (o.{0} IS NULL OR o.{0} = {1} OR o.{0} = {2})", bookedResourceName, 5, 4);
        else if (openOnly != null && openOnly == false)
            resourceFilter = string.Format("AND (o.{0} <> {1} AND o.{0} <> {2})", bookedResourceName, 5, 4);

        // The provider's alias fragment {0} follows the last selected column, and its group-by
        // fragment {1} ends the inner query after all filters. The two date filters form an
        // overlap test: a booking is kept when its end is on or after @BeginDate and its begin is
        // before @EndDate. So a booking from day 3 to day 10 is kept for a range day 10 to day 12,
        // but not for a range day 1 to day 3.
        string statement =
            string.Format(
            @"SELECT{9}
            l.*
            FROM (
                SELECT
                    o.optn_no Booking_No,
                    r.rs_no Resource_No,
                    r.rs_name Resource_Name,
                    l.loc_no Location_No,
                    l.loc_name Location_Name,
                    p.part_no Partner_No,
                    p.part_code Partner_Code,
                    p.part_name Partner_Name,
                    o.optn_date BookingDate, o.optn_end_date BookingEndDate,
                    o.optn_guest_docs_no as GuestDocsNoCount,
                    o.optn_check_out as CheckOutCount
                    {0}
                FROM operation o
                JOIN resource r ON r.rs_no = o.optn_resource
                JOIN location l ON l.loc_no = o.optn_location
                LEFT JOIN partner p ON p.part_no = o.optn_partner
                WHERE o.optn_type = {2}
                {3}
                {4}
                {5}
                {6}
                {7}
                {8}
                {1}
            ) l",
            dataProvider.OperationMainLocationNoChildPartnerAliases,
            dataProvider.OperationMainLocationNoChildPartnerGroupBy,
            (int)OperationType.Booking,
            resourceId.HasValue ? "AND r.rs_no = @Resource" : string.Empty,
            locationId.HasValue ? "AND l.loc_no = @Location" : string.Empty,
            partnerId.HasValue ? "AND p.part_no = @Partner" : string.Empty,
            beginDate.HasValue ? "AND o." + bookingEndDateCheckString + " >= @BeginDate" : string.Empty,
            endDate.HasValue ? "AND o." + bookingBeginDateCheckString + " < @EndDate" : string.Empty,
            resourceFilter,
            take.HasValue ? "-- @Take " + take.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);

        // Parameters are added in the same order and under the same HasValue tests as the clauses
        // above, so a parameter exists only when its placeholder is in the text.
        var dbParams = new List<DbParam>();

        if (resourceId.HasValue)
            dbParams.Add(new DbParam("@Resource", resourceId.Value));
        if (locationId.HasValue)
            dbParams.Add(new DbParam("@Location", locationId.Value));
        if (partnerId.HasValue)
            dbParams.Add(new DbParam("@Partner", partnerId.Value));
        if (beginDate.HasValue)
            dbParams.Add(new DbParam("@BeginDate", beginDate.Value));
        if (endDate.HasValue)
            dbParams.Add(new DbParam("@EndDate", endDate.Value));

        return dataProvider.ExecuteLazyModel<T>(statement, dbParams.ToArray()
            );
    }

    /// <summary>
    /// Lists booking number, begin and end dates, booked resource, location, check-out count and
    /// the confirmed-against column for every booking, with an optional date overlap filter. Unlike
    /// GetAllBookings, the column names come from fieldTranslations and pass through
    /// AdjustSqlBeforeExecute, while the select aliases stay unadjusted.
    /// </summary>
    public LazyListModel<T> GetAllBookingUsages<T>(DateTime? beginDate, DateTime? endDate, string bookedResourceName, string bookingBeginDateCheckString, string locationTypeName, string bookingEndDateCheckString)
    {
        var dbParams = new List<DbParam>()
        {
            new DbParam("@ResourceType", locationTypeName),
            new DbParam("@Resource", bookedResourceName),
            new DbParam("@Resource2", bookingBeginDateCheckString),
            new DbParam("@Resource3", bookingEndDateCheckString)
        };

        // Keeps bookings whose end is on or after @BeginDate; with no begin date given, the clause
        // stays empty and no lower bound applies.
        string dateCheckFilter = string.Empty;
        if (beginDate.HasValue)
        {
            dbParams.Add(new DbParam("@BeginDate", beginDate.Value));
            dateCheckFilter = "AND o." + dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookingEndDate)) + " >= @BeginDate";
        }

        // Keeps bookings that start before @EndDate; together with the clause above this is the
        // same half-open overlap test used in GetAllBookings.
        string startDateFilter = string.Empty;
        if (endDate.HasValue)
        {
            dbParams.Add(new DbParam("@EndDate", endDate.Value));
            startDateFilter = "AND o." + dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookingBeginDate)) + " < @EndDate";
        }

        // The "-- @Take 50" text is a SQL line comment that ends at the line break, so the
        // database still sees "l.*" on the next line. Only code that reads the statement text can
        // act on it.
        string statement = string.Format(@"SELECT-- @Take 50
            l.* FROM (
                SELECT
                    o.optn_no {0},
                    o.{1} {2}, o.{3} {4},
                    o.{5} {6}, o.{7} {8},
                    o.optn_check_out as CheckOutCount, o.optn_confirmed_against {9}
                FROM operation o
                WHERE o.optn_type = {10} {11} {12}
            ) l",
            fieldTranslations.GetFieldAlias(DataField.BookingNo),
            dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookingBeginDate)),
            fieldTranslations.GetFieldAlias(DataField.BookingBeginDate),
            dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookingEndDate)),
            fieldTranslations.GetFieldAlias(DataField.BookingEndDate),
            dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookedResourceNo)),
            fieldTranslations.GetFieldAlias(DataField.BookedResourceNo),
            dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookingLocation)),
            fieldTranslations.GetFieldAlias(DataField.BookingLocation),
            fieldTranslations.GetFieldAlias(DataField.LocationTypeConfirmAgainstBooking),
            (int)OperationType.Booking,
            dateCheckFilter,
            startDateFilter);

        return dataProvider.ExecuteLazyModel<T>(statement, dbParams.ToArray());
    }

    /// <summary>
    /// For each mapping, the key is a booking location and the value is the resource type that
    /// bookings at that location should carry. Only bookings whose end date is today or later are
    /// loaded, and each one whose type differs gets its own UPDATE that also stamps the change date
    /// and userName. Past bookings keep their old type. An empty dictionary does nothing.
    /// </summary>
    public void UpdateBookingLocationTypeForLocation(Dictionary<long, long> mappings, string userName)
    {
        // The helper supplies the SQL text for the current update time, which is pasted into every
        // UPDATE below.
        var sqlHelper = dataProvider.GetSqlHelper();
        foreach (var mapping in mappings)
        {
            // DateTime.Today is the local date at midnight, so a booking ending earlier today
            // still counts as current.
            var allBookings = dataProvider.ExecuteArray<ObjectsContainer<long, long>>(
                "SELECT optn_no AS Value1, optn_resource_res_rs_type AS Value2 FROM operation o WHERE o." +
                    dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookingLocation)) + " = @MappingFrom " +
                        "AND o." + dataProvider.AdjustSqlBeforeExecute(fieldTranslations.GetFieldName(DataField.BookingEndDate)) + " >= @BeginDate AND o.optn_type = @OperationType",
                new DbParam("@OperationType", (int)OperationType.Booking), new DbParam("@MappingFrom", mapping.Key), new DbParam("@BeginDate", DateTime.Today));

            foreach (var item in allBookings)
            {
                // Rows that already have the target type are skipped, so running the method twice
                // with the same mappings writes nothing the second time.
                if (item.Value2 != mapping.Value)
                {
                    dataProvider.ExecuteNonQuery(
                        "UPDATE operation SET optn_changed_date = " + sqlHelper.CurrentUpdateDateTimeValue +
                        ", optn_changed_by = @UserName" +
                        ", optn_resource_res_rs_type = @ResourceType" +
                        " WHERE optn_no = @MappingPK",
                        new DbParam("@UserName", userName), new DbParam("@MappingPK", item.Value1), new DbParam("@ResourceType", mapping.Value)
                    );
                }
            }
        }
    }

    /// <summary>
    /// Returns, for each resource number in mappingFrom, the location it is linked to through
    /// location_resource, limited to locations in mappingTo. If either array is empty, it returns
    /// an empty dictionary without querying. A resource with no matching link has no entry at all.
    /// </summary>
    public Dictionary<long, long> GetLocationTypeMappings(long[] mappingFrom, long[] mappingTo)
    {
        if (mappingFrom.Length == 0 || mappingTo.Length == 0)
            return new Dictionary<long, long>();

        // The ids are joined as text for the IN lists. For example, mappingFrom {12, 15} becomes
        // "12, 15".
        string resourceIds = string.Join(", ", mappingFrom.Select(x => x.ToString()));
        string mappingIds = string.Join(", ", mappingTo.Select(x => x.ToString()));

        string sql =
            "SELECT r.rs_no Value1, IsNull(lr.loc_res_location, 0) Value2 " +
            "FROM dbo.location_resource lr, dbo.resource r " +
            "WHERE r.rs_no = lr.loc_res_res_rs " +
                "AND r.rs_no IN (" + resourceIds + ") " +
                "AND lr.loc_res_location IN (" + mappingIds + ")";

        var mappings = new Dictionary<long, long>();
        var dbRecords = dataProvider.ExecuteArray<ObjectsContainer<long, long>>(sql,
            new DbParam("@ResourceTypeResourceTypeForExtraBox", 0), new DbParam("@ResourceTypeResourceType", 0)
        );

        // When a resource is linked to several listed locations, only the first row read is kept
        // and later rows for the same resource are ignored. So the result depends on row order.
        foreach (var item in dbRecords)
        {
            long resourceType = item.Value1;
            long locType = item.Value2;
            if (!mappings.ContainsKey(resourceType))
                mappings[resourceType] = locType;
        }

        return mappings;
    }

    /// <summary>
    /// Reports bookings with their resource, location, product group, dates, status and price. The
    /// booking number is set as the row id, and the operation type is fixed to Booking on the
    /// query. After execution, three columns are renamed to the caller's display names.
    /// </summary>
    public DataQueryResult ReportBookings(DataQuery dataQuery, string userName, string containerName,
        string locTo, string locFrom, string bookingFromName, string bookedResource,
        string bookingLocationName, string locationCodeName, string productGroupName
        )
    {
        var dbParams = new List<DbParam>()
        {
            new DbParam("@UserName", userName),
            new DbParam("@Container", containerName),
            new DbParam("@LocFrom", locFrom),
            new DbParam("@LocTo", locTo),
            new DbParam("@BookingFromName", bookingFromName),
            new DbParam("@Resource", bookedResource)
        };

        // Price is rounded to 2 decimals. The LEFT JOINs keep a booking even when its resource,
        // location or product group is missing. A location type with several product-group rows
        // repeats the booking once per row.
        string statement = string.Format(@"SELECT
                o.optn_no {0},
                l.location_name {1},
                l.location_code {2},
                pg.lpg_product_group_id {4},
                o.optn_location_code {5},
                rs.rs_no {6},
                rs.rs_name {7},
                rs.rs_res_type {8},
                o.optn_begin_date {9},
                o.optn_end_date {10},
                o.optn_status {11},
                ROUND(o.optn_price, {12}) {13}
                {3}
            FROM {15}.operation o
            LEFT JOIN {15}.resource rs ON o.optn_resource = rs.rs_no
            LEFT JOIN {15}.location l ON o.optn_location = l.loc_no
            LEFT JOIN {15}.location_product_group pg ON pg.lpg_loc_loc_id = l.loc_type
            WHERE o.optn_type = {14}",
            fieldTranslations.GetFieldAlias(DataField.BookingNumber),
            fieldTranslations.GetFieldAlias(DataField.BookingLocationName),
            fieldTranslations.GetFieldAlias(DataField.LocationCode),
            dataProvider.GetAttachedTagsConcatStatement("operation", "optn_no", null, null),
            fieldTranslations.GetFieldAlias(DataField.LocationProductGroupName),
            fieldTranslations.GetFieldAlias(DataField.BookingLocationCode),
            fieldTranslations.GetFieldAlias(DataField.BookedResourceNo),
            fieldTranslations.GetFieldAlias(DataField.BookedResourceName),
            fieldTranslations.GetFieldAlias(DataField.BookingResourceType),
            fieldTranslations.GetFieldAlias(DataField.BookingBeginDate),
            fieldTranslations.GetFieldAlias(DataField.BookingEndDate),
            fieldTranslations.GetFieldAlias(DataField.BookingStatus),
            2,
            fieldTranslations.GetFieldAlias(DataField.BookingPrice),
            (int)OperationType.Booking,
            "dbo");

        dataQuery.SetId(DbTable.Operation, new[] { DataField.BookingNumber }).SetConstant(DataField.OperationType, OperationType.Booking);
        var dataQueryResult = dataProvider.ExecuteDataQuery(dataQuery, statement, dbParams.ToArray());
        // RenameColumn looks up the alias used in the SELECT above, so any change to these
        // GetFieldAlias calls must match the statement.
        dataQueryResult.RenameColumn(fieldTranslations.GetFieldAlias(DataField.BookingLocationName), bookingLocationName);
        dataQueryResult.RenameColumn(fieldTranslations.GetFieldAlias(DataField.LocationCode), locationCodeName);
        dataQueryResult.RenameColumn(fieldTranslations.GetFieldAlias(DataField.LocationProductGroupName), productGroupName);
        return dataQueryResult;
    }

    /// <summary>
    /// Reports price, paid amount and due amount per booking, each rounded to 2 decimals, for
    /// bookings not flagged as deleted whose location code equals containerName.
    /// </summary>
    public DataQueryResult ReportBookingDueAmounts(DataQuery dataQuery, string userName, string containerName)
    {
        var dbParams = new List<DbParam>()
        {
            new DbParam("@UserName", userName),
            new DbParam("@Container", containerName)
        };

        // The condition on l.location_code sits in WHERE, so bookings without a location are
        // dropped even though location is LEFT JOINed.
        string statement = string.Format(@"SELECT
                o.optn_no {0},
                l.location_code {1},
                o.optn_begin_date {2},
                o.optn_end_date {3},
                ROUND(o.optn_price, {4}) {5},
                ROUND(o.optn_paid_amount, {6}) {7},
                ROUND(o.optn_due_amount, {8}) {9}
            FROM {11}.operation o
            LEFT JOIN {11}.location l ON o.optn_location = l.loc_no
            WHERE o.optn_deletion_flag = 0 AND o.optn_type = {10} AND l.location_code = @Container",
            fieldTranslations.GetFieldAlias(DataField.BookingNumber),
            fieldTranslations.GetFieldAlias(DataField.BookingLocationCode),
            fieldTranslations.GetFieldAlias(DataField.BookingBeginDate),
            fieldTranslations.GetFieldAlias(DataField.BookingEndDate),
            2,
            fieldTranslations.GetFieldAlias(DataField.BookingPrice),
            2,
            fieldTranslations.GetFieldAlias(DataField.BookingPaidAmount),
            2,
            fieldTranslations.GetFieldAlias(DataField.BookingDueAmount),
            (int)OperationType.Booking,
            "dbo");

        dataQuery.SetId(DbTable.Operation, new[] { DataField.BookingNumber }).SetConstant(DataField.OperationType, OperationType.Booking);
        return dataProvider.ExecuteDataQuery(dataQuery, statement, dbParams.ToArray());
    }

    /// <summary>
    /// Lists resources of the container location with rs_type 1 that have no live booking
    /// overlapping the requested period. The period comes from a BookingCalculatedStatus filter,
    /// and the location types come from a product-group filter or else from locationTypesIds. Both
    /// filters are read here and then switched off, so the query does not apply them again.
    /// </summary>
    public DataQueryResult ReportBookableLocations(DataQuery dataQuery, bool usesBookingDates, List<long> locationTypesIds, string userName,
        string containerName, string statusName, string productName, string locTypeName,
        string allowHousekeepingName)
    {
        DateTime? dateFrom = null;
        DateTime? dateTo = null;
        List<long> foundLocTypeIds = null;
        // Set when the product-group names match no location type, so no resource is returned.
        bool noLocTypeFound = false;
        // Only valid filters are visited. When several filters match the same field, the last one
        // read decides the dates or the location types.
        foreach (var filterChanges in dataQuery.Filters.Where(x => x.IsValid))
        {
            if (filterChanges.FilteredFields.Any(x => x == DataField.BookingCalculatedStatus))
            {
                // The filter's Values is taken as an object array whose first two items are the
                // from and to dates. Either item may be null, leaving that side of the period
                // open.
                dateFrom = (DateTime?)((object[])filterChanges.Values)[0];
                dateTo = (DateTime?)((object[])filterChanges.Values)[1];
                filterChanges.IsValid = false;
            }
            else if (filterChanges.FilteredFields.Any(x => x == DataField.LocationProductGroupName))
            {
                if (((object[])filterChanges.Values)[0] != null)
                {
                    // The text is split on ';', and each part is trimmed of spaces and double
                    // quotes. For example, "\"Sea\"; Garden;" gives Sea and Garden, bound as
                    // @ProductGroup0 and @ProductGroup1.
                    var locationProductGroupNames = ((object[])filterChanges.Values)[0].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().Trim('"')).ToArray();
                    var locTypesParams = locationProductGroupNames.Select((x, i) => new DbParam("@ProductGroup" + i.ToString(CultureInfo.InvariantCulture), x)).ToArray();
                    var filterString = string.Join(", ", locationProductGroupNames.Select((x, i) => "@ProductGroup" + i.ToString(CultureInfo.InvariantCulture)));
                    foundLocTypeIds = dataProvider.ExecuteList<long>(string.Format(@"
                        SELECT DISTINCT l.loc_type
                        FROM location l
                        WHERE l.loc_type IN (
                            SELECT lpg_loc_loc_id 
                            FROM location_product_group 
                            WHERE lpg_product_group_id IN ({0})
                        )", filterString), locTypesParams);
                    noLocTypeFound = foundLocTypeIds.Count == 0;
                }
                else
                {
                    foundLocTypeIds = new List<long>();
                }
                filterChanges.IsValid = false;
            }
        }

        var dbParams = new List<DbParam>()
        {
            new DbParam("@OperationType", (int)OperationType.Booking),
            new DbParam("@UserName", userName),
            new DbParam("@Container", containerName),
            new DbParam("@Status", statusName),
            new DbParam("@StartZero", 0),
            new DbParam("@EqualTrue", 1),
            new DbParam("@EqualFalse", 0),
            new DbParam("@OpenNormal", 4),
            new DbParam("@OutOfOrder", 5),
        };

        if (dateFrom != null)
        {
            // With usesBookingDates, the from date is cut to midnight, so the whole first day
            // counts. Otherwise the exact time is used.
            dbParams.Add(new DbParam("@BeginDate", usesBookingDates ? dateFrom.Value.Date : dateFrom.Value));
        }
        if (dateTo != null)
        {
            // With usesBookingDates, the end becomes midnight of the next day, which makes the
            // period inclusive of the last day. A to date of day D at 15:30 becomes the start of
            // day D+1, so bookings starting any time on day D still block the resource.
            dbParams.Add(new DbParam("@EndDate", usesBookingDates ? dateTo.Value.Date.AddDays(1) : dateTo.Value));
        }

        // An empty list is kept as an empty list, and then no rs_res_type clause is added. Because
        // of this, a product-group filter with a null value does not narrow the result at all,
        // while names that match no location type leave no resource.
        if (foundLocTypeIds == null)
            foundLocTypeIds = locationTypesIds;

        // Each type id gets its own parameter. For example, ids {7, 9} give "@LocType0, @LocType1"
        // and the clause "AND r.rs_res_type IN (@LocType0, @LocType1)".
        var parameteNames = new StringBuilder();
        if (foundLocTypeIds != null)
        {
            var counter = 0;
            foreach (var foundLocTypeId in foundLocTypeIds)
            {
                if (counter > 0)
                    parameteNames.Append(", ");
                var paramName = counter.ToString(CultureInfo.InvariantCulture);
                parameteNames.AppendFormat("@LocType{0}", paramName);
                dbParams.Add(new DbParam("@LocType" + paramName, foundLocTypeId));
                counter++;
            }
        }
        // A resource is left out when a non-deleted booking with status @OpenNormal or @OutOfOrder
        // overlaps the period. The test uses a strict end > @BeginDate, so a booking ending
        // exactly at the period start does not block it. The replace markers are SQL comments
        // closed by "\r\n", so the clause on the next line stays active.
        string statement = string.Format(@"SELECT
            r.rs_no ResourceNo,
            r.rs_name {0},
            l.location_code {1},
            pg.lpg_product_group_id {2}
            {8}
            FROM resource r
            JOIN location l ON r.rs_res_rs = l.loc_no
            LEFT JOIN location_product_group pg ON pg.lpg_loc_loc_id = l.loc_type
            WHERE r.rs_type = @EqualTrue
            AND l.location_code = @Container
            {3}
            AND NOT EXISTS (
                SELECT 1
                FROM operation o
                WHERE o.optn_resource = r.rs_no
                AND o.optn_type = @OperationType
                AND o.optn_deletion_flag = @StartZero
                AND o.optn_status IN (@OpenNormal, @OutOfOrder)
                {6}
                {4}
                {7}
                {5}
            )",
            fieldTranslations.GetFieldAlias(DataField.BookingLocationName),
            fieldTranslations.GetFieldAlias(DataField.LocationCode),
            fieldTranslations.GetFieldAlias(DataField.LocationProductGroupName),
            parameteNames.Length > 0 ? string.Format("AND r.rs_res_type IN ({0})", parameteNames) : noLocTypeFound ? "AND 1 = 0" : string.Empty,
            dateFrom != null ? "AND o.optn_end_date > @BeginDate" : string.Empty,
            dateTo != null ? "AND o.optn_begin_date < @EndDate" : string.Empty,
            dateFrom != null ? "--FILTER_FROM_REPLACEABLE\r\n" : string.Empty,
            dateTo != null ? "--FILTER_TO_REPLACEABLE\r\n" : string.Empty,
            dataProvider.GetAttachedTagsConcatStatement("operation", "optn_no", null, null));

        // The three translated aliases are renamed to the caller's names after execution. The
        // SELECT aliases and these RenameColumn lookups must stay identical.
        var dataQueryResult = dataProvider.ExecuteDataQuery(dataQuery, statement, dbParams.ToArray());
        dataQueryResult.RenameColumn(fieldTranslations.GetFieldAlias(DataField.BookingLocationName), productName);
        dataQueryResult.RenameColumn(fieldTranslations.GetFieldAlias(DataField.LocationCode), locTypeName);
        dataQueryResult.RenameColumn(fieldTranslations.GetFieldAlias(DataField.LocationProductGroupName), allowHousekeepingName);
        return dataQueryResult;
    }

    /// <summary>
    /// Reports nights and guest nights per booking. When a ProductDate filter is present, each
    /// booking's stay is clipped to that window before counting. The filter is read here and
    /// switched off.
    /// </summary>
    public DataQueryResult ReportBookedGuestsSummary(DataQuery dataQuery, string userName, string containerName,
        string bookingBeginDateCheckString, string bookingEndDateCheckString,
        string bookingLocationName, string bookedCountField)
    {
        // Only the first valid ProductDate filter is used; any later one is left as it is.
        var productDateFilter = dataQuery.Filters.FirstOrDefault(x => x.IsValid && x.FilteredFields.Any(y => y == DataField.ProductDate));
        DateTime? productDateFrom = null;
        DateTime? productDateTo = null;

        if (productDateFilter != null)
        {
            productDateFrom = (DateTime?)((object[])productDateFilter.Values)[0];
            productDateTo = (DateTime?)((object[])productDateFilter.Values)[1];
            productDateFilter.IsValid = false;

            // When the product-date filter does not show its columns, hidden begin and end date
            // filters are added to the query.
            if (!productDateFilter.ShowColumns)
            {
                dataQuery.Filters.Add(new DataFilter(DataField.BookingBeginDate) { ShowColumns = false });
                dataQuery.Filters.Add(new DataFilter(DataField.BookingEndDate) { ShowColumns = false });
            }
        }

        var dbParams = new List<DbParam>()
        {
            new DbParam("@OperationType", (int)OperationType.Booking),
            new DbParam("@UserName", userName),
            new DbParam("@Container", containerName),
            new DbParam("@Resource2", bookingBeginDateCheckString),
            new DbParam("@Resource3", bookingEndDateCheckString),
            new DbParam("@ResourceType", bookingLocationName),
            new DbParam("@Location", bookedCountField)
        };

        var productDateFilterStatement = new StringBuilder();
        string productDateStart;
        // The clipped start is the later of the booking begin and @ProductDate, which is the from
        // day at midnight.
        if (productDateFrom != null)
        {
            dbParams.Add(new DbParam("@ProductDate", productDateFrom.Value.Date));
            productDateFilterStatement.Append("--FilterDateStartReplace\r\n");
            productDateStart = "CASE WHEN o.optn_begin_date > @ProductDate THEN o.optn_begin_date ELSE @ProductDate END";
        }
        else
        {
            productDateStart = "o.optn_begin_date";
        }

        string productDateEnd;
        // @ProductDate1 is the day after the to date, so the window includes the whole last day.
        // The clipped end is the earlier of the booking end and that bound.
        if (productDateTo != null)
        {
            dbParams.Add(new DbParam("@ProductDate1", productDateTo.Value.Date.AddDays(1)));
            productDateFilterStatement.Append("--FilterDateEndReplace");
            productDateEnd = "CASE WHEN o.optn_end_date < @ProductDate1 THEN o.optn_end_date ELSE @ProductDate1 END";
        }
        else
        {
            productDateEnd = "o.optn_end_date";
        }
        // The same GetDaysDiff fragment appears twice: once as nights, and once in brackets
        // multiplied by adults plus children as guest nights. For a booking from day 3 to day 10
        // and a window from day 5 to day 7, the span runs from day 5 to day 8. A diff of 3 with 2
        // adults and 1 child gives 9 guest nights. The date markers are appended as the final
        // text.
        string statement = string.Format(@"SELECT
            o.optn_no {0},
            o.optn_begin_date {1},
            o.optn_end_date {2},
            rs.rs_name {3},
            rs.rs_res_type {4},
            l2.location_name {5},
            o.optn_virtual_type {6},
            {7} {8},
            ({7}) * (o.optn_guest_count_adult + o.optn_guest_count_child) {9}
            FROM operation o
            JOIN resource rs ON rs.rs_no = o.optn_resource
            LEFT JOIN location l2 ON l2.loc_no = o.optn_location_from
            WHERE o.optn_deletion_flag = 0 
            AND o.optn_type = @OperationType
            {10}",
            fieldTranslations.GetFieldAlias(DataField.BookingNumber),
            fieldTranslations.GetFieldAlias(DataField.BookingBeginDate),
            fieldTranslations.GetFieldAlias(DataField.BookingEndDate),
            fieldTranslations.GetFieldAlias(DataField.BookedResourceName),
            fieldTranslations.GetFieldAlias(DataField.BookingResourceType),
            fieldTranslations.GetFieldAlias(DataField.BookingLocationFrom),
            fieldTranslations.GetFieldAlias(DataField.BookingResourceVirtualType),
            dataProvider.GetDaysDiff(productDateStart, productDateEnd),
            fieldTranslations.GetFieldAlias(DataField.BookingNights),
            fieldTranslations.GetFieldAlias(DataField.BookingGuestNights),
            productDateFilterStatement);

        return dataProvider.ExecuteDataQuery(dataQuery, statement, dbParams.ToArray());
    }

    /// <summary>
    /// Lists booked guests per booking with origin location, location, order name, product and
    /// type, dates and clipped nights. The ProductDate handling and the night clipping match
    /// ReportBookedGuestsSummary. Rows are sorted by location code, then origin location name, then
    /// resource type.
    /// </summary>
    public DataQueryResult ReportBookedGuestsDetails(DataQuery dataQuery, string userName, string containerName,
        string bookingBeginDateCheckString, string bookingEndDateCheckString,
        string bookingLocationName, string locationFromName, string resourceName, string bookedCountField)
    {
        // Only the first valid ProductDate filter is read. It is switched off below after its two
        // dates are taken.
        var productDateFilter = dataQuery.Filters.FirstOrDefault(x => x.IsValid && x.FilteredFields.Any(y => y == DataField.ProductDate));
        DateTime? productDateFrom = null;
        DateTime? productDateTo = null;

        if (productDateFilter != null)
        {
            productDateFrom = (DateTime?)((object[])productDateFilter.Values)[0];
            productDateTo = (DateTime?)((object[])productDateFilter.Values)[1];
            productDateFilter.IsValid = false;

            if (!productDateFilter.ShowColumns)
            {
                dataQuery.Filters.Add(new DataFilter(DataField.BookingBeginDate) { ShowColumns = false });
                dataQuery.Filters.Add(new DataFilter(DataField.BookingEndDate) { ShowColumns = false });
            }
        }

        var dbParams = new List<DbParam>()
        {
            new DbParam("@OperationType", (int)OperationType.Booking),
            new DbParam("@UserName", userName),
            new DbParam("@Container", containerName),
            new DbParam("@Resource2", bookingBeginDateCheckString),
            new DbParam("@Resource3", bookingEndDateCheckString),
            new DbParam("@ResourceType", bookingLocationName),
            new DbParam("@Location", locationFromName),
            new DbParam("@Location2", resourceName),
            new DbParam("@Resource", bookedCountField)
        };

        var productDateFilterStatement = new StringBuilder();

        string productDateStart;
        if (productDateFrom != null)
        {
            dbParams.Add(new DbParam("@ProductDate", productDateFrom.Value.Date));
            productDateFilterStatement.Append("--FilterDateStartReplace\r\n");
            productDateStart = "CASE WHEN o.optn_begin_date > @ProductDate THEN o.optn_begin_date ELSE @ProductDate END";
        }
        else
        {
            productDateStart = "o.optn_begin_date";
        }

        string productDateEnd;
        if (productDateTo != null)
        {
            // As in the summary report, the to date is moved to the next midnight, so nights on
            // the last day are counted.
            dbParams.Add(new DbParam("@ProductDate1", productDateTo.Value.Date.AddDays(1)));
            productDateFilterStatement.Append("--FilterDateEndReplace");
            productDateEnd = "CASE WHEN o.optn_end_date < @ProductDate1 THEN o.optn_end_date ELSE @ProductDate1 END";
        }
        else
        {
            productDateEnd = "o.optn_end_date";
        }
        // The inner join to location_type drops bookings whose resource type has no location_type
        // row. The LEFT JOIN to the order registration details repeats a booking once per matching
        // row. The marker {14} sits on its own line before FROM, so as a comment it does not
        // affect the select list.
        string statement = string.Format(@"SELECT
            o.optn_no {0}
            , o.optn_guest_name {1}
            , o.optn_guest_count_adult + o.optn_guest_count_child {2}
            , l2.location_name {3}
            , l.location_code {4}
            , ro.optn_name {5}
            , o.optn_virtual_type {6}
            , lt.lot_product {7}
            , lt.lot_type {8}
            , l.location_name {9}
            , o.optn_begin_date {10}
            , o.optn_end_date {11}
            , {12} {13}
            {14}
            FROM operation o
            JOIN resource rs ON rs.rs_no = o.optn_resource
            JOIN location_type lt ON lt.lot_type = rs.rs_res_type
            LEFT JOIN location l ON o.optn_location = l.loc_no
            LEFT JOIN location l2 ON l2.loc_no = o.optn_location_from
            LEFT JOIN xx_order_registration_details ro ON ro.reservation = o.optn_no
            WHERE o.optn_deletion_flag = 0 
            AND o.optn_type = @OperationType
            ORDER BY l.location_code, l2.location_name, rs.rs_type",
            fieldTranslations.GetFieldAlias(DataField.BookingNumber),
            fieldTranslations.GetFieldAlias(DataField.PartnerNameOrGuestName),
            fieldTranslations.GetFieldAlias(DataField.BookingGuestCount),
            fieldTranslations.GetFieldAlias(DataField.BookingLocationFrom),
            fieldTranslations.GetFieldAlias(DataField.LocationName),
            fieldTranslations.GetFieldAlias(DataField.BookingOrderName),
            fieldTranslations.GetFieldAlias(DataField.BookingResourceVirtualType),
            fieldTranslations.GetFieldAlias(DataField.LocationProductName),
            fieldTranslations.GetFieldAlias(DataField.ResourceTypeName),
            fieldTranslations.GetFieldAlias(DataField.BookingLocationName),
            fieldTranslations.GetFieldAlias(DataField.BookingBeginDate),
            fieldTranslations.GetFieldAlias(DataField.BookingEndDate),
            dataProvider.GetDaysDiff(productDateStart, productDateEnd),
            fieldTranslations.GetFieldAlias(DataField.BookingNights),
            productDateFilterStatement);

        return dataProvider.ExecuteDataQuery(dataQuery, statement, dbParams.ToArray());
    }
}
