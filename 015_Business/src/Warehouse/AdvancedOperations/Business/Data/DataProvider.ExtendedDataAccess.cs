#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Localization;
using Warehouse.Data;
using Warehouse.Data.Model;

#endregion

namespace Warehouse.AdvancedOperations.Business.Data
{
  /// <summary>
  /// Data access contract for extended documents, bookings, CRM and database maintenance, exposed
  /// to the business layer.
  /// </summary>
  public interface IDataAccessExtender
  {
    #region Public Properties

    /// <summary>
    /// The provider this extender works through.
    /// </summary>
    DataProvider Provider { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets all credit notes objects
    /// </summary>
    /// <returns>List of credit notes objects</returns>
    LazyListModel<T> GetAllCreditNotes<T>(DataQuery dataQuery);

    /// <summary>
    /// Returns credit note object from the internal database with the specified id.
    /// </summary>
    T GetCreditNoteDocumentById<T>(long id);

    /// <summary>
    /// Returns credit note object from the internal database with the specified number.
    /// </summary>
    T GetCreditNoteDocumentByNumber<T>(long number);

    /// <summary>
    /// Returns credit notes with the specified external number
    /// </summary>
    T[] GetAllCreditNoteDocumentsByExternalNumber<T>(long number);

    /// <summary>
    /// Runs the issued credit notes report for the given query.
    /// </summary>
    DataQueryResult ReportCreditNotesIssued(DataQuery querySet);
    /// <summary>
    /// Gets all debit notes objects
    /// </summary>
    /// <returns>List of debit notes objects</returns>
    LazyListModel<T> GetAllDebitNotes<T>(DataQuery dataQuery);

    /// <summary>
    /// Returns debit note object from the internal database with the specified id.
    /// </summary>
    T GetDebitNoteDocumentById<T>(long id);

    /// <summary>
    /// Returns debit note object from the internal database with the specified number.
    /// </summary>
    T GetDebitNoteDocumentByNumber<T>(long number);

    /// <summary>
    /// Returns debit notes with the specified external number
    /// </summary>
    T[] GetAllDebitNoteDocumentsByExternalNumber<T>(long number);

    /// <summary>
    /// Runs the issued debit notes report for the given query.
    /// </summary>
    DataQueryResult ReportDebitNotesIssued(DataQuery querySet);
    /// <summary>
    /// Gets all returns.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllReturns<T>(DataQuery dataQuery);

    /// <summary>
    /// Reports the returns in the internal database.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportReturns(DataQuery querySet);

    /// <summary>
    /// Gets all proforma invoices objects.
    /// </summary>
    LazyListModel<T> GetAllProformaInvoices<T>(DataQuery dataQuery);

    /// <summary>
    /// Runs the proforma invoices report for the given query.
    /// </summary>
    DataQueryResult ReportProformaInvoices(DataQuery querySet);
    /// <summary>
    /// Gets all warranty cards objects
    /// </summary>
    /// <returns>List of warranty cards objects</returns>
    LazyListModel<T> GetAllWarrantyCards<T>(DataQuery dataQuery);

    /// <summary>
    /// Runs the warranty cards report for the given query.
    /// </summary>
    DataQueryResult ReportWarrantyCards(DataQuery querySet);
    /// <summary>
    /// Gets all CRM activities objects
    /// </summary>
    /// <returns>List of CRM activities objects</returns>
    LazyListModel<T> GetAllCrmActivities<T>(DataQuery dataQuery, CrmActivitySearchSources sources, string[] customFieldKeys);

    /// <summary>
    /// Runs the CRM activities report for the given query.
    /// </summary>
    DataQueryResult ReportCrmActivities(DataQuery querySet);
    /// <summary>
    /// Gets all wastes.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllWastes<T>(DataQuery dataQuery);

    /// <summary>
    /// Reports the wastes.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportWastes(DataQuery querySet, bool usePriceIn);
    /// <summary>
    /// Gets all write-offs.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllWriteOffs<T>(DataQuery dataQuery);

    /// <summary>
    /// Reports the write-offs.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportWriteOffs(DataQuery querySet, bool usePriceIn);
    /// <summary>
    /// Gets all consignments.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    /// <param name="includeIncomplete">if set to <c>true</c> [include incomplete].</param>
    IManageableListModel<T> GetAllConsignments<T>(DataQuery dataQuery, bool includeIncomplete = false);

    /// <summary>
    /// Adds or updates a consignment or update a consignment return.
    /// </summary>
    /// <param name="consignment">The consignment to add or update.</param> 
    /// <param name="details">The consignment details.</param>
    /// <param name="subtractRestaurantOrders">if set to <c>true</c> it will subtract restaurant orders.</param>
    /// <param name="allowNegativeQuantities">If set to <c>true</c> it will allow negative quantities.</param> 
    /// <param name="itemsManagementType">Type of item management signifying how is the warehouse managing their goods.</param>
    void AddUpdateConsignment<T>(object consignment, IEnumerable<T> details, bool subtractRestaurantOrders,
      bool allowNegativeQuantities, ItemsManagementType itemsManagementType) where T : class;

    /// <summary>
    /// Gets consignment details for one operation, partner and location in the given retrieval
    /// mode.
    /// </summary>
    LazyListModel<T> GetConsignmentDetails<T>(RetrievalMode mode, long operationId, long partnerId, long locationId);

    /// <summary>
    /// Runs the consignments report.
    /// </summary>
    DataQueryResult ReportConsignments(DataQuery querySet);

    /// <summary>
    /// Runs the report of debts owed by consignees.
    /// </summary>
    DataQueryResult ReportConsigneesDebt(DataQuery querySet);

    /// <summary>
    /// Runs the consignments flow report.
    /// </summary>
    DataQueryResult ReportConsignmentsFlow(DataQuery querySet);

    /// <summary>
    /// Gets the last consignment invoice number for the given operation number.
    /// </summary>
    long GetLastConsignmentInvoiceNumber(long operationNumber);

    /// <summary>
    /// Gets all consignment returns.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllConsignmentReturns<T>(DataQuery dataQuery);

    /// <summary>
    /// Deletes the sales of closed consignments.
    /// </summary>
    /// <param name="date">Operations will be deleted only up to this date.</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteSalesOfClosedConsignments(DateTime date, long locationId, bool globalDeletion, ManualResetEvent stopEvent);

    /// <summary>
    /// Gets all purchase returns.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllPurchaseReturns<T>(DataQuery dataQuery);

    /// <summary>
    /// Reports the purchase returns.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    DataQueryResult ReportPurchaseReturns(DataQuery dataQuery);
    /// <summary>
    /// Gets all sales orders.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllSalesOrders<T>(DataQuery dataQuery);

    /// <summary>
    /// Reports the sales orders.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportSalesOrders(DataQuery querySet);

    /// <summary>
    /// Reports the sales orders by total.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportSalesOrdersByTotal(DataQuery querySet);
    /// <summary>
    /// Gets all purchase orders.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllPurchaseOrders<T>(DataQuery dataQuery);

    /// <summary>
    /// Reports the purchase orders.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportPurchaseOrders(DataQuery querySet);

    /// <summary>
    /// Reports the purchase orders by total.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportPurchaseOrdersByTotal(DataQuery querySet);
    /// <summary>
    /// Get all offers.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    LazyListModel<T> GetAllOffers<T>(DataQuery dataQuery);

    /// <summary>
    /// Reports the offers.
    /// </summary>
    /// <param name="querySet">The query set.</param>
    DataQueryResult ReportOffers(DataQuery querySet);
    /// <summary>
    /// Gets all bookings.
    /// </summary>
    /// <param name="locationId">The location id.</param>
    /// <param name="customerId">The customer id.</param>
    /// <param name="userId">The user id.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    IManageableListModel<T> GetAllBookings<T>(long? locationId, long? customerId, long? userId, DateTime? from, DateTime? to,
      bool? loadBlockings, int? resultsLimit, string bookingArrivalKey, string bookingDepartureKey, string bookingStatusKey);

