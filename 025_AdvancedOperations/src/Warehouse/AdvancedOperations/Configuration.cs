using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Data;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.MySQL;
using Warehouse.Data.SQLite;

namespace Warehouse.AdvancedOperations
{
	/// <summary>
	/// Mono.Addins loads this class as a configuration add-in at the business configuration
	/// extension path.
	/// </summary>
	[Extension("/Warehouse/Business/Config")]
	public class Configuration : IConfigurationAddin
	{
		#region Static members

		/// <summary>
		/// Created on the first read of DataProviderExtender and reused for the rest of the
		/// process.
		/// </summary>
		static IDataAccessExtender dataProviderExtender;
		/// <summary>
		/// These flags are static and carry no ConfigurationMember attribute, so they are never
		/// saved. Each starts as false at every start of the process and is shared by all callers.
		/// </summary>
		static bool licenseLimitationWarningForConsignmentDisplayed;
		static bool licenseLimitationWarningForCreditNoteDisplayed;
		static bool licenseLimitationWarningForDebitNoteDisplayed;
		static bool licenseLimitationWarningForProformaInvoiceDisplayed;
		static bool licenseLimitationWarningForReturnDisplayed;
		static bool licenseLimitationWarningForWarrantyCardDisplayed;
		static bool licenseLimitationWarningForWriteOffDisplayed;
		static bool licenseLimitationWarningForTransformationDisplayed;
		static bool licenseLimitationWarningForRecalculatePriceInDisplayed;
		static bool licenseLimitationWarningForCashBookDisplayed;
		static bool licenseLimitationWarningForSalesOrderDisplayed;
		static bool licenseLimitationWarningForPurchaseOrderDisplayed;
		static bool licenseLimitationWarningForOfferDisplayed;
		static bool licenseLimitationWarningForItemTypeDisplayed;
		/// <summary>
		/// Only read when the active provider is neither the MySQL nor the SQLite one. It must then
		/// be set before DataProviderExtender is first read.
		/// </summary>
		static Type dataAccessExtenderType;
		#endregion

		#region Constructors

		#endregion

		#region Static properties

		/// <summary>
		/// Gets the operations migration addin instance
		/// </summary>
		public static Configuration Addin
		{
			get
			{
				// The add-in instance is looked up by its type in the application's add-in table.
				// The explicit cast throws if the stored object is of another type.
				return (Configuration)BusinessDomain.AppConfiguration.Addins[typeof (Configuration)];
			}
		}

		/// <summary>
		/// Gets the all operation types which can be transformed from.
		/// </summary>
		/// <value>The all transformable operations.</value>
		public static IList<KeyValuePair<OperationType, string>> AllTransformableOperations
		{
			get
			{
				// A new list is built on every read, so callers may sort or change it freely.
				// Unlike AllTransformationTargets, this list includes ProFormInvoice.
				var result = new List<KeyValuePair<OperationType, string>>
					{
						new KeyValuePair<OperationType, string>(OperationType.Invoice, Translator.GetOperationTypeName(OperationType.Invoice)),
						new KeyValuePair<OperationType, string>(OperationType.Purchase, Translator.GetOperationTypeName(OperationType.Purchase)),
						new KeyValuePair<OperationType, string>(
							OperationType.InternalConsumption, Translator.GetOperationTypeName(OperationType.InternalConsumption)),
						new KeyValuePair<OperationType, string>(OperationType.Offer, Translator.GetOperationTypeName(OperationType.Offer)),
						new KeyValuePair<OperationType, string>(OperationType.ProFormInvoice, Translator.GetOperationTypeName(OperationType.ProFormInvoice)),
						new KeyValuePair<OperationType, string>(OperationType.Consignment, Translator.GetOperationTypeName(OperationType.Consignment)),
						new KeyValuePair<OperationType, string>(
							OperationType.ConsignmentReturn, Translator.GetOperationTypeName(OperationType.ConsignmentReturn)),
						new KeyValuePair<OperationType, string>(OperationType.PurchaseReturn, Translator.GetOperationTypeName(OperationType.PurchaseReturn)),
						new KeyValuePair<OperationType, string>(OperationType.WriteOff, Translator.GetOperationTypeName(OperationType.WriteOff)),
						new KeyValuePair<OperationType, string>(OperationType.Service, Translator.GetOperationTypeName(OperationType.Service)),
						new KeyValuePair<OperationType, string>(OperationType.SalesOrder, Translator.GetOperationTypeName(OperationType.SalesOrder)),
						new KeyValuePair<OperationType, string>(
							OperationType.PurchaseOrder, Translator.GetOperationTypeName(OperationType.PurchaseOrder)),
						new KeyValuePair<OperationType, string>(OperationType.CreditNote, Translator.GetOperationTypeName(OperationType.CreditNote)),
						new KeyValuePair<OperationType, string>(OperationType.DebitNote, Translator.GetOperationTypeName(OperationType.DebitNote)),
						new KeyValuePair<OperationType, string>(OperationType.Return, Translator.GetOperationTypeName(OperationType.Return))
					};
				// The list is sorted by translated name, so its order follows the current UI
				// language, not the enum order. string.Compare here uses the current culture.
				result.Sort((a1, a2) => string.Compare(a1.Value, a2.Value));
				return result;
			}
		}//- AllTransformableOperations

