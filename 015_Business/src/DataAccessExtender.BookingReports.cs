/*
 * Runs booking reports and two list queries as members of a partial data-access class. Most report
 * methods follow one path. They read custom filters from the DataQuery and switch those filters
 * off once consumed. They fill a SQL template from ResourceStrings by string.Format, using field
 * aliases from fieldTranslations and dialect fragments from dataProvider. They run it through
 * dataProvider.ExecuteDataQuery with a parameter list and rename result columns to the names
 * callers expect. The caller's DataQuery is changed in place: filters are invalidated, and filters
 * or translated column indexes may be added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.Model;

internal abstract partial class DataAccessExtender : IDataAccessExtender
{
        /// <summary>
        /// Builds the booked-guests report. An optional custom "daterange" filter supplies from/to
        /// dates that turn into extra SQL conditions. Every string argument is bound as a named
        /// parameter, and several aliased columns are renamed before the result is returned.
        /// </summary>
        public DataQueryResult ReportBookedGuestsESTI(DataQuery dataQuery, string operationsTable, string operationName, string locationName, string bookingName, string bookingId, string partnerCountry, string partnerEMIRateCode, string partnerEMIRateDescription, string partnerEMIOccupationError, string partnerDocumentType, string partnerDocumentId, string partnerDocumentExpiry)
        {
                DateTime? fromDate = null;
                DateTime? toDate = null;

                // Only the first valid custom filter with id "daterange" is used; any further ones
                // are left untouched.
                DataFilter filter = dataQuery.Filters.FirstOrDefault(f => f.IsValid && f.Type == "custom" && f.Id == "daterange");
                if (filter != null)
                {
                        // Values must hold at least two entries; each is unboxed to DateTime?, so
                        // a null entry leaves that side of the range open and a non-DateTime value
                        // throws InvalidCastException.
                        fromDate = (DateTime?)filter.Values[0];
                        toDate = (DateTime?)filter.Values[1];

                        // The filter is switched off after its two values are read; the dates then
                        // reach the statement only through localOperationFilters.
                        filter.IsValid = false;

                        // When the range filter hides its columns, two hidden filters on the
                        // location-operation arrival and departure fields are appended to the
                        // caller's dataQuery.Filters.
                        if (!filter.ShowColumns)
                        {
                                dataQuery.Filters.Add(new DataFilter(DataField.LocationOperationArrivalDate) { ShowColumns = false });
                                dataQuery.Filters.Add(new DataFilter(DataField.LocationOperationDepartureDate) { ShowColumns = false });
                        }
                }

                // The first two entries bind fixed numbers; the rest map the caller's text
                // arguments one to one onto parameter names held in ResourceStrings.
                List<DbParam> queryParameters = new List<DbParam>()
                {
                        new DbParam(ResourceStrings.GetString(-936568820), 104),
                        new DbParam("reservationStatusId", 2),
                        new DbParam(ResourceStrings.GetString(-936566104), operationName),
                        new DbParam(ResourceStrings.GetString(-936566080), locationName),
                        new DbParam(ResourceStrings.GetString(-936564430), partnerCountry),
                        new DbParam(ResourceStrings.GetString(-936564437), partnerDocumentExpiry),
                        new DbParam(ResourceStrings.GetString(-936559354), bookingName),
                        new DbParam(ResourceStrings.GetString(-936559684), bookingId),
                        new DbParam(ResourceStrings.GetString(-936559303), partnerEMIRateCode),
                        new DbParam(ResourceStrings.GetString(-936558925), partnerEMIRateDescription),
                        new DbParam(ResourceStrings.GetString(-936558884), partnerEMIOccupationError),
                        new DbParam(ResourceStrings.GetString(-936558864), partnerDocumentType),
                        new DbParam(ResourceStrings.GetString(-936558870), partnerDocumentId)
                };

                // Each present bound appends one AND clause. With neither date the builder stays
                // empty and formats as an empty string into the template's last placeholder, {23}.
                StringBuilder localOperationFilters = new StringBuilder();
                if (fromDate.HasValue)
                {
                        // The from date is cut to midnight, and the clause keeps rows whose
                        // booking arrival falls in the half-open span from LO arrival up to, not
                        // including, LO departure.
                        queryParameters.Add(new DbParam(ResourceStrings.GetString(-936566137), fromDate.Value.Date));
                        localOperationFilters.Append("AND (@LOBookingArrivalDate >= @LOArrivalDate AND @LOBookingArrivalDate < @LODepartureDate) ");
                }

                if (toDate.HasValue)
                {
                        // The to date moves to midnight of the following day so the whole last day
                        // counts: a to date of the 5th at 14:00 becomes the 6th at 00:00. The
                        // clause accepts departures after LO arrival up to and including LO
                        // departure.
                        queryParameters.Add(new DbParam(ResourceStrings.GetString(-936566136), toDate.Value.Date.AddDays(1)));
                        localOperationFilters.Append("AND (@DPTBookingDepartureDate > @LOArrivalDate AND @DPTBookingDepartureDate <= @LODepartureDate) ");
                }

                // The 24 arguments fill placeholders {0} to {23} in order, so inserting one shifts
                // every later placeholder. The two identical GetDaysDiff expressions fill {19} and
                // {20} separately.
                string queryStatement = string.Format(ResourceStrings.GetString(-936559657), operationsTable,
                        fieldTranslations.GetFieldAlias(DbField.BookingId),
                        dataProvider.GetConcatStatement(new[] { "COALESCE(O.OperationOfficialName, O.OperationName)", "' - '", ResourceStrings.GetString(-936556984) }),
                        fieldTranslations.GetFieldAlias(DbField.BookingFullName),
                        fieldTranslations.GetFieldAlias(DbField.LocationName),
                        fieldTranslations.GetFieldAlias(DbField.PartnerCountryId),
                        fieldTranslations.GetFieldAlias(DbField.RoomName),
                        fieldTranslations.GetFieldAlias(DbField.PartnerName),
                        fieldTranslations.GetFieldAlias(DbField.PartnerEMIOccupationRate),
                        fieldTranslations.GetFieldAlias(DbField.PartnerDocumentType),
                        fieldTranslations.GetFieldAlias(DbField.PartnerDocumentId),
                        fieldTranslations.GetFieldAlias(DbField.RoomRateName),
                        fieldTranslations.GetFieldAlias(DbField.RoomType),
                        fieldTranslations.GetFieldAlias(DbField.PartnerDocumentExpiry),
                        fieldTranslations.GetFieldAlias(DbField.PartnerGroupName),
                        fieldTranslations.GetFieldAlias(DbField.OperationId),
                        fieldTranslations.GetFieldAlias(DbField.LocationOperationArrivalDate),
                        fieldTranslations.GetFieldAlias(DbField.LocationOperationDepartureDate),
                        fieldTranslations.GetFieldAlias(DbField.PartnerEMIRateCode),
                        dataProvider.GetDaysDiff("DATE_FORMAT(LO.OperationPeriodFinish, '%Y-%m-%d 00:00:00')", "DATE_FORMAT(LO.OperationPeriodStart, '%Y-%m-%d 00:00:00')"),
                        dataProvider.GetDaysDiff("DATE_FORMAT(LO.OperationPeriodFinish, '%Y-%m-%d 00:00:00')", "DATE_FORMAT(LO.OperationPeriodStart, '%Y-%m-%d 00:00:00')"),
                        fieldTranslations.GetFieldAlias(DbField.LocationOperationArrivalDateOnly),
                        fieldTranslations.GetFieldAlias(DbField.TagFullName),
                        localOperationFilters);


                // Each RenameColumn uses the same GetFieldAlias value that went into the SQL, so
                // an alias change in fieldTranslations is picked up on both sides.
                DataQueryResult result = dataProvider.ExecuteDataQuery(dataQuery, queryStatement, queryParameters.ToArray());
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.BookingId), "operationNameWithId");
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.RoomName), "accomodationName");
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.PartnerName), "partnerName");
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.PartnerEMIOccupationRate), "rateCode");
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.PartnerGroupName), "guestGroupType");
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.PartnerEMIRateCode), "tariffCode");
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.LocationOperationArrivalDateOnly), "rentalDate");
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.TagFullName), "locationTags");

                return result;
        }

        /// <summary>
        /// Builds the housekeeping report limited to a set of main locations. A custom
        /// "subgroupfilter" replaces locationIds with the ids of locations in the named subgroups,
        /// and three result columns are renamed to caller-supplied names.
        /// </summary>
        public DataQueryResult ReportHousekeeping(DataQuery dataQuery, List<long> locationIds, string partnerLocationName, string operationName, string bookingName, string bookingId, string operationIdColumnName, string arrivalDateColumnName, string partnerLocationColumnName)
        {
                List<long> overriddenLocationIds = null;
                // The break below means only the first matching filter is processed.
                foreach (DataFilter filter in dataQuery.Filters.Where(f => f.IsValid && f.Type == "custom" && f.Id == "subgroupfilter"))
                {
                        // A null first value yields an empty id list. An empty list adds no
                        // location clause later, so the report is then unrestricted, and
                        // locationIds is ignored as well.
                        if (filter.Values[0] != null)
                        {
                                // The text is split on ';' with empty entries dropped, then each
                                // piece is trimmed of spaces and then of double quotes: "\"A\";
                                // B;" gives A and B.
                                string[] subgroupsnames = filter.Values[0].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select<string, string>(s => s.Trim().Trim('"')).ToArray<string>();
                                // Each name gets its own parameter, subgroup0, subgroup1 and so
                                // on. The IN list is built from the matching placeholders,
                                // "@subgroup0,@subgroup1", so the names are bound as values.
                                DbParam[] parameters = subgroupsnames.Select((value, index) => new DbParam("subgroup" + index, value)).ToArray<DbParam>();
                                string unions = string.Join(",", subgroupsnames.Select((value, index) => "@subgroup" + index));

                                string statement = @"
				SELECT l.LocationId FROM Locations l
				JOIN LocationSubGroups LSG on ( l.LocationSubGroupId = LSG.LocationSubGroupId AND LSG.RowStatus = 0)
				WHERE LSG.LocationSubGroupName IN ({0})";

                                // The ids found replace the caller's locationIds outright; they
                                // are not intersected with them.
                                overriddenLocationIds = dataProvider.ExecuteList<long>(string.Format(statement, unions), parameters);
                        }
                        else
                                overriddenLocationIds = new List<long>();

                        // Switched off after use so the same filter is not applied again as an
                        // ordinary filter by ExecuteDataQuery.
                        filter.IsValid = false;
                        break;
                }


                // Without a subgroup filter the caller's list is used. It may be null, and then no
                // location clause is built.
                if (overriddenLocationIds == null)
                        overriddenLocationIds = locationIds;

                // The first five entries bind caller text under names from ResourceStrings; the
                // last four bind fixed numbers under literal names.
                List<DbParam> queryParameters = new List<DbParam>()
                {
                        new DbParam(ResourceStrings.GetString(-936568820), 104),
                        new DbParam(ResourceStrings.GetString(-936566104), operationName),
                        new DbParam(ResourceStrings.GetString(-936566080), bookingName),
                        new DbParam(ResourceStrings.GetString(-936566093), bookingId),
                        new DbParam(ResourceStrings.GetString(-936558281), partnerLocationName),
                        new DbParam("cancelledReservationStatus", 0),
                        new DbParam("active",1),
                        new DbParam("deleted", 0),
                        new DbParam("siteName", 0)
                };

                // Builds an OR chain over the ids. For two ids the finished text is " AND (
                // LO.OperationMainLocationId = @locationid0 OR  LO.OperationMainLocationId =
                // @locationid1)", with one parameter per id named "@locationid" plus its index.
                StringBuilder restrictedLocationFilter = new StringBuilder();
                if (overriddenLocationIds != null)
                {
                        int restrictedLocationIndex = 0;
                        foreach (long restrictedLocationId in overriddenLocationIds)
                        {
                                if (restrictedLocationFilter.Length > 0)
                                        restrictedLocationFilter.Append(" OR ");

                                // The index is formatted with the invariant culture so the
                                // parameter names never depend on the thread's locale.
                                string restrictedLocationParamName = restrictedLocationIndex.ToString(CultureInfo.InvariantCulture);
                                restrictedLocationFilter.AppendFormat(" LO.OperationMainLocationId = @locationid{0}", restrictedLocationParamName);

                                queryParameters.Add(new DbParam("@locationid" + restrictedLocationParamName, restrictedLocationId));
                                restrictedLocationIndex++;
                        }
                }
                // The AND wrapper is added only when at least one id was written. A null or empty
                // list leaves {14} empty and the query is not limited by location.
                if (restrictedLocationFilter.Length > 0)
                {
                        restrictedLocationFilter.Insert(0, " AND (");
                        restrictedLocationFilter.Append(')');
                }

                SqlHelper sqlHelper = dataProvider.GetSqlHelper();
                // The 15 arguments fill {0} to {14}. In the housekeeping note field expression,
                // "@note" is replaced with "housekeepingnote", so the expression no longer refers
                // to @note, which is not among the parameters bound here. The current-update
                // timestamp expression fills three placeholders.
                string queryStatement = string.Format(ResourceStrings.GetString(-936558269),
                        fieldTranslations.GetFieldAlias(DbField.OperationId),
                        fieldTranslations.GetFieldAlias(DbField.BookingArrivalDate),
                        dataProvider.GetAttachedTagsConcatStatement(ResourceStrings.GetString(-936561384), ResourceStrings.GetString(-936561394), null, null),
                        fieldTranslations.GetFieldAlias(DbField.PartnerLocationName),
                        fieldTranslations.GetFieldAlias(DbField.OperationOfficialName),
                        fieldTranslations.GetFieldAlias(DbField.BookingProcessingStatus),
                        fieldTranslations.GetFieldAlias(DbField.LocationOperationArrivalDate),
                        fieldTranslations.GetFieldAlias(DbField.LocationOperationDepartureDate),
                        fieldTranslations.GetFieldAlias(DbField.BookingTags),
                        fieldTranslations.GetFieldName(DbField.HousekeepingNoteText).Replace("@note", "housekeepingnote"),
                        fieldTranslations.GetFieldAlias(DbField.HousekeepingNoteText),
                        sqlHelper.CurrentUpdateDateTimeValue,
                        sqlHelper.CurrentUpdateDateTimeValue,
                        sqlHelper.CurrentUpdateDateTimeValue,
                        restrictedLocationFilter);

                DataQueryResult result = dataProvider.ExecuteDataQuery(dataQuery, queryStatement, queryParameters.ToArray());
                // Callers choose the final names for the operation id, arrival date and partner
                // location columns.
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.OperationId), operationIdColumnName);
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.BookingArrivalDate), arrivalDateColumnName);
                result.RenameColumn(fieldTranslations.GetFieldAlias(DbField.PartnerLocationName), partnerLocationColumnName);

                return result;
        }


        /// <summary>
        /// Builds the occupancy report per day or, when monthly, per month. It adds a dynamic pair
        /// of columns for each selected location subgroup: one set for location counts and one for
        /// booking counts. Each dynamic column index is recorded in dataQuery.TranslatedColumns and
        /// relabelled after execution.
        /// </summary>
        public DataQueryResult ReportBookingOccupancy(DataQuery dataQuery, string bookingId, string operationName, string bookingName, string locationName, long[] ignoredLocationsGroupIds, bool monthly)
        {
                DateTime? fromDate = null;
                DateTime? toDate = null;
                List<ObjectsContainer<long, string>> selectedLocationSubGroups = null;
                // There is no break, so a later matching filter overwrites values read from an
                // earlier one. A filter touching both fields is treated as a date filter only,
                // because of the else-if.
                foreach (DataFilter filter in dataQuery.Filters.Where(f => f.IsValid && f.Type == "custom"))
                {
                        if (filter.FilteredFields.Any(ff => ff == DbField.BookingArrivalDate))
                        {
                                fromDate = (DateTime?)filter.Values[0];
                                toDate = (DateTime?)filter.Values[1];
                                filter.IsValid = false;
                        }
                        else if (filter.FilteredFields.Any(ff => ff == DbField.LocationSubGroupName))
                        {
                                // A null first value leaves selectedLocationSubGroups null, so the
                                // fallback query below loads all subgroups; the filter is still
                                // switched off.
                                if (filter.Values[0] != null)
                                {
                                        // The text is split and trimmed the same way as in
                                        // ReportHousekeeping; each name is bound as name0, name1
                                        // and so on.
                                        string[] names = filter.Values[0].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim().Trim('"')).ToArray();

                                        DbParam[] parameters = names.Select((v, i) => new DbParam("name" + i.ToString(CultureInfo.InvariantCulture), v)).ToArray();
                                        string unions = string.Join(",", names.Select((v, i) => "@name" + i));

                                        // The self-join on name returns one (id, name) pair for
                                        // each active subgroup that shares a selected name. Value1
                                        // is the id of the joined row, so one name can yield
                                        // several pairs.
                                        selectedLocationSubGroups = dataProvider.ExecuteList<ObjectsContainer<long, string>>(@"
				SELECT l.LocationSubGroupId, LSG.LocationSubGroupName FROM LocationSubGroups LSG
				JOIN LocationSubGroups l ON ( l.LocationSubGroupName = LSG.LocationSubGroupName AND l.RowStatus = 0 ) WHERE LSG.LocationSubGroupName IN (" + unions + ") AND LSG.RowStatus = 0 AND LSG.LocationSubGroupRowTableId = 1015", parameters);

                                        // Drops pairs whose id appears in
                                        // ignoredLocationsGroupIds. The array must not be null
                                        // here or in the fallback query, since Array.IndexOf and
                                        // Length are called on it.
                                        selectedLocationSubGroups.RemoveAll(o => Array.IndexOf(ignoredLocationsGroupIds, o.Value1) >= 0);
                                }


                                filter.IsValid = false;
                        }
                }


                // A fixed start date is used when the filter gave no from date.
                if (!fromDate.HasValue)
                        fromDate = new DateTime(2024, 1, 1);

                // A missing to date, or one not after the from date, becomes one month or one day
                // after the from date. A daily report from the 10th runs to the 11th.
                if (!toDate.HasValue || toDate <= fromDate)
                        toDate = monthly ? fromDate.Value.AddMonths(1) : fromDate.Value.AddDays(+1);

                // The ignored ids are longs formatted straight into a NOT IN list. With an empty
                // array that clause is left off, and all active subgroups of the fixed row table
                // id are loaded.
                if (selectedLocationSubGroups == null)
                       selectedLocationSubGroups = dataProvider.ExecuteList<ObjectsContainer<long, string>>("SELECT LP.LocationSubGroupId, LP.LocationSubGroupName FROM  LocationSubGroups LP JOIN LocationSubGroups L ON ( L.LocationSubGroupName = LP.LocationSubGroupName AND L.RowStatus = 0) WHERE LP.LocationSubGroupRowTableId = 1015 AND LP.RowStatus = 0" + (ignoredLocationsGroupIds.Length > 0 ? " AND L.LocationSubGroupId NOT IN (" + string.Join(",", ignoredLocationsGroupIds.Select(v => v.ToString())) + ")" : string.Empty), new DbParam[] { });

                // The four caller strings and the date bounds are bound by name. The four state
                // ids are fixed numbers.
                List<DbParam> queryParameters = new List<DbParam>()
                {
                        new DbParam(ResourceStrings.GetString(-936566093), bookingId),
                        new DbParam(ResourceStrings.GetString(-936566104), operationName),
                        new DbParam(ResourceStrings.GetString(-936566080), bookingName),
                        new DbParam(ResourceStrings.GetString(-936562843), locationName),
                        new DbParam("currentScheduleId", 3),
                        new DbParam("bookStateId", 4),
                        new DbParam("inHouseStateId", 5),
                        new DbParam("clearedStateId", 6),
                        new DbParam(ResourceStrings.GetString(-936555438), fromDate.Value),
                        new DbParam(ResourceStrings.GetString(-936555454), toDate.Value)
                };

                // Starts the location-count column list with one fixed column. Each subgroup then
                // appends a fragment carrying its index j and its display name between resource
                // strings.
                StringBuilder subGroupNames = new StringBuilder("OTHERNXX." + fieldTranslations.GetFieldAlias(DbField.LocationSubGroupName));
                // These are positional indexes, not database ids: three subgroups give "0,1,2".
                // The same text is reused in the opc statement and in placeholder {21}.
                string subGroupIds = string.Join(",", selectedLocationSubGroups.Select((v, i) => i.ToString()));

                // For two subgroups this starts as CONCAT("[", 0,1,"]"). Each loop pass then
                // appends one more comma-separated expression.
                StringBuilder opoSubGroupStatements = new StringBuilder(@"CONCAT(""["", " + subGroupIds + @",""]"")");
                // Shared by both loops, so a name produced in the second loop that matches one
                // from the first gets a numeric suffix. Comparison ignores case through
                // ToLowerInvariant.
                HashSet<string> subGroupNamesForUniqueness = new HashSet<string>();

                // col sums the location counts of every selected subgroup for @countAll.
                // columnIndex marks where the first subgroup column sits in the result, at index
                // 4.
                int col = 0;
                int columnIndex = 4;

                for (int j = 0; j < selectedLocationSubGroups.Count; j++)
                {
                        ObjectsContainer<long, string> selectedLocationSubGroup = selectedLocationSubGroups[j];

                        string subGroupName = string.Format(Translator.GetString("Local", "SubGroupFormat"), selectedLocationSubGroup.Value2);
                        long subGroupId = selectedLocationSubGroup.Value1;

                        int uniqueInt = 0;
                        // On a clash the name is rebuilt from the raw subgroup name plus a
                        // counter, not from the format. If "North" is taken, "North 1" is tried,
                        // then "North 2", and so on until one is free.
                        while ( subGroupNamesForUniqueness.Contains(subGroupName.ToLowerInvariant()) )
                        {
                                subGroupName = string.Format("{0} {1}", selectedLocationSubGroup.Value2, ++uniqueInt);
                        }
                        subGroupNamesForUniqueness.Add(subGroupName.ToLowerInvariant());

                        // Parameters p0, p1 and so on carry each subgroup's database id. The opo
                        // fragment refers to the parameter by its ParameterName, while its
                        // location count is written into the SQL as a literal.
                        DbParam subGroupNameParam = new DbParam("p" + j.ToString(), subGroupId);
                        queryParameters.Add(subGroupNameParam);

                        // One count query runs per subgroup, so the round trips grow with the
                        // number of selected subgroups.
                        int locationSubGroupCount = dataProvider.GetLocationsCount(null, new[] { subGroupId }, false);
                        col = col + locationSubGroupCount;

                        // The display name is written into the SQL text as part of a column
                        // fragment rather than bound as a parameter.
                        subGroupNames.Append(ResourceStrings.GetString(-936554638) + j.ToString(CultureInfo.InvariantCulture) + ResourceStrings.GetString(-936554605) + subGroupName + ResourceStrings.GetString(-936554618));

                        opoSubGroupStatements.Append("," + locationSubGroupCount.ToString(CultureInfo.InvariantCulture) + ResourceStrings.GetString(-936554610) + subGroupNameParam.ParameterName + ResourceStrings.GetString(-936554507) + j.ToString(CultureInfo.InvariantCulture));

                        // After this loop columnIndex equals 4 plus the subgroup count.
                        dataQuery.TranslatedColumns.Add(columnIndex++);
                }

                queryParameters.Add(new DbParam("@countAll", col));

                // Skips three fixed columns before the booking-count set. With two subgroups, the
                // first set sits at indexes 4 and 5 and the second at 9 and 10.
                columnIndex += 3;

                // Mirrors the first loop, building a booking-count column and an opc fragment per
                // subgroup in the same order. Because the uniqueness set is shared, these names
                // cannot repeat the first set's names.
                StringBuilder countBookingSubGroupNames = new StringBuilder(ResourceStrings.GetString(-936554958) + fieldTranslations.GetFieldAlias(DbField.BookingSubGroupsCount));
                StringBuilder opcSubGroupStatements = new StringBuilder(ResourceStrings.GetString(-936554926) + subGroupIds + ResourceStrings.GetString(-936554817));
                for (int j = 0; j < selectedLocationSubGroups.Count; j++)
                {
                        ObjectsContainer<long, string> selectedLocationSubGroup = selectedLocationSubGroups[j];

                        // The translator category here comes from a resource string instead of the
                        // literal "Local".
                        string subGroupName = string.Format(Translator.GetString(ResourceStrings.GetString(-936554813), "SubGroupFormat"), selectedLocationSubGroup.Value2);

                        int uniqueInt = 0;
                        while (subGroupNamesForUniqueness.Contains(subGroupName.ToLowerInvariant()))
                        {
                                subGroupName = string.Format("{0} {1}", selectedLocationSubGroup.Value2, ++uniqueInt);
                        }
                        subGroupNamesForUniqueness.Add(subGroupName.ToLowerInvariant());

                        countBookingSubGroupNames.Append(ResourceStrings.GetString(-936554777) + j.ToString(CultureInfo.InvariantCulture) + ResourceStrings.GetString(-936554605) + subGroupName + ResourceStrings.GetString(-936554618));

                        opcSubGroupStatements.Append(ResourceStrings.GetString(-936556264) + j.ToString(CultureInfo.InvariantCulture) + ResourceStrings.GetString(-936556184) + j.ToString(CultureInfo.InvariantCulture));

                        dataQuery.TranslatedColumns.Add(columnIndex++);
                }


                // The date expression groups rows by year and month when monthly, otherwise by
                // date. It fills both {0} and the last placeholder, {24}.
                string dateStatement = monthly ? dataProvider.GetDateWithYearAndMonthOnly(ResourceStrings.GetString(-936556099)) : dataProvider.GetDateFromDateTime(ResourceStrings.GetString(-936556099));
                // The 25 arguments must stay in template order. Placeholder {13} takes the end
                // value as a date, steps back one minute and takes the date again, which gives the
                // previous day: the 11th at 00:00 becomes the 10th at 23:59, then the 10th.
                // Placeholder {23} does the same without the final conversion. fromDate and toDate
                // are passed to GetDaysEnumerationTable as values.
                string queryStatement = string.Format(ResourceStrings.GetString(-936556126)
					, dateStatement
					, fieldTranslations.GetFieldAlias(DbField.DateValue)
					, fieldTranslations.GetFieldAlias(DbField.BookingsCount)
					, fieldTranslations.GetFieldAlias(DbField.LocationsCount)
					, subGroupNames
					, fieldTranslations.GetFieldAlias(DbField.BookedCount)
					, fieldTranslations.GetFieldAlias(DbField.InHouseCount)
					, countBookingSubGroupNames
					, fieldTranslations.GetFieldAlias(DbField.ClearedCount)
					, fieldTranslations.GetFieldAlias(DbField.OccupancyRate)
					, opoSubGroupStatements
					, opcSubGroupStatements
					, dataProvider.GetDateFromDateTime(ResourceStrings.GetString(-936556020))
					, dataProvider.GetDateFromDateTime(dataProvider.GetAddMinutes(dataProvider.GetDateFromDateTime(ResourceStrings.GetString(-936555972)), -1))
					, dataProvider.GetDaysEnumerationTable(ResourceStrings.GetString(-936555986), fromDate.Value, toDate.Value)
					, dataProvider.AdjustSqlBeforeExecute("@BookingsCount")
					, dataProvider.AdjustSqlBeforeExecute("@BookedCount")
					, dataProvider.AdjustSqlBeforeExecute("@InHouseCount")
					, dataProvider.AdjustSqlBeforeExecute("@ClearedCount")
					, 104
					, ResourceStrings.GetString(-936561345)
					, subGroupIds
					, dataProvider.GetDateFromDateTime(ResourceStrings.GetString(-936556020))
					, dataProvider.GetAddMinutes(dataProvider.GetDateFromDateTime(ResourceStrings.GetString(-936555972)), -1)
					, dateStatement
			);


                DataQueryResult result = dataProvider.ExecuteDataQuery(dataQuery, queryStatement, queryParameters.ToArray());
                // Every column marked IsTranslated gets a new DbField on LocationSubGroupName
                // named after its position, so column 5 becomes Custom_5.
                for (int r = 0; r < result.Columns.Length; r++)
                {
                        if (result.Columns[r].IsTranslated)
                                result.Columns[r].Field = new DbField(DataField.LocationSubGroupName, "Custom_" + r.ToString(CultureInfo.InvariantCulture));
                }
                return result;
        }

        /// <summary>
        /// Builds a meal-count report grouped by the meal code's date value. Each positive code id
        /// adds one COUNT column, and each pair of positive ids adds a combined column. The ids are
        /// written into the SQL as numbers, so an id of zero or below removes its column.
        /// </summary>
        public DataQueryResult ReportBookingMealsByDate(DataQuery dataQuery, long mealPreferencesCodeG1Id, long mealPreferencesCodeG2Id, long mealPreferencesCodeG3Id, long mealPreferencesCodeG4Id, long arrangementMealCodeG1Id, long arrangementMealCodeG2Id)
        {
                List<string> statementLines = new List<string>();

                // COUNT skips NULL, so COUNT(IF(cond, 1, NULL)) counts only the rows that meet the
                // condition.
                if (mealPreferencesCodeG1Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0}, 1, NULL)) AS {1}", mealPreferencesCodeG1Id, fieldTranslations.GetFieldAlias(DbField.MealCodeG1)));

                if (mealPreferencesCodeG2Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0}, 1, NULL)) AS {1}", mealPreferencesCodeG2Id, fieldTranslations.GetFieldAlias(DbField.MealCodeG2)));

                // With G1 = 11 and G2 = 12, three columns result: one for 11, one for 12, and one
                // for rows matching either code.
                if (mealPreferencesCodeG1Id > 0 && mealPreferencesCodeG2Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0} OR MC.MealCodeId={1}, 1, NULL)) AS {2}", mealPreferencesCodeG1Id, mealPreferencesCodeG2Id, fieldTranslations.GetFieldAlias(DbField.MealCodeG1G2)));

                if (mealPreferencesCodeG3Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0}, 1, NULL)) AS {1}", mealPreferencesCodeG3Id, fieldTranslations.GetFieldAlias(DbField.MealCodeG3)));

                if (mealPreferencesCodeG4Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0}, 1, NULL)) AS {1}", mealPreferencesCodeG4Id, fieldTranslations.GetFieldAlias(DbField.MealCodeG4)));

                if (mealPreferencesCodeG3Id > 0 && mealPreferencesCodeG4Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0} OR MC.MealCodeId={1}, 1, NULL)) AS {2}", mealPreferencesCodeG3Id, mealPreferencesCodeG4Id, fieldTranslations.GetFieldAlias(DbField.MealCodeG3G4)));

                if (arrangementMealCodeG1Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0}, 1, NULL)) AS {1}", arrangementMealCodeG1Id, fieldTranslations.GetFieldAlias(DbField.AccommodationMealCodeG1)));

                if (arrangementMealCodeG2Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0}, 1, NULL)) AS {1}", arrangementMealCodeG2Id, fieldTranslations.GetFieldAlias(DbField.AccommodationMealCodeG2)));

                if (arrangementMealCodeG1Id > 0 && arrangementMealCodeG2Id > 0)
                        statementLines.Add(string.Format("COUNT(IF(MC.MealCodeId={0} OR MC.MealCodeId={1}, 1, NULL)) AS {2}", arrangementMealCodeG1Id, arrangementMealCodeG2Id, fieldTranslations.GetFieldAlias(DbField.AccommodationMealCodeG1G2)));

                // When every id is zero or below, one column under the MealCodeG1G2 alias is used.
                // It counts every row whose MealDateCreatedValue is not 0.
                if (statementLines.Count == 0)
                        statementLines.Add("COUNT(IF(MC.MealDateCreatedValue = 0, NULL, 1)) AS " + fieldTranslations.GetFieldAlias(DbField.MealCodeG1G2)); // default column

                // Column {0} is both selected and grouped on; {1} is the comma-joined list of
                // count columns built above.
                string queryStatement = string.Format(@"
			SELECT 
				MC.MealDateCreatedValue AS {0}
				,{1} 
			FROM MealCodes MC
			LEFT JOIN BookingMealCodes BM ON(MC.MealCodeId = BM.MealCodeId AND BM.RowStatus=0)
			LEFT JOIN Locations L ON(BM.BookingLocationId=L.LocationId AND L.RowStatus=0)
			GROUP BY {0}
			", fieldTranslations.GetFieldAlias(DbField.DateValue), string.Join(",", statementLines));

                return dataProvider.ExecuteDataQuery(dataQuery, queryStatement);
        }

        public List<T> GetBookingPaymentChanges<T>(long bookingId)
        {
                string queryStatement = @"SELECT OL." + fieldTranslations.GetFieldAlias(DbField.UserLogin)
                        + ResourceStrings.GetString(-936554204) + fieldTranslations.GetFieldAlias(DbField.UNIXTimestamp)
                        + ResourceStrings.GetString(-936554165) + fieldTranslations.GetFieldAlias(DbField.FieldName)
                        + ResourceStrings.GetString(-936554086) + fieldTranslations.GetFieldAlias(DbField.OldValue)
                        + ResourceStrings.GetString(-936554071) + fieldTranslations.GetFieldAlias(DbField.NewValue)

                        + ResourceStrings.GetString(-936553988) + fieldTranslations.GetFieldAlias(DbField.BookingOperationStatus)

                        + @",(CASE WHEN RH.RowLinkedId = @B THEN O1.OperationName ELSE O2.OperationName END)"
                        + @" AS " + fieldTranslations.GetFieldAlias(DbField.OperationName)

                        + @",(CASE WHEN RH.RowLinkedId = @B THEN B.BookingName ELSE B1.BookingName END)"
                        + @" AS " + fieldTranslations.GetFieldAlias(DbField.BookingName)

                        + ResourceStrings.GetString(-936554385);

                // These parameter names carry the "@" prefix. TableId, status1 and status2 are
                // fixed numbers.
                return dataProvider.ExecuteList<T>(queryStatement, new[]{
                        new DbParam("@B", bookingId),
                        new DbParam("@TableId", 2),
                        new DbParam("@status1", 1002),
                        new DbParam("@status2", 2002)
                });
        }

        /// <summary>
        /// Wraps the provider's operation/location/partner select in a derived table named Data,
        /// joins bookings and keeps only rows that have one. Placeholder {2} takes the provider's
        /// GROUP BY text, and {1} follows it. {1} is " HAVING ActivityCount" when withGroupBy is
        /// false and empty when it is true.
        /// </summary>
        public IManageableListModel<T> GetAllConsignments<T>(DataQuery dataQuery, bool withGroupBy = false)
        {
                string queryStatement = string.Format(@"
SELECT Data.* FROM ({0}

"
                                +               @" 						  
					LEFT JOIN Bookings B ON (O.OperationId = B.BookingOperationId AND B.RowStatus = 0)
					LEFT JOIN Operations P ON (B.BookingOperationId = P.OperationId AND P.RowStatus = 0)
					LEFT JOIN Operations L ON (OpL.OperationId = L.OperationId AND L.RowStatus = 0) 
WHERE B.BookingId IS NOT NULL {2}{1}) Data", dataProvider.OperationMainLocationPartnerAliases, withGroupBy ? String.Empty : " HAVING ActivityCount",
dataProvider.OperationMainLocationPartnerGroupBy);

                // DataQuery filters, sorting and paging are handled by the generic
                // ExecuteDataQuery<T>, which returns the list model over the outer Data select.
                return dataProvider.ExecuteDataQuery<T>(dataQuery, queryStatement);
        }
}