    /// <summary>
    /// Gets booking usages in the date range; custom field keys tell it where arrival, departure,
    /// status and location type are stored.
    /// </summary>
    LazyListModel<T> GetAllBookingUsages<T>(DateTime? from, DateTime? to, string bookingArrivalKey,
      string bookingDepartureKey, string bookingStatusKey, string bookingLocationTypeIdKey);

    /// <summary>
    /// Sets the booking location type for each location; the dictionary maps location id to
    /// location type id.
    /// </summary>
    void UpdateBookingLocationTypeForLocation(Dictionary<long, long> locationsToLocationTypeIds, string bookingLocationTypeKey);

    /// <summary>
    /// Returns a mapping from location id to location type id for the given locations and location
    /// tags.
    /// </summary>
    Dictionary<long, long> GetLocationTypeMappings(long[] locationIds, long[] locationTagIds);

    /// <summary>
    /// Runs the bookings report; the key and column name arguments say which custom fields and
    /// output columns hold each booking value.
    /// </summary>
    DataQueryResult ReportBookings(DataQuery querySet, string bookingStatusKey, string bookingAdultsKey, string bookingArrivalKey, 
      string bookingChildrenKey, string bookingDepartureKey, string bookingRateTypeKey, string objectColumnName,
      string objectGroupColumnName, string objectTagsColumnName);