		/// <summary>
		/// Gets the all operation types which can be transformed to.
		/// </summary>
		/// <value>The all transformation targets.</value>
		public static IList<KeyValuePair<OperationType, string>> AllTransformationTargets
		{
			get
			{
				// This list matches the source list except that ProFormInvoice is left out.
				// Entries from add-ins are appended below.
				var result = new List<KeyValuePair<OperationType, string>>
					{
						new KeyValuePair<OperationType, string>(OperationType.Invoice, Translator.GetOperationTypeName(OperationType.Invoice)),
						new KeyValuePair<OperationType, string>(OperationType.Purchase, Translator.GetOperationTypeName(OperationType.Purchase)),
						new KeyValuePair<OperationType, string>(
							OperationType.InternalConsumption, Translator.GetOperationTypeName(OperationType.InternalConsumption)),
						new KeyValuePair<OperationType, string>(OperationType.Offer, Translator.GetOperationTypeName(OperationType.Offer)),
						new KeyValuePair<OperationType, string>(OperationType.Consignment, Translator.GetOperationTypeName(OperationType.Consignment)),
						new KeyValuePair<OperationType, string>(
							OperationType.ConsignmentReturn, Translator.GetOperationTypeName(OperationType.ConsignmentReturn)),
						new KeyValuePair<OperationType, string>(OperationType.PurchaseReturn, Translator.GetOperationTypeName(OperationType.PurchaseReturn)),
						new KeyValuePair<OperationType, string>(OperationType.WriteOff, Translator.GetOperationTypeName(OperationType.WriteOff)),
						new KeyValuePair<OperationType, string>(OperationType.Service, Translator.GetOperationTypeName(OperationType.Service)),
						new KeyValuePair<OperationType, string>(OperationType.SalesOrder, Translator.GetOperationTypeName(OperationType.SalesOrder)),
						new KeyValuePair<OperationType, string>(
							OperationType.PurchaseOrder, Translator.GetOperationTypeName(OperationType.PurchaseOrder)),
						new KeyValuePair<OperationType, string>(OperationType.CreditNote, Translator.GetOperationTypeName(OperationType.CreditNote)),
						new KeyValuePair<OperationType, string>(OperationType.DebitNote, Translator.GetOperationTypeName(OperationType.DebitNote)),
						new KeyValuePair<OperationType, string>(OperationType.Return, Translator.GetOperationTypeName(OperationType.Return))
					};
				// Every ITransformation extension node is instantiated on each read just to learn
				// its OperationType. An add-in reporting a type already in the list produces a
				// second entry with the same name, because nothing removes duplicates.
				result.AddRange(
					AddinManager.GetExtensionNodes(typeof (ITransformation))
								.Cast<TypeExtensionNode>()
								.Select(n => (ITransformation)n.CreateInstance())
								.Select(ext => new KeyValuePair<OperationType, string>(ext.OperationType, Translator.GetOperationTypeName(ext.OperationType))));
				// The sort runs after the add-in entries are appended, so those entries are mixed
				// into the built-in ones by translated name.
				result.Sort((a1, a2) => string.Compare(a1.Value, a2.Value));
				return result;
			}
		}//- AllTransformationTargets

