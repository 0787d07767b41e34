/*
 * Declares the data-access contract for advanced warehouse documents (credit and debit notes,
 * returns, proforma invoices, transformations, warranty cards, write-offs, consignments, purchase
 * returns, orders and offers), plus price-in maintenance. Most document groups share one pattern:
 * a generic listing method returning a LazyListModel or IManageableListModel, an AddUpdate method
 * taking a header object and an array of detail objects, and a report turning a DataQuery into a
 * DataQueryResult. Callers pick model types through generic parameters, while headers and details
 * travel as untyped objects.
 */
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business.Operations;
using System.Collections.Generic;

namespace Warehouse.AdvancedOperations.Data
{
	/// <summary>
	/// Passed to GetConsignmentDetails to choose how details are retrieved; Default is explicitly
	/// 0, so Group and CalculateRemainders get 1 and 2 by implicit numbering.
	/// </summary>
	public enum RetrievalMode
	{
		Default = 0,
		Group,
		CalculateRemainders,		
	}

	public interface IDataAccessExtender
	{
		/// <summary>
		/// Settable, so the DataProvider an implementation works through can be replaced after
		/// construction.
		/// </summary>
		DataProvider Provider { get; set; }
		
		//Credit notes
		long? GetDocumentNumberForOperation(long operationNumber, long operationType);
		LazyListModel<T> GetAllCreditNotes<T>(DataQuery dataQuery);
		T GetCreditNoteDocumentById<T>(long id);
		void AddUpdateCreditNote(object noteObject, object[] noteDetailObjects, bool allowNegativeQty);
		/// <summary>
		/// Besides the note object, takes a document number length and a flag for creating a new
		/// id; AddDebitNoteDocument has the same shape.
		/// </summary>
		void AddCreditNoteDocument(object noteObject, int docNumberLen, bool createNewId);
		void DeleteCreditNoteDocument(long noteNumber);
		DataQueryResult ReportCreditNotesIssued(DataQuery querySet);
		
		//Debit notes
		LazyListModel<T> GetAllDebitNotes<T>(DataQuery dataQuery);
		T GetDebitNoteDocumentById<T>(long id);
		/// <summary>
		/// Unlike the credit note variant, also takes a DataField for the price-out field, as the
		/// return and consignment return methods do.
		/// </summary>
		void AddUpdateDebitNote(object noteObject, object[] noteDetailObjects, bool allowNegativeQty, DataField priceOutField);
		void AddDebitNoteDocument(object noteObject, int docNumberLen, bool createNewId);
		void DeleteDebitNoteDocument(long noteNumber);
		DataQueryResult ReportDebitNotesIssued(DataQuery querySet);
		
		//Returns
		LazyListModel<T> GetAllReturns<T>(DataQuery dataQuery);
		void AddUpdateReturn(object returnObject, object[] returnDetailObjects, bool allowNegativeQty, DataField priceOutField);		
	    DataQueryResult ReportReturns(DataQuery querySet);		
		
		//Proforma invoices
		LazyListModel<T> GetAllProformaInvoices<T>(DataQuery dataQuery);
		void AddUpdateProformaInvoice(object invoiceObject, object[] invoiceDetailObjects);
		DataQueryResult ReportProformaInvoices(DataQuery querySet);

		//Transformations
		LazyListModel<T> GetAllTransformations<T>();
		T GetTransformationById<T>(long transformationId);
		void AddUpdateTransformation(object transformationObject);
		void DeleteTransformation(long transformationId);

		//Warranty cards
		LazyListModel<T> GetAllWarrantyCards<T>(DataQuery dataQuery);
		void AddUpdateWarrantyCard(object warrantyCard, object[] details);
		DataQueryResult ReportWarrantyCards(DataQuery querySet);
		
		//Write offs
		LazyListModel<T> GetAllWriteOffs<T>(DataQuery dataQuery);
		void AddUpdateWriteOff(object writeOff, object[] details, bool allowNegativeQuantities);
		/// <summary>
		/// The only report method with an extra flag beside its DataQuery.
		/// </summary>
		DataQueryResult ReportWriteOffs(DataQuery querySet, bool usePriceIn);

        // Transfer Sales
        IManageableListModel<T> GetAllConsignments<T>(DataQuery dataQuery, bool all = false);
        void AddUpdateConsignment(object consignment, object[] details, bool allowNegativeQuantities);
        LazyListModel<T> GetConsignmentDetails<T>(RetrievalMode mode, long operationId, long partnerId, long locationId);
        DataQueryResult ReportConsignments(DataQuery querySet);
        DataQueryResult ReportConsigneesDebt(DataQuery querySet);
        DataQueryResult ReportConsignmentsFlow(DataQuery querySet);
        long GetLastConsignmentInvoiceNumber(long operationNumber);
        Dictionary<long, long> GetConsignmentIDsWithInvoicedSales();

        // Consignment returns
        IManageableListModel<T> GetAllConsignmentReturns<T>(DataQuery dataQuery);
        void AddUpdateConsignmentReturn(object consignmentReturn, object[] details, bool allowNegativeQuantities, DataField priceOutField);
        void DeleteSalesOfClosedConsignments();
        // Purchase returns
        IManageableListModel<T> GetAllPurchaseReturns<T>(DataQuery dataQuery);
        void AddUpdatePurchaseReturn(object purchaseReturn, object[] purchaseReturnDetails, bool allowNegativeQuantities);
        DataQueryResult ReportPurchaseReturns(DataQuery dataQuery);
        
		//Sales orders
		LazyListModel<T> GetAllSalesOrders<T>(DataQuery dataQuery);
		void AddUpdateSalesOrder(object orderObject, object[] orderDetailObjects);
		DataQueryResult ReportSalesOrders(DataQuery querySet);
		
		//Purchase orders
		LazyListModel<T> GetAllPurchaseOrders<T>(DataQuery dataQuery);
		void AddUpdatePurchaseOrder(object orderObject, object[] orderDetailObjects);
		DataQueryResult ReportPurchaseOrders(DataQuery querySet);
		
		// Offers
		LazyListModel<T> GetAllOffers<T>(DataQuery dataQuery);
		void AddUpdateOffer (object offerObject, object[] offerDetailObjects);
		DataQueryResult ReportOffers (DataQuery querySet);


		// Misc
		List<ObjectsContainer<int, int, System.DateTime, OperationType, int>> GetOutputOperationDetails<T>
			(System.DateTime fromDate, System.DateTime toDate);
		void UpdateOperationDetailPriceIn(int detailId, ItemsManagementType itemsManagementType);
		/// <summary>
		/// Overload keyed by a long detail id that receives old and new price-in and VAT-in values,
		/// whereas the int overload gets only the items management type.
		/// </summary>
		void UpdateOperationDetailPriceIn (
			long detailId, double oldPriceIn, double oldVatIn, double priceIn, double vatIn);
		void RecalculateItemPriceIn(int itemId, ItemsManagementType itemsManagementType);
		void RecalculateItemsPriceIn(ItemsManagementType itemsManagementType);
		/// <summary>
		/// Takes quantity and currency precision alongside the availability and price-in for an
		/// item at a location.
		/// </summary>
		void SetItemAvailability (long itemId, long locationId, double availability, 
			double priceIn, int quantityPrecision, int currencyPrecision);
	}
}