    /// <summary>
    /// Runs the booking due amounts report, using the arrival and departure keys to find the stay
    /// dates.
    /// </summary>
    DataQueryResult ReportBookingDueAmounts(DataQuery querySet, string bookingArrivalKey, string bookingDepartureKey);

    /// <summary>
    /// Runs the bookable locations report; dailyBooking chooses between daily and non-daily
    /// booking.
    /// </summary>
    DataQueryResult ReportBookableLocations(DataQuery querySet, bool dailyBooking, List<long> allLocationTypeTagIds, 
      string bookingArrivalKey, string bookingDepartureKey, string bookingStatusKey, string objectColumnName, 
      string objectGroupColumnName, string objectTagsColumnName);

    /// <summary>
    /// Runs the booked guests summary, with adult and child counts and partner country read through
    /// the given keys.
    /// </summary>
    DataQueryResult ReportBookedGuestsSummary(DataQuery querySet, string bookingArrivalKey, string bookingDepartureKey, 
      string bookingAdultsKey, string bookingChildrenKey, string attachedPartnerKey, string partnerCountryTypeId);

    /// <summary>
    /// Runs the booked guests details report; partner country, document, gender and birthday are
    /// read through the given type ids.
    /// </summary>
    DataQueryResult ReportBookedGuestsDetails(DataQuery querySet, string bookingArrivalKey, string bookingDepartureKey, string attachedPartnerKey,
      string partnerCountryTypeId, string partnerDocumentCountryTypeId, string partnerDocumentTypeId, string partnerGenderTypeId,
      string partnerBirthdayTypeId);

    /// <summary>
    /// Runs the booked guests ESTI report for the location with the given uid.
    /// </summary>
    DataQueryResult ReportBookedGuestsESTI(DataQuery querySet, string locationUid, string bookingArrivalKey, string bookingDepartureKey, 
      string attachedPartnerKey, string parentOperationKey, string bookingAdultsKey, string partnerCountryTypeId, 
      string partnerDocumentCountryTypeId, string partnerDocumentTypeId, string partnerGenderTypeId, string partnerBirthdayTypeId,
      string bookingChildrenKey);

    /// <summary>
    /// Runs the housekeeping report, reading location status through the given type id.
    /// </summary>
    DataQueryResult ReportHousekeeping(DataQuery querySet, List<long> allLocationTypeTagIds, string locationStatusTypeId, 
      string bookingArrivalKey, string bookingDepartureKey, string bookingStatusKey, string objectColumnName, 
      string objectGroupColumnName, string objectTagsColumnName);

