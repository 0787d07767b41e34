/*
 * Builds a booking's change history as a two-column table of timestamp and description. It gathers
 * the booking's property, location, payment and line changes, plus document changes for the
 * booking's sales. It drops anything older than the earliest location-creation record. It turns
 * the rest into dated description entries, removes exact duplicates and sorts them by time. The
 * shared entry list is filled by this class's own handlers and by inherited Process* methods, each
 * appending to it in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Business.Operations
{
	public class BookingChangeHistoryTranslator : GeneralOperationChangeHistoryTranslator
	{
		/// <summary>
		/// Passes OperationType.Sale to the base translator, not OperationType.Booking, which is
		/// the type the booking queries below use.
		/// </summary>
		public BookingChangeHistoryTranslator()
			: base(OperationType.Sale)
		{
		}

		public DataQueryResult GetBookingChangeHistoryDescriptions(long bookingNumber)
		{
			// Rows come from a delegate over GetBookingChangeRows rather than being built here.
			// The two column names are read from the ColumnNameAttribute of the same DataField
			// values used in Columns, so names and fields stay paired in order.
			ArrayTableModel bookingChangeRows = new ArrayTableModel(
				() => GetBookingChangeRows(bookingNumber),
				new List<string>
				{ DataField.ChangeHistory_Timestamp.GetAttribute<ColumnNameAttribute>().Name,
					DataField.ChangeHistory_Description.GetAttribute<ColumnNameAttribute>().Name
				});

			DataQueryResult ret = new DataQueryResult(new DataQuery());
			ret.Columns = new ColumnInfo[]
			{
				new ColumnInfo {Field = new DbField(DataField.ChangeHistory_Timestamp)},
				new ColumnInfo {Field = new DbField(DataField.ChangeHistory_Description)}
			};
			ret.Result = bookingChangeRows;
			return ret;
		}

		private List<LazyTableDataRow> GetBookingChangeRows(long bookingNumber)
		{
			List<ChangeHistoryEntry> allChangeHistoryEntries = new List<ChangeHistoryEntry>();

			List<OperationPropertyChangeEntry> propertyChanges = BusinessDomain.DataAccessProvider.GetOperationPropertyChanges<OperationPropertyChangeEntry>(bookingNumber, OperationType.Booking);
			List<OperationChangeEntry> locationChanges = BusinessDomain.DataAccessProvider.GetOperationChanges<OperationChangeEntry>(bookingNumber, OperationType.Booking);
			List<PaymentChangeEntry> paymentChanges = Configuration.DataProviderExtender.GetBookingPaymentChanges<PaymentChangeEntry>(bookingNumber);
			List<OperationDetailChangeEntry> bookingLineChanges = BusinessDomain.DataAccessProvider.GetOperationDetailChanges<OperationDetailChangeEntry>(bookingNumber, OperationType.Booking);

			// Only location records with OperType below 1000 set the cutoff. HandleLocationChanges
			// treats the same records as location creations.
			List<OperationChangeEntry> filteredLocationChanges = locationChanges.Where(on => on.OperType < 1000L).ToList();
			// With no such records the cutoff stays DateTime.MinValue, so the RemoveAll calls
			// below remove nothing.
			DateTime oldestRowTimestamp = DateTime.MinValue;
			if (filteredLocationChanges.Count > 0)
			{
				oldestRowTimestamp = filteredLocationChanges.Min(on => on.CreatedAt);
			}
			// Truncates the cutoff to the whole second, e.g. 10:15:30.750 becomes 10:15:30.000.
			// Entries stamped earlier within that second are then kept.
			oldestRowTimestamp = oldestRowTimestamp.AddMilliseconds(-oldestRowTimestamp.Millisecond);

			locationChanges.RemoveAll(on => on.CreatedAt < oldestRowTimestamp);
			propertyChanges.RemoveAll(on => on.CreatedAt < oldestRowTimestamp);
			bookingLineChanges.RemoveAll(on => on.CreatedAt < oldestRowTimestamp);
			paymentChanges.RemoveAll(on => on.CreatedAt < oldestRowTimestamp);

			// All four lists are already trimmed to the cutoff, and each handler appends to the
			// same allChangeHistoryEntries list.
			ProcessPropertyChanges(locationChanges, propertyChanges, allChangeHistoryEntries, oldestRowTimestamp);
			HandleLocationChanges(locationChanges, propertyChanges, allChangeHistoryEntries);
			ProcessDetailChanges(bookingLineChanges, allChangeHistoryEntries, oldestRowTimestamp);
			ProcessPaymentChanges(paymentChanges, allChangeHistoryEntries, oldestRowTimestamp);

			HandleBookingSaleOperation(bookingNumber, allChangeHistoryEntries, oldestRowTimestamp);

			// Entries with an identical timestamp and description collapse to the first one seen,
			// so two handlers emitting the same text at the same instant yield one row.
			allChangeHistoryEntries = allChangeHistoryEntries.GroupBy(
				on => new { Timestamp = on.Timestamp, Description = on.Description })
					.Select(on => on.First()).OrderBy(on => on.Timestamp).ToList();

			return allChangeHistoryEntries.Select(on => new LazyTableDataRow(new object[] { on.Timestamp, on.Description })).ToList();
		}

		private void HandleLocationChanges(List<OperationChangeEntry> locationChanges, List<OperationPropertyChangeEntry> propertyChanges, List<ChangeHistoryEntry> allChangeHistoryEntries)
		{
			// Orders by UserRealTime, and for equal times puts the higher OperType first. The
			// pairwise comparison below depends on this order.
			List<OperationChangeEntry> orderedLocationChanges = locationChanges.OrderBy(on => on.UserRealTime)
				.ThenByDescending(on => on.OperType).ToList();
			if (orderedLocationChanges.Count == 0)
			{
				return;
			}
			foreach (OperationChangeEntry operationChange in orderedLocationChanges.Where(on => on.OperType < 1000L))
			{
				HandleLocationCreation(propertyChanges, allChangeHistoryEntries, operationChange);
			}
			// Compares each entry with the next. For locations A, A, B this adds one "from A to B"
			// entry, timestamped at the B entry's UserRealTime. Missing names fall back to
			// translated placeholders.
			for (int i = 0; i < orderedLocationChanges.Count - 1; i++)
			{
				OperationChangeEntry previousChange = orderedLocationChanges[i];
				OperationChangeEntry nextChange = orderedLocationChanges[i + 1];
				if (previousChange.LocationId != nextChange.LocationId)
				{
					allChangeHistoryEntries.Add(new ChangeHistoryEntry
					{
						Timestamp = nextChange.UserRealTime,
						Description = string.Format(Translator.GetString("Location changed from \"{0}\" to \"{1}\" by {2}."),
							previousChange.LocationName ?? Translator.GetString("unknown"),
							nextChange.LocationName ?? Translator.GetString("unknown"),
							nextChange.UserName ?? Translator.GetString("Deleted user"))
					});
				}
			}
		}

		/// <summary>
		/// Every call receives the same propertyChanges. Each creation entry therefore shows the
		/// same dates and quantities and differs only in location, user and CreatedAt.
		/// </summary>
		private static void HandleLocationCreation(List<OperationPropertyChangeEntry> propertyChanges, List<ChangeHistoryEntry> allChangeHistoryEntries, OperationChangeEntry operationChange)
		{
			List<OperationPropertyChangeEntry> orderedPropertyChanges = propertyChanges.OrderBy(on => on.UserRealTime)
				.ThenByDescending(on => on.OperType).ToList();
			// Takes the first CheckOutAt and CheckInAt values in time order. If either is absent,
			// no creation entry is added.
			DateTime? startTs = orderedPropertyChanges.FirstOrDefault(on => on.Key == EntityPropertyKey.CheckOutAt.ToString())?.DateValue;
			DateTime? endTs = orderedPropertyChanges.FirstOrDefault(on => on.Key == EntityPropertyKey.CheckInAt.ToString())?.DateValue;
			if (startTs == null || endTs == null)
			{
				return;
			}
			// A missing Qty or BookedQty counts as 0. The extra-units sentence appears only when
			// BookedQty is positive.
			long qty = orderedPropertyChanges.FirstOrDefault(on => on.Key == ReportParamInternalName.Qty.ToString())?.IntValue ?? 0;
			long extraQty = orderedPropertyChanges.FirstOrDefault(on => on.Key == EntityPropertyKey.BookedQty.ToString())?.IntValue ?? 0;

			List<string> descriptionLinesList = new List<string>
			{
				string.Format(Translator.GetString("Planned {0} units"), qty)
			};
			if (extraQty > 0)
			{
				descriptionLinesList.Add(string.Format(Translator.GetString("{0} extra units needed."), extraQty));
			}

			allChangeHistoryEntries.Add(new ChangeHistoryEntry
			{
				Timestamp = operationChange.CreatedAt,
				Description = string.Format(Translator.GetString("Location \"{0}\" created for {1} to {2}.{3}.{4}"),
					operationChange.LocationName ?? "unknown",
					BusinessDomain.GetFormattedDate(startTs.Value),
					BusinessDomain.GetFormattedDate(endTs.Value),
					string.Join("  ", descriptionLinesList),
					operationChange.UserName ?? Translator.GetString("Deleted user"))
			});
		}

		/// <summary>
		/// Adds document changes for every sale linked to the booking. It stops quietly when the
		/// booking is not found or has no sales.
		/// </summary>
		private void HandleBookingSaleOperation(long bookingNumber, List<ChangeHistoryEntry> allChangeHistoryEntries, DateTime oldestRowTimestamp)
		{
			DateTime timestamp = oldestRowTimestamp;
			Booking booking = Booking.GetById(bookingNumber);
			List<Sale> bookingSales = booking?.AllSales;
			if (bookingSales == null || bookingSales.Count == 0)
			{
				return;
			}
			foreach (Sale booingSale in bookingSales)
			{
				// Keeps only document changes at or after the same cutoff used for the booking's
				// own changes, before handing them to ProcessDocumentChanges.
				List<DocumentChangeEntry> documentChangeEntriesWaybill = BusinessDomain.DataAccessProvider.GetOperationDocumentChanges<DocumentChangeEntry>(booingSale.Id, OperationType.Sale)
					.Where(on => (on.CreatedAt >= timestamp)).ToList();
				ProcessDocumentChanges(documentChangeEntriesWaybill, allChangeHistoryEntries, timestamp);
			}
		}
	}
}