		/// <summary>
		/// Gets or sets the license limitation warning for consignment displayed.
		/// </summary>
		/// <value>The license limitation warning for consignment displayed.</value>
		public static bool LicenseLimitationWarningForConsignmentDisplayed
		{
			get { return licenseLimitationWarningForConsignmentDisplayed; }
			set { licenseLimitationWarningForConsignmentDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the license limitation warning for credit note displayed.
		/// </summary>
		/// <value>The license limitation warning for credit note displayed.</value>
		public static bool LicenseLimitationWarningForCreditNoteDisplayed
		{
			get { return licenseLimitationWarningForCreditNoteDisplayed; }
			set { licenseLimitationWarningForCreditNoteDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the license limitation warning for debit note displayed.
		/// </summary>
		/// <value>The license limitation warning for debit note displayed.</value>
		public static bool LicenseLimitationWarningForDebitNoteDisplayed
		{
			get { return licenseLimitationWarningForDebitNoteDisplayed; }
			set { licenseLimitationWarningForDebitNoteDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the license limitation warning for proforma invoice displayed.
		/// </summary>
		/// <value>The license limitation warning for proforma invoice displayed.</value>
		public static bool LicenseLimitationWarningForProformaInvoiceDisplayed
		{
			get { return licenseLimitationWarningForProformaInvoiceDisplayed; }
			set { licenseLimitationWarningForProformaInvoiceDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the license limitation warning for return displayed.
		/// </summary>
		/// <value>The license limitation warning for return displayed.</value>
		public static bool LicenseLimitationWarningForReturnDisplayed
		{
			get { return licenseLimitationWarningForReturnDisplayed; }
			set { licenseLimitationWarningForReturnDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the license limitation warning for warranty card displayed.
		/// </summary>
		/// <value>The license limitation warning for warranty card displayed.</value>
		public static bool LicenseLimitationWarningForWarrantyCardDisplayed
		{
			get { return licenseLimitationWarningForWarrantyCardDisplayed; }
			set { licenseLimitationWarningForWarrantyCardDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the license limitation warning for write off displayed.
		/// </summary>
		/// <value>The license limitation warning for write off displayed.</value>
		public static bool LicenseLimitationWarningForWriteOffDisplayed
		{
			get { return licenseLimitationWarningForWriteOffDisplayed; }
			set { licenseLimitationWarningForWriteOffDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the transformation warning is displayed.
		/// </summary>
		/// <value><c>true</c> if the transformation warning should be displayed; otherwise, <c>false</c>.</value>
		public static bool LicenseLimitationWarningForTransformationDisplayed
		{
			// Like the other warning flags, this only lasts for the current process.
			get { return licenseLimitationWarningForTransformationDisplayed; }
			set { licenseLimitationWarningForTransformationDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the license limitation warning for recalculating item price displayed.
		/// </summary>
		/// <value>The license limitation warning for recalculating item price displayed.</value>
		public static bool LicenseLimitationWarningForRecalculatePriceInDisplayed
		{
			get { return licenseLimitationWarningForRecalculatePriceInDisplayed; }
			set { licenseLimitationWarningForRecalculatePriceInDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the cash book warning is displayed.
		/// </summary>
		/// <value><c>true</c> if the cash book warning should be displayed; otherwise, <c>false</c>.</value>
		public static bool LicenseLimitationWarningForCashBookDisplayed
		{
			get { return licenseLimitationWarningForCashBookDisplayed; }
			set { licenseLimitationWarningForCashBookDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the sales order warning is displayed.
		/// </summary>
		/// <value><c>true</c> if the sales order warning should be displayed; otherwise, <c>false</c>.</value>
		public static bool LicenseLimitationWarningForSalesOrderDisplayed
		{
			get { return licenseLimitationWarningForSalesOrderDisplayed; }
			set { licenseLimitationWarningForSalesOrderDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the purchase order warning is displayed.
		/// </summary>
		/// <value><c>true</c> if the purchase order warning should be displayed; otherwise, <c>false</c>.</value>
		public static bool LicenseLimitationWarningForPurchaseOrderDisplayed
		{
			get { return licenseLimitationWarningForPurchaseOrderDisplayed; }
			set { licenseLimitationWarningForPurchaseOrderDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the offer warning is displayed.
		/// </summary>
		/// <value><c>true</c> if the offer warning should be displayed; otherwise, <c>false</c>.</value>
		public static bool LicenseLimitationWarningForOfferDisplayed
		{
			get { return licenseLimitationWarningForOfferDisplayed; }
			set { licenseLimitationWarningForOfferDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item type warning is displayed.
		/// </summary>
		/// <value><c>true</c> if the item type warning should be displayed; otherwise, <c>false</c>.</value>
		public static bool LicenseLimitationWarningForItemTypeDisplayed
		{
			get { return licenseLimitationWarningForItemTypeDisplayed; }
			set { licenseLimitationWarningForItemTypeDisplayed = value; }
		}

		/// <summary>
		/// Gets or sets the type of the dataAccessExtender.
		/// </summary>
		/// <value>The type of the dataAccessExtender.</value>
		/// <remarks>This property should be set by GUI plugin developers</remarks>
		public static Type DataAccessExtenderType
		{
			// A type set here must have a public parameterless constructor and implement
			// IDataAccessExtender. Otherwise Activator.CreateInstance or the cast fails on the
			// first read of DataProviderExtender.
			get { return dataAccessExtenderType; }
			set { dataAccessExtenderType = value; }
		}

		//- DataProviderExtender
		/// <summary>
		/// Gets the data access extender.
		/// </summary>
		/// <value>
		/// The data access provider extender instance.
		/// </value>
		public static IDataAccessExtender DataProviderExtender
		{
			get
			{
				// The choice of extender is made once. Changing DataAccessProvider or
				// DataAccessExtenderType later does not replace an extender that was already
				// created.
				if (dataProviderExtender == null)
				{
					var mySqlProvider = BusinessDomain.DataAccessProvider as Warehouse.Data.MySQL.DataProvider;
					var sqLiteProvider = BusinessDomain.DataAccessProvider as Warehouse.Data.SQLite.DataProvider;

					// Only a provider that is neither of the two built-in ones needs a custom
					// extender type.
					if (mySqlProvider == null && sqLiteProvider == null)
					{
						if (DataAccessExtenderType == null)
						{
							// With a custom provider and no DataAccessExtenderType, every read
							// throws until the type is set, because nothing is cached on this
							// path.
							throw new NotSupportedException("Data access extender should be set");
						}

						dataProviderExtender = (IDataAccessExtender) Activator.CreateInstance(DataAccessExtenderType);
					}
					else
					{
						// The MySQL extender is used when the provider is either the MySQL or the
						// SQLite one.
						dataProviderExtender = new MySQLDataAccessExtender();
					}
				}

				// The provider is reassigned on every read, so the cached extender always works
				// against the current BusinessDomain.DataAccessProvider.
				dataProviderExtender.Provider = BusinessDomain.DataAccessProvider;

				return dataProviderExtender;
			}
		}
		#endregion


		#region Instance members

		/// <summary>
		/// Gets or sets the last transformation operation.
		/// </summary>
		/// <value>The last transformation operation.</value>
		[ConfigurationMember("Sale")]
		public OperationType LastTransformationSourceType { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the credit note change is returned.
		/// </summary>
		/// <value><c>true</c> if credit note change is returned; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool CreditNoteChangeIsReturned { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the debit note change is returned.
		/// </summary>
		/// <value><c>true</c> if debit note change is returned; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool DebitNoteChangeIsReturned { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the return change is returned.
		/// </summary>
		/// <value><c>true</c> if return change is returned; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ReturnChangeIsReturned { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the consignment should preview.
		/// </summary>
		/// <value><c>true</c> if consignment should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowConsignmentsPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the consignment return should preview.
		/// </summary>
		/// <value><c>true</c> if consignment return should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowConsignmentReturnsPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the credit note should preview.
		/// </summary>
		/// <value><c>true</c> if credit note should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowCreditNotesPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the debit note should preview.
		/// </summary>
		/// <value><c>true</c> if debit note should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowDebitNotesPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to show proforma invoice preview.
		/// </summary>
		/// <value><c>true</c> if proforma invoice preview should be shown; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowProformaInvoicesPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to show sales order preview.
		/// </summary>
		/// <value><c>true</c> if sales order preview should be shown; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowSalesOrderPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to show purchase order preview.
		/// </summary>
		/// <value><c>true</c> if purchase order preview should be shown; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowPurchaseOrderPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the return should preview.
		/// </summary>
		/// <value><c>true</c> if return should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowReturnsPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the returns purchase should preview.
		/// </summary>
		/// <value><c>true</c> if returns purchase should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowReturnsPurchasePreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the warranty card should preview.
		/// </summary>
		/// <value><c>true</c> if warranty card should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowWarrantyCardsPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the offer should preview.
		/// </summary>
		/// <value><c>true</c> if offer should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowOfferPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the write offs should preview.
		/// </summary>
		/// <value><c>true</c> if write offs should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowWriteOffsPreview { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the generated transformation sources should preview.
		/// </summary>
		/// <value><c>true</c> if transformation sources should preview; otherwise, <c>false</c>.</value>
		[ConfigurationMember("false")]
		public bool ShowTransformationSourcesPreview { get; set; }


		/// <summary>
		/// Gets or sets the debit cash order accepted by.
		/// </summary>
		/// <value>The debit cash order accepted by.</value>
		[ConfigurationMember("")]
		public string DebitCashOrderAcceptedBy { get; set; }
		
		/// <summary>
		/// Gets or sets the debit cash order received by.
		/// </summary>
		/// <value>The debit cash order received by.</value>
		[ConfigurationMember("")]
		public string DebitCashOrderReceivedBy { get; set; }
		
		/// <summary>
		/// Gets or sets the debit cash order head accountant.
		/// </summary>
		/// <value>The debit cash order head accountant.</value>
		[ConfigurationMember("")]
		public string DebitCashOrderHeadAccountant { get; set; }
		
		/// <summary>
		/// Gets or sets the credit cash order put on.
		/// </summary>
		/// <value>The credit cash order put on.</value>
		[ConfigurationMember("")]
		public string CreditCashOrderPutOn { get; set; }
		
		/// <summary>
		/// Gets or sets the credit cash order address.
		/// </summary>
		/// <value>The credit cash order address.</value>
		[ConfigurationMember("")]
		public string CreditCashOrderAddress { get; set; }
		
		/// <summary>
		/// Gets or sets the credit cash order ID.
		/// </summary>
		/// <value>The credit cash order ID.</value>
		[ConfigurationMember("")]
		public string CreditCashOrderID { get; set; }
		
		/// <summary>
		/// Gets or sets the credit cash order issued on.
		/// </summary>
		/// <value>The credit cash order issued on.</value>
		[ConfigurationMember("")]
		public string CreditCashOrderIssuedOn { get; set; }
		
		/// <summary>
		/// Gets or sets the credit cash order issued by.
		/// </summary>
		/// <value>The credit cash order issued by.</value>
		[ConfigurationMember("")]
		public string CreditCashOrderIssuedBy { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to print cash order.
		/// </summary>
		/// <value><c>true</c> if cash order should be printed; otherwise, <c>false</c>.</value>
		[ConfigurationMember("true")]
		public bool PrintCashOrder { get; set; }

		#endregion
	}//- Configuration
}//- Warehouse.AdvancedOperations