    /// <summary>
    /// Runs the booking occupancy report for the given object types; perMonth groups results by
    /// month.
    /// </summary>
    DataQueryResult ReportBookingOccupancy(DataQuery querySet, string bookingStatusKey, string bookingArrivalKey,
      string bookingDepartureKey, string bookingLocationTypeKey, long[] objectTypeIds, bool perMonth);

    /// <summary>
    /// Runs the booking meals report by date, counting each meal through its adult and child item
    /// ids.
    /// </summary>
    DataQueryResult ReportBookingMealsByDate(DataQuery querySet, long breakfastItemId, long breakfastChildItemId, long lunchItemId,
      long lunchChildItemId, long dinnerItemId, long dinnerChildItemId);

    /// <summary>
    /// Gets the payment changes of the booking with the given operation number.
    /// </summary>
    List<T> GetBookingPaymentChanges<T>(long operationNumber);
    /// <summary>
    /// Gets the operations details summary.
    /// </summary>
    /// <param name="fromDate">From date.</param>
    /// <param name="toDate">To date.</param>
    List<T> GetOperationDetailsSummary<T>(DateTime? fromDate, DateTime? toDate, int? limit);

    /// <summary>
    /// Gets the first operation date.
    /// </summary>
    DateTime? GetFirstOperationDate();

    /// <summary>
    /// Gets the last operation date.
    /// </summary>
    DateTime? GetLastOperationDate();

    /// <summary>
    /// Updates prices in all operation details with the specified ids
    /// </summary>
    /// <param name="idValues">Ids of the operation details to update.</param>
    /// <param name="newPriceIn">The new price in value.</param>
    void UpdateOperationDetailsPriceIn(IList<long> idValues, double newPriceIn);

    /// <summary>
    /// Updates the VAT in to GoodsIn VAT or GoodsIn VAT included for all the operation details after the specified date where the Operation Type is not in the exclude list.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="excludeOperations">The operations to exclude.</param>
    /// <param name="vatIncluded">if set to <c>true</c> the new GoodsIn VAT included.</param>
    void UpdateOperationDetailsVatIn(DateTime date, OperationType[] excludeOperations, bool vatIncluded);

    /// <summary>
    /// Updates the goods availability in store.
    /// </summary>
    /// <param name="itemId">The item ID.</param>
    /// <param name="locationId">The location ID.</param>
    /// <param name="availability">The availability.</param>
    /// <param name="priceIn">The price in.</param>
    /// /// <param name="quantityPrecision">The precision of the <see cref="StoreAvailability.Availability" /> data field.</param>
    void SetItemAvailability(long itemId, long locationId, double availability, double priceIn, int quantityPrecision);

    /// <summary>
    /// Like SetItemAvailability, but for a single lot; it returns a long and also takes the
    /// purchase currency precision.
    /// </summary>
    long SetItemLotAvailability(long itemId, long locationId, double availability, double priceIn, string lot, long lotId,
      int quantityPrecision, int purchaseCurrencyPrecision);

    /// <summary>
    /// Deletes the availabilities for the given location ids
    /// </summary>
    /// <param name="storeIds">The store ids for which to delete availabilities</param>
    void DeleteItemAvailability(params long[] storeIds);

    /// <summary>
    /// Gets the location ids for which operations exists before a date.
    /// </summary>
    /// <param name="date">The date.</param>
    List<long> GetUsedLocationIdsBefore(DateTime date);

    /// <summary>
    /// Deletes operation number reservations; the stop event lets a caller end the run early.
    /// </summary>
    void DeleteOperationNumberReservations(ManualResetEvent stopEvent);

    /// <summary>
    /// Gets the operation availability items as of now for the specified location.
    /// </summary>
    /// <param name="locationId">The location id.</param>
    /// <param name="itemId">The Item ID</param>
    List<ObjectsContainer<long /*Item.ID*/, long /*Store[Availability].LocationID*/, double /*Store.Availability*/, double /*Store.PriceIn*/
      , double /*Store.PriceInAccModel*/, long/*LotID*/, string/*Lot*/, long/*Item.SupplierID*/>> GetStoreAvailability(long? locationId = null, long? itemId = null, double? priceIn = null, long? lotId = null, string lot = null,
      int? purchaseCurrencyPrecision = null, params long[] locationIds);

