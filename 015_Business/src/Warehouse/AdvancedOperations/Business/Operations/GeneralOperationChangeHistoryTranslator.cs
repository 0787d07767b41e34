/*
 * Builds the change-history grid for one order of the operation type given to the constructor. It
 * loads five kinds of change records: the operation rows, its properties, its item details, its
 * payments and its documents. Records older than the order's creation second are dropped, and
 * neighbouring records are compared to produce translated history lines.
 * GetOperationChangeHistoryDescriptions wraps the row builder in a two-column table result. The
 * row builder runs the five Process methods in a fixed order; each appends to one shared list of
 * ChangeHistoryEntry objects, which is then de-duplicated on time and text and sorted by time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    /// <summary>
    /// Преобразователь данных для грида "История на промени" в обобщен вид ордери
    /// </summary>
    public class GeneralOperationChangeHistoryTranslator
    {
        /// <summary>
        /// Passed to every data-access query and used by GetOperationPrice to choose the price
        /// column. Its integer value plus 1000 or 2000 gives the record type values that the
        /// detail, payment and document passes compare against.
        /// </summary>
        private readonly OperationType _operationType;
        /// <summary>
        /// Translated display name, resolved once in the constructor and used only in the "created"
        /// line written by ProcessLocationChanges.
        /// </summary>
        private readonly string _operationTypeName;

        public GeneralOperationChangeHistoryTranslator(OperationType operationType)
        {
            _operationType = operationType;
            _operationTypeName = Translator.GetOperationTypeName(operationType);
        }

        /// <summary>
        /// Returns a query result whose table model gets its history rows for one order number from
        /// GetOperationChangeHistoryData.
        /// </summary>
        public DataQueryResult GetOperationChangeHistoryDescriptions(long operationNumber)
        {
            // The table model receives a delegate instead of ready rows, so the database reads in
            // GetOperationChangeHistoryData run when the model invokes it, not at this point. The
            // two names are column keys, matched by position to the two values of each row: time
            // first, then text.
            var OperationChangeHistory = new ArrayTableModel(
                                            () => { return GetOperationChangeHistoryData(operationNumber); },
                                            new List<string>
                                                {   
                                                    "nf_CreatedAt",             // Час
                                                    "nf_Description"            // Промяна
                                                });
            // The result is built around a fresh DataQuery; only its columns and its table model
            // are set below.
            DataQueryResult result = new DataQueryResult(new DataQuery());

            // Column descriptors follow the same order as the row values built by
            // GetOperationChangeHistoryData, Timestamp then Description. Changing one order
            // without the other would misalign the grid.
            result.Columns = new ColumnInfo[] {
                new ColumnInfo() { Field = new DbField(DataField.INT_CreatedAt) },     // Час 
                new ColumnInfo() { Field = new DbField(DataField.LocationName) },      // Промяна
            };
            result.Result = OperationChangeHistory;
            return result;
        }
        
        /// <summary>
        /// Извлича данните за Историята на ордер от базата и ги обработва
        /// </summary>
        /// <param name="operationNumber"></param>
        /// <returns></returns>
        private List<LazyTableDataRow> GetOperationChangeHistoryData(long operationNumber)
        {
            // Stays DateTime.MinValue when no creation record is found. The truncation below then
            // changes nothing, every RemoveAll keeps all rows, and every "CreatedAt >
            // firstCreatedAt" check in the Process methods holds for ordinary dates.
            DateTime firstCreatedAt = DateTime.MinValue;

            // get operation changes
            List<OperationChangeEntry> operationData = BusinessDomain.DataAccessProvider.GetOperationChanges<OperationChangeEntry>(operationNumber,
                                                                                                                            _operationType);

            // get operation properties change
            List<OperationPropertyChangeEntry> propertyData = BusinessDomain.DataAccessProvider.GetOperationPropertyChanges<OperationPropertyChangeEntry>
                                                                                               (operationNumber, _operationType);

            // get operation detail changes
            List<OperationDetailChangeEntry> detailData = BusinessDomain.DataAccessProvider.GetOperationDetailChanges<OperationDetailChangeEntry>
                                                                                             (operationNumber, _operationType);

            // get operation payment change
            List<PaymentChangeEntry> paymentData = BusinessDomain.DataAccessProvider.GetOperationPaymentChanges<PaymentChangeEntry>
                                                                                     (operationNumber, _operationType);

            // get document change
            List<DocumentChangeEntry> documentData = BusinessDomain.DataAccessProvider.GetOperationDocumentChanges<DocumentChangeEntry>
                                                                                       (operationNumber, _operationType);


            // find first operation created time, since this is the operation's insert data and it's useless to have as a history item
            var createdTimes = operationData.Where(x => ((int)x.OperType < 1000)).ToList();

            // Guards Min, which throws on an empty sequence.
            if (createdTimes.Count > 0)
            {
                // Earliest CreatedAt among operation records whose OperType is below 1000. For
                // example, records at 09:00:05.300 and 09:12:00.000 give 09:00:05.300.
                firstCreatedAt = createdTimes.Min(on => on.CreatedAt);
            }
            // Subtracts the millisecond part, so 09:00:05.300 becomes 09:00:05.000. Records
            // written in the same second as the creation survive the filters below, and those with
            // later milliseconds compare as newer than the cut-off.
            firstCreatedAt = firstCreatedAt.AddMilliseconds(-firstCreatedAt.Millisecond); // take off the msecs, to make comparison accurate

            // process operation data
            var historyEntries = new List<ChangeHistoryEntry>();
            // Each list is filtered against the same cut-off before its pass runs, so every pass
            // sees only records from the creation second onward. The operation list is filtered
            // first because ProcessPropertyChanges later reads it to look up location names.
            operationData.RemoveAll(a => a.CreatedAt < firstCreatedAt);
            // The location pass takes no cut-off argument. It always writes the creation line from
            // the earliest remaining record, if any remains.
            ProcessLocationChanges(operationData, historyEntries);

            // process operation properties data
            propertyData.RemoveAll(a => a.CreatedAt < firstCreatedAt);
            // Also receives the filtered operation list, used only to look up a location name for
            // each DetailId.
            this.ProcessPropertyChanges(operationData, propertyData, historyEntries, firstCreatedAt);

            // process operation detail data
            detailData.RemoveAll(a => a.CreatedAt < firstCreatedAt);
            // The detail, payment and document passes follow one pattern per chain. A chain gets a
            // "created" line if its first record is after the cut-off, change lines for each
            // compared pair, and a "deleted" line judged on its last record.
            this.ProcessDetailChanges(detailData, historyEntries, firstCreatedAt);

            // process operation payment data
            paymentData.RemoveAll(a => a.CreatedAt < firstCreatedAt);
            this.ProcessPaymentChanges(paymentData, historyEntries, firstCreatedAt);

            // process operation document data
            documentData.RemoveAll(a => a.CreatedAt < firstCreatedAt);
            this.ProcessDocumentChanges(documentData, historyEntries, firstCreatedAt);

            // order the result by time and cast to a generic data type
            historyEntries =
                (from a in
                     (from b in historyEntries
                      group b by new
                      {
                          // Grouping on the pair of Timestamp and Description drops entries that
                          // repeat the same text at the same moment, keeping the first one added.
                          // The following orderby is stable, so entries sharing a timestamp keep
                          // the order in which the passes appended them: location, property,
                          // detail, payment, document.
                          b.Timestamp,
                          b.Description
                      }).Select(g => g.First())
                 orderby a.Timestamp
                 select a).ToList();

            // Each row is an object array of time and text, in the column order declared in
            // GetOperationChangeHistoryDescriptions.
            return historyEntries.Select(a => new LazyTableDataRow(new object[] { a.Timestamp, a.Description })).ToList();
        }


        /// <summary>
        /// Извлича данните свързани с локацията на ордера
        /// </summary>
        /// <param name="operationData"></param>
        /// <param name="historyEntries"></param>
        private void ProcessLocationChanges(List<OperationChangeEntry> operationData, List<ChangeHistoryEntry> historyEntries)
        {
            // Sorted by the user's clock, with higher OperType first on ties. The first element is
            // therefore the earliest record, and neighbouring pairs follow the order of events.
            var sortedOrdered =
                (from b in operationData
                 orderby b.UserRealTime, b.OperType descending
                 select b).ToList();
            // With no operation records there is no creation line and no transfer.
            if (sortedOrdered.Count == 0)
            {
                return;
            }

            // The earliest record always yields the creation line, timed at its CreatedAt rather
            // than its UserRealTime. Missing location or user names fall back to translated
            // placeholders.
            OperationChangeEntry current = sortedOrdered[0];
            historyEntries.Add(new ChangeHistoryEntry()
            {
                Timestamp = current.CreatedAt,
                Description = string.Format(Translator.GetString("nf_OrderWasCreatedAt_f", "Бе създаден {0} в {1} от {2}"),
                                                    _operationTypeName,
                                                    current.LocationName ?? Translator.GetString("nf_UnknownLocation"), // "неизвестна локация",
                                                    current.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
            });

            // Walks neighbouring pairs: n records give n - 1 comparisons, and none when n is 1.
            for (int i = 0; i < sortedOrdered.Count - 1; i++)
            {
                OperationChangeEntry first = sortedOrdered[i];
                OperationChangeEntry next = sortedOrdered[i + 1];

                // Only a change of LocationId counts as a transfer. For locations A, A, B, B, C
                // the loop adds A to B and B to C, each timed at the UserRealTime of the record
                // holding the new location.
                if (first.LocationId != next.LocationId)
                {
                    historyEntries.Add(new ChangeHistoryEntry()
                    {
                        Timestamp = next.UserRealTime,
                        Description = string.Format(Translator.GetString("nf_OrderWasTransferredFromTo_fff"),
                                                            first.LocationName ?? Translator.GetString("nf_UnknownLocation"), // "неизвестна локация",
                                                            next.LocationName ?? Translator.GetString("nf_UnknownLocation"), // "неизвестна локация",
                                                            next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                    });
                }
            }
        }

        /// <summary>
        /// Извлича история на промените на свойствата на ордера: коментар, дати, статус, тип и др.
        /// </summary>
        /// <param name="operationData"></param>
        /// <param name="propertyData"></param>
        /// <param name="historyEntries"></param>
        /// <param name="firstCreatedAt"></param>
        protected void ProcessPropertyChanges(List<OperationChangeEntry> operationData, List<OperationPropertyChangeEntry> propertyData, List<ChangeHistoryEntry> historyEntries, DateTime firstCreatedAt)
        {
            // Set for each pair to the LocationName of the last operation record whose DetailId
            // matches the later record. When no record matches, or its name is null, it holds the
            // untranslated text "nf_UnknownLocation".
            string locationName;

            // group the changes by key, since row numbers are not unique
            var changeSeparator =
                from b in propertyData
                orderby b.UserRealTime, b.OperType descending
                select b;

            // Keys starting with "nf_Comment" group on the key alone, so all records of one such
            // key form a single chain. Every other key is split by DetailId, so "nf_State-rn-12"
            // and "nf_State-rn-13" are compared separately. Keys that only start with "nf_Comment"
            // group alone but reach the default branch, since the switch matches whole keys.
            var changeGroups =
                    from b in changeSeparator.ToList()
                    group b by b.Key.StartsWith("nf_Comment") ? b.Key : b.Key + "-rn-" + b.DetailId.ToString();

            foreach (var changeGroup in changeGroups.ToList())
            {
                // OrderBy is stable, so records with equal UserRealTime keep the
                // higher-OperType-first order from changeSeparator. A group with one record adds
                // nothing, because the loop below needs a pair.
                var sortedOrder = changeGroup.OrderBy(a => a.UserRealTime).ToList();
                // Reset for each group, so the opening comment line is added at most once per
                // comment chain.
                bool firstWasCreated = false;

                for (int i = 0; i < sortedOrder.Count - 1; i++)
                {
                    OperationPropertyChangeEntry first = sortedOrder[i];
                    OperationPropertyChangeEntry next = sortedOrder[i + 1];
                    // Scans operationData from the end for every pair. Only the date, type,
                    // subtype, requesting-location, booking-status and issuing-location branches
                    // print the result.
                    locationName = operationData.LastOrDefault(a => a.DetailId == next.DetailId)?.LocationName ?? "nf_UnknownLocation";

                    // Each branch compares only this pair's fields. Pairs with equal values add
                    // nothing, except for the opening lines that the comment and state branches
                    // can add.
                    switch (first.Key)
                    {
                        case "nf_Comment":

                            // add a starting comment for the history if it's not there
                            if ((first.CreatedAt > firstCreatedAt) && (!firstWasCreated))
                            {
                                // Added for the first pair whose earlier record is newer than the
                                // cut-off. The line shows that record's text and author but is
                                // timed at next.CreatedAt.
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.CreatedAt,
                                    Description = string.Format(Translator.GetString("nf_OrderHasCommentTemplate"),
                                                                        first.StringValue ?? string.Empty,
                                                                        first.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                                firstWasCreated = true;
                            }

                            // if the string values are different -> the comment has changed -> add it to the history
                            if (first.StringValue != next.StringValue)
                            {
                                // Uses plain string inequality, so a change from null to empty
                                // text counts as a change, even though both values print as empty.
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderCommentWasChangedTemplate"),
                                                                        first.StringValue ?? string.Empty,
                                                                        next.StringValue ?? string.Empty,
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }

                            break;
                        case "nf_ExpectedDate":
                            // Dates are compared as formatted text, so only a difference visible
                            // in BusinessDomain.GetFormattedDate yields a line. A missing date
                            // shows as the untranslated key "nf_NotSpecified".
                            string firstExpectedDate = first.DateValue.HasValue ? (BusinessDomain.GetFormattedDate(first.DateValue.Value)) : "nf_NotSpecified";
                            string nextExpectedDate = next.DateValue.HasValue ? (BusinessDomain.GetFormattedDate(next.DateValue.Value)) : "nf_NotSpecified";

                            if (firstExpectedDate != nextExpectedDate)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderDestinationDateWasChangedTemplate_ffff"),
                                                                        locationName,
                                                                        firstExpectedDate,
                                                                        nextExpectedDate,
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }

                            break;
                        case "nf_DueDate":
                            // Same rule as the expected date, using the due-date template.
                            string firstDueDate = first.DateValue.HasValue ? (BusinessDomain.GetFormattedDate(first.DateValue.Value)) : "nf_NotSpecified";
                            string nextDueDate = next.DateValue.HasValue ? (BusinessDomain.GetFormattedDate(next.DateValue.Value)) : "nf_NotSpecified";

                            if (firstDueDate != nextDueDate)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderNeedDateWasChangedTemplate_ffff"),
                                                                        locationName,
                                                                        firstDueDate,
                                                                        nextDueDate,
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }

                            break;
                        case "ST_NF_LOCATION_TYPE_NAME":
                            // Compares the nullable integers directly, so null against 0 counts as
                            // a change. Both values are printed raw, with null shown as 0.
                            if (first.IntValue != next.IntValue)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderTypeWasChangedTemplate_ffff"),
                                                                        locationName,
                                                                        first.IntValue ?? 0,
                                                                        next.IntValue ?? 0,
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            break;
                        case "nf_ItemsOperationTypeId":
                            // Same integer rule as the type branch, using the subtype template.
                            if (first.IntValue != next.IntValue)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderSubTypeWasChangedTemplate_ffff"),
                                                                        locationName,
                                                                        first.IntValue ?? 0,
                                                                        next.IntValue ?? 0,
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            break;
                        case "nf_State":
                            // Runs for every pair of the group with no once-only flag. A chain of
                            // three records newer than the cut-off gives two "state was set"
                            // lines, each timed at next.CreatedAt, unless the final de-duplication
                            // finds equal time and text.
                            if (first.CreatedAt > firstCreatedAt)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.CreatedAt,
                                    Description = string.Format(Translator.GetString("nf_OrderStateWasSetTemplate"),
                                                                        Translator.GetOperationStatusName((OperationStatus)(first.IntValue ?? 0)),
                                                                        first.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }

                            // Null is read as status 0 before the cast, and the comparison is on
                            // enum values. Null against 0 is therefore not a change here, unlike
                            // in the integer branches.
                            OperationStatus firstState = (OperationStatus)(first.IntValue ?? 0);
                            OperationStatus nextState = (OperationStatus)(next.IntValue ?? 0);
                            if (firstState != nextState)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderStateWasChangedTemplate_ffff"),
                                                                        Translator.GetOperationStatusName(firstState),
                                                                        Translator.GetOperationStatusName(nextState),
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            break;
                        case "ST_NF_REQUESTING_LOCATION":
                            // Compared and printed as text; a null value prints as the
                            // untranslated key.
                            if (first.StringValue != next.StringValue)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = String.Format(Translator.GetString("nf_OrderRelatedLocationWasChangedTemplate_ffff"),
                                                                        locationName,
                                                                        first.StringValue ?? "nf_NotSpecified",
                                                                        next.StringValue ?? "nf_NotSpecified",
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            break;
                        case "ST_NF_BOOKING_STATUS":
                            if (first.IntValue != next.IntValue)
                            {
                                // Built only when the status differs. ToDictionary throws if two
                                // entries share a key. A status missing from the dictionary,
                                // including null read as 0 when 0 has no entry, prints as the
                                // untranslated key.
                                var statusList = Translator.GetAllBookingStatuses(true).ToDictionary(a => (BookingStatus)a.Key, a => a.Value);
                                BookingStatus firstStatus = (BookingStatus)(first.IntValue ?? 0);
                                BookingStatus nextStatus = (BookingStatus)(next.IntValue ?? 0);
                                string firstName;
                                string nextName;
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderBookingStatusWasChangedTemplate_ffff"),
                                                                        locationName,
                                                                        statusList.TryGetValue(firstStatus, out firstName) ? firstName : "nf_NotSpecified",
                                                                        statusList.TryGetValue(nextStatus, out nextName) ? nextName : "nf_NotSpecified",
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            break;
                        case "ST_NF_SREDSTVOTO_GENERATING_LOCATION":
                            if (first.IntValue != next.IntValue)
                            {
                                // The current booking profile supplies the singular name of the
                                // location type used in the text.
                                var cacheAdapter = BookingProfile.GetCurrent();

                                // Location ids are resolved through LocationsTag.Cache.GetById; a
                                // null id or a null name shows as the untranslated key. The
                                // fallback template has five placeholders for the five arguments.
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderBookingResourceIssuedLocationWasInsteadOfTemplate", "За ордер {0} {1} е сменен с {2}, вместо {3} от {4}"),
                                                                        locationName,
                                                                        cacheAdapter.LocationTypeSingleName,
                                                                        (first.IntValue.HasValue ? LocationsTag.Cache.GetById(first.IntValue.Value).Name : null) ?? "nf_NotSpecified",
                                                                        (next.IntValue.HasValue ? LocationsTag.Cache.GetById(next.IntValue.Value).Name : null) ?? "nf_NotSpecified",
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            break;
                        default:
                            // Handles every other key by reporting only the first field that
                            // differs, checked as text, then integer, then date. A pair with equal
                            // text but IntValue 3 and 5 yields one line showing 3 and 5, and its
                            // dates are not examined.
                            if (first.StringValue != next.StringValue)
                            {
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = String.Format(Translator.GetString("nf_OrderPropertyWasChangedTemplate_fffff"),
                                                                        first.Key,
                                                                        first.StringValue ?? String.Empty,
                                                                        next.StringValue ?? String.Empty,
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            else if (first.IntValue != next.IntValue)
                            {
                                // Reached only when the text values are equal; integers print with
                                // null shown as 0.
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderPropertyValueWasChangedTemplate_ffff"),
                                                                        first.Key,
                                                                        first.IntValue ?? 0,
                                                                        next.IntValue ?? 0,
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                                });
                            }
                            else if (first.DateValue != next.DateValue)
                            {
                                // Compares the raw nullable dates but prints them with the time
                                // part via GetFormattedDateTime, unlike the due-date and
                                // expected-date branches.
                                historyEntries.Add(new ChangeHistoryEntry()
                                {
                                    Timestamp = next.UserRealTime,
                                    Description = string.Format(Translator.GetString("nf_OrderPropertyValueWasChangedTemplate_ffff"),
                                                                        first.Key,
                                                                        first.DateValue.HasValue ? (BusinessDomain.GetFormattedDateTime(first.DateValue.Value)) : "nf_NotSpecified",
                                                                        next.DateValue.HasValue ? (BusinessDomain.GetFormattedDateTime(next.DateValue.Value)) : "nf_NotSpecified",
                                                                        next.UserName ?? Translator.GetString("nf_UnknownUser"))
                            });
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Обработва данните за детайлите в ордера.
        /// </summary>
        /// <param name="detailData"></param>
        /// <param name="historyEntries"></param>
        /// <param name="firstCreatedAt"></param>
        protected void ProcessDetailChanges(List<OperationDetailChangeEntry> detailData, List<ChangeHistoryEntry> historyEntries, DateTime firstCreatedAt)
        {
            // One chain per ItemId, so records of two detail rows carrying the same item are
            // merged into one chain.
            var detailRows =
                (from a in detailData
                 group a by a.ItemId).ToList();

            foreach (var detailRow in detailRows)
            {
                // Sorted by user time, with ascending DetailId breaking ties.
                var sortedOrder =
                    (from a in detailRow
                     orderby a.UserRealTime, a.DetailId
                     select a
                    ).ToList();

                // First() cannot fail here, because groups from GroupBy are never empty.
                OperationDetailChangeEntry initial = sortedOrder.First();
                // Items whose first record is newer than the cut-off get a "created with" line
                // showing that first quantity. Items first seen at or before the cut-off count as
                // part of the order's creation and get no such line.
                if (initial.CreatedAt > firstCreatedAt)
                {
                    historyEntries.Add(new ChangeHistoryEntry()
                    {
                        Timestamp = initial.CreatedAt,
                        Description = string.Format(Translator.GetString("nf_OrderIsCreatedWithItemTemplate"),
                                                            initial.ItemName ?? Translator.GetString("nf_UnknownItem"), // "неизвестен артикул"
                                                            Quantity.ToString(initial.Quantity),
                                                            initial.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                    });
                }

                for (int i = 0; i < sortedOrder.Count - 1; i++)
                {
                    OperationDetailChangeEntry first = sortedOrder[i];
                    OperationDetailChangeEntry next = sortedOrder[i + 1];

                    // Quantity, price and discount are checked on every pair, so one edit can add
                    // up to three lines. For quantities 2 then 5 with equal price and discount, a
                    // single line from 2 to 5 is added. These lines are timed at
                    // first.UserRealTime, while the location and property passes use next.
                    if (!Number.IsEqualTo(first.Quantity, next.Quantity))
                    {
                        historyEntries.Add(new ChangeHistoryEntry()
                        {
                            Timestamp = first.UserRealTime,
                            Description = string.Format(Translator.GetString("nf_OrderItemQuantityWasChangedTemplate_ffff"),
                                                                next.ItemName ?? Translator.GetString("nf_UnknownItem"), // "неизвестен артикул"
                                                                Quantity.ToString(first.Quantity),
                                                                Quantity.ToString(next.Quantity),
                                                                next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                        });
                    }

                    // The price column depends on the operation type; see GetOperationPrice.
                    double firstPrice = GetOperationPrice(first);
                    double nextPrice = GetOperationPrice(next);

                    if (!Number.IsEqualTo(firstPrice, nextPrice))
                    {
                        historyEntries.Add(new ChangeHistoryEntry()
                        {
                            Timestamp = first.UserRealTime,
                            Description = string.Format(Translator.GetString("nf_OrderItemPriceWasChangedTemplate_ffff"),
                                                                next.ItemName ?? Translator.GetString("nf_UnknownItem"), // "неизвестен артикул"
                                                                Currency.ToString(firstPrice, PriceType.Default),
                                                                Currency.ToString(nextPrice, PriceType.Default),
                                                                next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                        });
                    }

                    // The "p" format multiplies by 100 and adds the culture's percent sign, so a
                    // stored 0.15 prints as fifteen percent.
                    if (!Number.IsEqualTo(first.Discount, next.Discount))
                    {
                        historyEntries.Add(new ChangeHistoryEntry()
                        {
                            Timestamp = first.UserRealTime,
                            Description = string.Format(Translator.GetString("nf_OrderItemDiscountWasChangedTemplate_ffff"),
                                                                next.ItemName ?? Translator.GetString("nf_UnknownItem"), // "неизвестен артикул"
                                                                first.Discount.ToString("p"),
                                                                next.Discount.ToString("p"),
                                                                next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                        });
                    }
                }

                // Only the chain's last record is checked for deletion. Its OperType must equal
                // the operation type's value plus 2000; for a type of value 3 that is 2003.
                OperationDetailChangeEntry finalValue = sortedOrder[sortedOrder.Count - 1];
                if (finalValue.OperType == ((int)_operationType + 2000))
                {
                    historyEntries.Add(new ChangeHistoryEntry()
                    {
                        Timestamp = finalValue.UserRealTime,
                        Description = string.Format(Translator.GetString("nf_OrderWasDeletedWithItem_fff"),
                                                            finalValue.ItemName ?? Translator.GetString("nf_UnknownItem"), //"неизвестен артикул",
                                                            Quantity.ToString(finalValue.Quantity),
                                                            finalValue.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                    });
                }
            }
        }

        /// <summary>
        /// Връща цената на ред от детайлите в ордера
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        private double GetOperationPrice(OperationDetailChangeEntry detail)
        {
            // Input, Booking and Reservation read PriceIn; every other operation type falls
            // through to PriceOut.
            switch (_operationType)
            {
                case OperationType.Input:
                case OperationType.Booking:
                case OperationType.Reservation:
                    return detail.PriceIn;
            }
            return detail.PriceOut;
        }
        
        /// <summary>
        /// Обработва данните за плащанията в ордера
        /// </summary>
        /// <param name="paymentData"></param>
        /// <param name="historyEntries"></param>
        /// <param name="firstCreatedAt"></param>
        protected void ProcessPaymentChanges(List<PaymentChangeEntry> paymentData, List<ChangeHistoryEntry> historyEntries, DateTime firstCreatedAt)
        {
            // Payment types are indexed by id for name lookup, built once per call of this pass.
            var paymentTypes = PaymentType.GetAll().ToDictionary(a => a.Id, a => a);

            // Records that share CreatedAt down to the 100-nanosecond tick form one payment's
            // chain. The key keeps all seven fraction digits, so two payments created in the same
            // millisecond but on different ticks stay apart.
            var paymentRows =
                (from a in paymentData
                 group a by a.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss.fffffff")).ToList();

            foreach (var paymentRow in paymentRows)
            {
                // On equal UserRealTime the higher OperType comes first, and this ordering decides
                // which record is treated as the initial one.
                var sortedOrder =
                    (from a in paymentRow
                     orderby a.UserRealTime, a.OperType descending
                     select a
                    ).ToList();

                // Groups are never empty, so index 0 always exists.
                PaymentChangeEntry initial = sortedOrder[0];

                // Payments first seen after the creation cut-off get an "added" line with amount,
                // payment type and user. Unknown type ids show the translated unknown-payment
                // text.
                if (initial.CreatedAt > firstCreatedAt)
                {
                    historyEntries.Add(new ChangeHistoryEntry()
                    {
                        Timestamp = initial.CreatedAt,
                        Description = string.Format(Translator.GetString("nf_OrderPaymentWasSetTemplate_fff"),
                                                            Currency.ToString(initial.Amount, PriceType.Out),
                                                            paymentTypes.TryGetValue(initial.PaymentTypeId, out PaymentType initialType) ? initialType.Name : Translator.GetString("nf_UnknownPayment"), // "неизвестно плащане"
                                                            initial.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                    });
                }

                for (int i = 0; i < sortedOrder.Count - 1; i++)
                {
                    PaymentChangeEntry first = sortedOrder[i];

                    // Only pairs whose earlier record has OperType equal to the operation type's
                    // value plus 1000 are compared; all other pairs add nothing.
                    if (first.OperType == ((int)_operationType + 1000))
                    {
                        PaymentChangeEntry next = sortedOrder[i + 1];

                        // Amounts are compared with Number.IsEqualTo rather than ==, and both are
                        // printed as out-prices.
                        if (!Number.IsEqualTo(first.Amount, next.Amount))
                        {
                            historyEntries.Add(new ChangeHistoryEntry()
                            {
                                Timestamp = first.UserRealTime,
                                Description = string.Format(Translator.GetString("nf_OrderPaymentAmountWasChangedTemplate_fffff"),
                                                                    Currency.ToString(first.Amount, PriceType.Out),
                                                                    Currency.ToString(next.Amount, PriceType.Out),
                                                                    next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                            });
                        }

                        // Types are compared by resolved name, not by id. Two different ids with
                        // the same name, or two unknown ids, therefore add no line.
                        string firstPaymentTypeName = paymentTypes.TryGetValue(first.PaymentTypeId, out PaymentType paymentType) ? paymentType.Name : Translator.GetString("nf_UnknownPayment");
                        string nextPaymentTypeName = paymentTypes.TryGetValue(next.PaymentTypeId, out paymentType) ? paymentType.Name : Translator.GetString("nf_UnknownPayment");
                        if (firstPaymentTypeName != nextPaymentTypeName)
                        {
                            historyEntries.Add(new ChangeHistoryEntry()
                            {
                                Timestamp = first.UserRealTime,
                                Description = string.Format(Translator.GetString("nf_OrderPaymentTypeWasChangedTemplate_fffff"),
                                                                    firstPaymentTypeName,
                                                                    nextPaymentTypeName,
                                                                    next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                            });
                        }
                    }
                }

                // Same deletion check as for details, applied to the last record of the payment
                // chain.
                PaymentChangeEntry finalValue = sortedOrder[sortedOrder.Count - 1];
                if (finalValue.OperType == (int)_operationType + 2000)
                {
                    historyEntries.Add(new ChangeHistoryEntry()
                    {
                        Timestamp = finalValue.UserRealTime,
                        Description = string.Format(Translator.GetString("nf_OrderPaymentWasDeletedTemplate_fff"),
                                                            Currency.ToString(finalValue.Amount, PriceType.Out),
                                                            paymentTypes.TryGetValue(finalValue.PaymentTypeId, out PaymentType pt) ? pt.Name : Translator.GetString("nf_UnknownPayment"), // "неизвестно плащане"
                                                            finalValue.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                    });
                }
            }
        }

        /// <summary>
        /// Обработва данните за документите в ордера
        /// </summary>
        /// <param name="documentData"></param>
        /// <param name="historyEntries"></param>
        /// <param name="firstCreatedAt"></param>
        protected void ProcessDocumentChanges(List<DocumentChangeEntry> documentData, List<ChangeHistoryEntry> historyEntries, DateTime firstCreatedAt)
        {
            // Used only to name the payment-type field of documents.
            var paymentTypes = PaymentType.GetAll().ToDictionary(a => a.Id, a => a);

            // Documents are chained by invoice number plus document type. A null InvoiceNumber
            // concatenates as empty text, so all such documents of type 1 share the chain "-rn-1".
            var paymentRows =
                (from a in documentData
                 group a by a.InvoiceNumber + "-rn-" + a.DocumentType.ToString()).ToList();

            foreach (IGrouping<string, DocumentChangeEntry> paymentRow in paymentRows)
            {
                // Sorted by user time, with higher OperationType first on ties.
                List<DocumentChangeEntry> sortedOrder =
                    (from a in paymentRow
                     orderby a.UserRealTime, a.OperationType descending
                     select a
                    ).ToList();

                // The type label and number come from the earliest record and are reused in every
                // line of this chain.
                string documentType = GetDocumentType(sortedOrder[0].DocumentType);
                string invoiceNumber = sortedOrder[0].InvoiceNumber ?? "nf_NotSpecified";

                // Documents first seen after the creation cut-off get a "document set" line.
                if (sortedOrder[0].CreatedAt > firstCreatedAt)
                {
                    historyEntries.Add(new ChangeHistoryEntry()
                    {
                        Timestamp = sortedOrder[0].CreatedAt,
                        Description = string.Format(Translator.GetString("nf_OrderDocumentWasSetTemplate_fff"),
                                                            documentType,
                                                            invoiceNumber,
                                                            sortedOrder[0].UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                    });
                }


                for (int i = 0; i < sortedOrder.Count - 1; i++)
                {
                    DocumentChangeEntry first = sortedOrder[i];

                    // Only pairs whose earlier record has OperationType equal to the operation
                    // type plus 1000 are compared. Each compared pair can add up to eight lines,
                    // one per changed field.
                    if (first.OperationType == ((int)_operationType + 1000))
                    {
                        DocumentChangeEntry next = sortedOrder[i + 1];

                        // Each call compares one text field through the selector and adds a line
                        // only if the values differ, with null read as empty.
                        AdjustDocumentHistory(historyEntries, documentType, invoiceNumber, first, next,
                                              a => a.Recipient, Translator.GetString("nf_Recipient"));

                        AdjustDocumentHistory(historyEntries, documentType, invoiceNumber, first, next,
                                              a => a.RecipientEGN, Translator.GetString("nf_RecipientEGN"));

                        AdjustDocumentHistory(historyEntries, documentType, invoiceNumber, first, next,
                                              a => a.Provider, Translator.GetString("nf_Provider"));

                        AdjustDocumentHistory(historyEntries, documentType, invoiceNumber, first, next,
                                              a => a.Reason, Translator.GetString("nf_Reason"));

                        AdjustDocumentHistory(historyEntries, documentType, invoiceNumber, first, next,
                                              a => a.Description, Translator.GetString("nf_Description"));

                        AdjustDocumentHistory(historyEntries, documentType, invoiceNumber, first, next,
                                               a => a.Location, Translator.GetString("nf_Location"));


                        // Payment type is compared by id and resolved to names only for display,
                        // unlike the payment pass, which compares names.
                        if (first.PaymentTypeId != next.PaymentTypeId)
                        {
                            string firstPaymentTypeName = paymentTypes.TryGetValue(first.PaymentTypeId, out PaymentType paymentType) ? paymentType.Name : Translator.GetString("nf_UnknownPayment");
                            string nextPaymentTypeName = paymentTypes.TryGetValue(next.PaymentTypeId, out paymentType) ? paymentType.Name : Translator.GetString("nf_UnknownPayment");
                            historyEntries.Add(new ChangeHistoryEntry()
                            {
                                Timestamp = first.UserRealTime,
                                Description = string.Format(Translator.GetString("nf_OrderDocumentPropertyWasChangedTemplate_fffffff"),
                                                                    documentType,
                                                                    invoiceNumber,
                                                                    Translator.GetString("nf_PaymentType"), // "Вид на плащане",
                                                                    firstPaymentTypeName,
                                                                    nextPaymentTypeName,
                                                                    next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                            });
                        }

                        // Tax dates are compared as formatted text, with a missing date shown as
                        // the untranslated key.
                        string firstTaxDate = first.TaxDate.HasValue ? (BusinessDomain.GetFormattedDate(first.TaxDate.Value)) : "nf_NotSpecified";
                        string nextTaxDate = next.TaxDate.HasValue ? (BusinessDomain.GetFormattedDate(next.TaxDate.Value)) : "nf_NotSpecified";
                        if (firstTaxDate != nextTaxDate)
                        {
                            historyEntries.Add(new ChangeHistoryEntry()
                            {
                                Timestamp = first.UserRealTime,
                                Description = string.Format(Translator.GetString("nf_OrderDocumentPropertyWasChangedTemplate_fffffff"),
                                                                    documentType,
                                                                    invoiceNumber,
                                                                    Translator.GetString("nf_DocumentDate"), // "Дата по документ",
                                                                    firstTaxDate,
                                                                    nextTaxDate,
                                                                    next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                            });
                        }
                    }
                }

                // Adds a deletion line when the chain's last record has OperationType equal to the
                // operation type plus 2000.
                DocumentChangeEntry finalValue = sortedOrder[sortedOrder.Count - 1];
                if (finalValue.OperationType == (int)_operationType + 2000)
                {
                    historyEntries.Add(new ChangeHistoryEntry()
                    {
                        Timestamp = finalValue.UserRealTime,
                        Description = string.Format(Translator.GetString("nf_OrderDocumentWasDeletedTemplate_fff"),
                                                            documentType,
                                                            invoiceNumber,
                                                            finalValue.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                    });
                }
            }
        }

        /// <summary>
        /// Compares one field of a document pair through the selector. Null on either side reads as
        /// empty text, so null against empty adds nothing. Any other difference adds one line,
        /// timed at first.UserRealTime and naming the field by translatedName and the user of next.
        /// </summary>
        private void AdjustDocumentHistory(List<ChangeHistoryEntry> historyEntries, string documentType, string invoiceNumber, DocumentChangeEntry first, DocumentChangeEntry next, Func<Warehouse.Business.Reporting.DocumentChangeEntry, string> func, string translatedName)
        {
            string firstValue = func(first) ?? string.Empty;
            string nextValue = func(next) ?? string.Empty;
            if (firstValue != nextValue)
            {
                historyEntries.Add(new ChangeHistoryEntry()
                {
                    Timestamp = first.UserRealTime,
                    Description = string.Format(Translator.GetString("nf_OrderDocumentPropertyWasChangedTemplate_fffffff"),
                                                    documentType,
                                                    invoiceNumber,
                                                    translatedName,
                                                    firstValue,
                                                    nextValue,
                                                    next.UserName ?? Translator.GetString("nf_UnknownUser")) // "неизвестен потребител"
                });
            }
        }

        /// <summary>
        /// Връща вида на документа по подразбиране
        /// </summary>
        /// <param name="documentType"></param>
        /// <returns></returns>
        private string GetDocumentType(int documentType)
        {
            // Only 0, 1 and 2 have labels; any other value maps to the translated unknown-document
            // text.
            switch (documentType)
            {
                case 0:
                    return Translator.GetString("nf_Document");// "Документ";
                case 1:
                    return Translator.GetString("nf_AdditionalTaxDocument");//"ДДС добавка";
                case 2:
                    return Translator.GetString("nf_TaxEvent");//"ДДС операция";
            }

            return Translator.GetString("nf_UnknownDocumentType");// "неизвестен документ";
        }
    }
}