    /// <summary>
    /// Gets the operations availability items at a specific date for a given location or for all locations.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="locationIds">The location ids.</param>
    List<ObjectsContainer<long /*Item.ID*/, long /*OperationDetail[Availability].OriginID*/, double /*OperationDetail[Availability].PriceIn*/, double /*OperationDetail[Availability].PriceInAccModel*/
      , double /*OperationDetail[Availability].ActualAvailability*/, long/*LotID*/, string/*Lot*/>> GetOperationsAvailabilityAt(DateTime? date, bool useLots, params long[] locationIds);

    /// <summary>
    /// Gets the date of the latest payment for any operation at the specified date.
    /// </summary>
    /// <param name="date">The date.</param>
    DateTime? GetLastPaymentDateForOperationsAt(DateTime date);

    /// <summary>
    /// Gets the debt amount for all partners at the specified date.
    /// </summary>
    /// <param name="date">The date.</param>
    List<ObjectsContainer<long /*ID*/, double /*Debt*/>> GetPartnersDebtAt(DateTime date);

    /// <summary>
    /// Gets cash book payment balances at the date, grouped by operation type, location, partner
    /// and employee.
    /// </summary>
    List<ObjectsContainer<double /*Amount*/, int /*OperationType*/, long /*LocationID*/, long /*PartnerID*/, long/* EmployeeID*/>> GetCashBookPaymentBalancesAt(DateTime date);

    /// <summary>
    /// Deletes the payable operations before date.
    /// </summary>
    /// <param name="date">Operations will be deleted only up to this date.</param>
    /// <param name="onlyPaid">Works for payable documents. If set to <c>true</c> only paid documents will be deleted.</param>
    /// <param name="onlyWithManagerEndOfDayReport">if set to <c>true</c> will delete only transactions with manager reports, otherwise deletes all transactions up to the date whether depositions are made or not.</param>
    /// <param name="keepWithCashReceipts">if set to <c>true</c> [keep with cash receipts].</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeletePayableOperationsBefore(DateTime date, bool onlyPaid, bool onlyWithManagerEndOfDayReport, bool keepWithCashReceipts, long locationId, bool globalDeletion, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes the non payable operations before date.
    /// </summary>
    /// <param name="date">Operations will be deleted only up to this date.</param>
    /// <param name="onlyWithManagerEndOfDayReport">if set to <c>true</c> [only with manager end of day report].</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteNonPayableOperations(DateTime date, bool onlyWithManagerEndOfDayReport, long locationId, bool globalDeletion, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes onlye the transfers before date.
    /// </summary>
    /// <param name="date">Transfers will be deleted only up to this date.</param>
    /// <param name="locationIds">Locations from which to delete.</param>
    /// <param name="globalDeletion">true if all the locations should be considered.</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteTransfers(DateTime date, long[] locationIds, bool globalDeletion, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes only the advances before date.
    /// </summary>
    /// <param name="date">Advances will be deleted only up to this date.</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteAdvances(DateTime date, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes only the ecr receipts before date.
    /// </summary>
    /// <param name="date">Receipts will be deleted only up to this date.</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteECRReceipts(DateTime date, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes only the application log entries before date.
    /// </summary>
    /// <param name="date">Entries will be deleted only up to this date.</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteApplicationLogEntries(DateTime date, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes only transformations before the specified date.
    /// </summary>
    /// <param name="date">Transformations will be deleted only up to this date.</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteTransformations(DateTime date, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes only the item's price history before teh specified date.
    /// </summary>
    /// <param name="date">Items will be deleted only up to this date.</param>
    /// <param name="stopEvent">Used to notified the method that it should stop</param>
    void DeleteItemsPricesHistory(DateTime date, ManualResetEvent stopEvent);

    /// <summary>
    /// Deletes the artifact records before date excluding open cashbook artifacts.
    /// </summary>
    /// <param name="date">The cutoff date (strictly before).</param>
    /// <param name="stopEvent">Used to notified the method that it should stop.</param>
    void DeleteArtifacts(DateTime date, ManualResetEvent stopEvent);

    /// <summary>
    /// Gets the cash, card and balance for average parity of the cash book entries.
    /// </summary>
    /// <param name="locationId">The location id.</param>
    ObjectsContainer<double, double> GetCashBookBalances(long locationId);

    /// <summary>
    /// Deletes all the cashbook entries before a date for a specifed location.
    /// </summary>
    /// <param name="date">The date until which to delete cash book entries.</param>
    /// <param name="locationId">The location id.</param>
    void DeleteCashBookEntries(DateTime date, long locationId);

    /// <summary>
    /// Deletes all local period adjustments.
    /// </summary>
    void DeleteLocalPeriodAdjustments();

    /// <summary>
    /// Adds the specified Operation to the internal database.
    /// </summary>
    /// <param name="operation">The Operation to add.</param>
    /// <param name="details">The Operation details to add.</param>
    void AddUpdateOperation(object operation, IEnumerable<object> details);

    /// <summary>
    /// Adds or updates the specified payments in the internal database.
    /// </summary>
    /// <param name="payments">The payments to add or update.</param>
    void AddUpdatePayments(IEnumerable<object> payments);

    /// <summary>
    /// Rebuilds the internal database indexes and updates the database stats after deleting operations.
    /// </summary>
    void OptimizeDatabaseAfterDelete();

    /// <param name="locationIds">Array of location ids to filter by. If null or empty array is passed it will not be applied</param>
    /// <param name="startDate">The start date for the summary</param>
    /// <param name="endDate">The end date for the summary</param>
    /// <param name="itemIds">Array of items to filter by. If null or empty array is passed it will not be applied</param>
    /// <param name="itemGroupIds">Array of items groups to filter by. If null or empty array is passed it will not be applied</param>
    /// <param name="itemTagIds">Array of items tags to filter by. If null or empty array is passed it will not be applied</param>
    List<T> GetSalesDescription<T>(long[] locationIds, DateTime startDate, DateTime endDate, long[] itemIds = null,
      long[] itemGroupIds = null, long[] itemTagIds = null);

    /// <summary>
    /// Gets item availabilities at the date; null item, group and tag filters leave the result
    /// unfiltered on them.
    /// </summary>
    List<T> GetItemAvailabilitiesAtDate<T>(long[] locationIds, DateTime date,
      long[] itemIds = null, long[] itemGroupIds = null, long[] itemTagIds = null);

    /// <summary>
    /// Gets pending purchase order items in the date range, limited to the given statuses.
    /// </summary>
    List<T> GetPendingPurchaseOrderItems<T>(DateTime startDate, DateTime endDate, long[] locationIds, long[] itemIds,
      long[] itemGroupIds, long[] itemTagIds, OperationStatus[] statuses);

    /// <summary>
    /// Counts operations that reference the item, for example before deleting it.
    /// </summary>
    long GetOperationsCountByItemId(long itemId);

    /// <summary>
    /// Lists the type and id of every operation that references the item.
    /// </summary>
    List<ObjectsContainer<OperationType /*OperationType*/, long /*OperationId*/>> GetAllOperationsByItemId(long itemId);

    /// <summary>
    /// Runs the operations summary for the given types, returning at most maxRows rows.
    /// </summary>
    DataQueryResult ReportOperationsSummary(DataQuery querySet, int maxRows, OperationType[] operationTypes);

    /// <summary>
    /// Gets all sale descriptions.
    /// </summary>
    /// <param name="dataQuery">The data query.</param>
    IManageableListModel<T> GetAllSaleDescriptions<T>(DataQuery dataQuery);

    /// <summary>
    /// Re-enumerates all operations and operation details for the given period
    /// </summary>
    /// <param name="operType">The operation type.</param>
    /// <param name="locationId">The location id.</param>
    /// <param name="startNumber">The start number.</param>
    /// <param name="endNumber">The end number.</param>
    void ReEnumerateOperations(OperationType operType, long locationId, long startNumber, long endNumber);

    /// <summary>
    /// Recalculates all currency exchange rates with the conversion rate when switching primary and
    /// secondary currency.
    /// </summary>
    void UpdateAllCurrenciesExchangeRates(double conversionRate, long primaryCurrencyId,
      long secondaryCurrencyId);

    /// <summary>
    /// Update the preferred currency on all partners that have the preferred currency applied.
    /// </summary>
    /// <param name="primaryId">The primary id.</param>
    /// <param name="secondaryId">The secondary id.</param>
    void UpdatePartnerPreferredCurrency(long primaryId, long secondaryId);

    /// <summary>
    /// Updates the prices of all goods based on the passed exchange rate
    /// </summary>
    /// <param name="exchangeRate">The exchange rate to use for the current calculation.</param>
    void UpdateGoodsPrices(double exchangeRate);

    /// <summary>
    /// Updates the goods properties item location prices.
    /// </summary>
    /// <param name="exchangeRate">The exchange rate.</param>
    void UpdateGoodsPropertiesItemLocationPrice(double exchangeRate);

    /// <summary>
    /// Updates the prices of all goods in the local stores based on the passed exchange rate
    /// </summary>
    /// <param name="exchangeRate">The exchange rate to use for the current calculation.</param>
    void UpdateStorePrices(double exchangeRate);

    /// <summary>
    /// Gets the promotion operation dates.
    /// </summary>
    List<DateTime> GetPromotionOperationDates();

    /// <summary>
    /// Updates the promotion operations by date.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="stopEvent">The stop event.</param>
    void UpdatePromotionOperationsByDate(DateTime date, double exchangeRate, long primaryCurrencyId, long secondaryCurrencyId, double secondaryNewRate, ManualResetEvent stopEvent);

    /// <summary>
    /// Gets the advance payment dates.
    /// </summary>
    List<DateTime> GetAdvancePaymentDates();

    /// <summary>
    /// Updates the advance payments by date.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="stopEvent">The stop event.</param>
    void UpdateAdvancePaymentsByDate(DateTime date, double exchangeRate, long primaryCurrencyId, long secondaryCurrencyId, double secondaryNewRate, ManualResetEvent stopEvent);

    /// <summary>
    /// Gets all dates of operations which exist. 
    /// </summary>
    /// <param name="excludePromotions">If set to <c>true</c> no promotion operations dates will be returned.</param>
    List<DateTime> GetOperationDates(bool excludePromotions = true);

    /// <summary>
    /// Updates the operations by date.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="stopEvent">The stop event.</param>
    void UpdateOperationsByDate(DateTime date, double exchangeRate, long primaryCurrencyId, long secondaryCurrencyId, double secondaryNewRate, ManualResetEvent stopEvent);

    /// <summary>
    /// Gets all payment dates.
    /// </summary>
    List<DateTime> GetPaymentDates();

    /// <summary>
    /// Updates the payments by date.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="stopEvent">The stop event.</param>
    void UpdatePaymentsByDate(DateTime date, double exchangeRate, long primaryCurrencyId, long secondaryCurrencyId, double secondaryNewRate, ManualResetEvent stopEvent);

    /// <summary>
    /// Gets all cash book entry dates.
    /// </summary>
    List<DateTime> GetCashBookDates();

    /// <summary>
    /// Updates the cash book by date.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="exchangeRate">The exchange rate.</param>
    /// <param name="stopEvent">The stop event.</param>
    void UpdateCashBookByDate(DateTime date, double exchangeRate, ManualResetEvent stopEvent);

    /// <summary>
    /// Updates the price rule formulas for all price rules using either base or secondary currency in any of the prices.
    /// </summary>
    /// <param name="conversionRate">The conversion rate.</param>
    void UpdatePriceRuleFormulas(double conversionRate);

    #endregion
  }
}
