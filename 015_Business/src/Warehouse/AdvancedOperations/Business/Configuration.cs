/*
 * Holds one add-in's per-workstation settings for the warehouse business layer, and picks a
 * database helper that matches the active data provider. Each setting is a property with a private
 * backing field and a ConfigurationMember attribute that names its DbKey. Setters of value-type
 * settings go through SetValueConfig and setters of string settings through SetClassConfig, both
 * inherited from ConfigurationBase. The static Addin and GetAddinForConfig return the registered
 * instance from a ConfigurationProvider's Addins map, keyed by this class's Type. The two static
 * extender members share state: assigning DataAccessExtenderType drops the cached helper, and
 * DataProviderExtender rebuilds it on its next read through CreateDataAccessExtender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business
{
	/// <summary>
	/// The Mono.Addins Extension attribute places this class at the given extension path, which is
	/// how the business configuration finds it as an add-in.
	/// </summary>
	[Mono.Addins.Extension("/Warehouse/Business/Config")]
	public class Configuration : ConfigurationBase, IConfigurationAddin
	{
		/// <summary>
		/// The fallback type for CreateDataAccessExtender, used only when the active provider
		/// matches none of the three known providers. It is static, so every instance and every
		/// ConfigurationProvider shares it.
		/// </summary>
		private static Type dataAccessExtenderType;
		/// <summary>
		/// The cached helper handed out by DataProviderExtender. It stays null until the first read
		/// and is reset to null each time DataAccessExtenderType is assigned.
		/// </summary>
		private static IDataAccessExtender dataProviderExtender;
		/// <summary>
		/// Backing fields for the settings below. In this class each one is assigned only by
		/// passing it by ref from its property's setter.
		/// </summary>
		private OperationType lastTransformationSourceType;
		private bool creditNoteChangeIsReturned;
		private bool debitNoteChangeIsReturned;
		private bool returnChangeIsReturned;
		private bool showConsignmentsPreview;
		private bool showConsignmentReturnsPreview;
		private bool showInvoicesPreview;
		private bool showCreditNotesPreview;
		private bool showDebitNotesPreview;
		private bool showProformaInvoicesPreview;
		private bool showSalesOrderPreview;
		private bool showPurchaseOrderPreview;
		private bool showReturnsPreview;
		private bool showReturnsPurchasePreview;
		private bool showWarrantyCardsPreview;
		private bool showOfferPreview;
		private bool showWriteOffsPreview;
		private bool showTransformationSourcesPreview;
		private bool showWastesPreview;
		private bool showBookingPreview;
		private bool showBlockingPreview;
		private bool showPromotionPreview;
		private bool showPriceChangePreview;
		private bool showCrmActivityPreview;
		/// <summary>
		/// Text settings for cash orders. Being strings, they go through SetClassConfig rather than
		/// SetValueConfig.
		/// </summary>
		private string debitCashOrderAcceptedBy;
		private string debitCashOrderReceivedBy;
		private string debitCashOrderHeadAccountant;
		private string creditCashOrderPutOn;
		private string creditCashOrderAddress;
		private string creditCashOrderId;
		private string creditCashOrderIssuedOn;
		private string creditCashOrderIssuedBy;
		private bool printCashOrder;
		private string lastChooseItemImageFolder;
		private bool showInItemImages;
		private bool showInItemSpecial;
		private bool showInPartnerImages;
		private bool showInUserImages;
		private bool showInLocationImages;
		/// <summary>
		/// Pairs with lastTransformationSourceType above. The two are separate keys, so the source
		/// and target choices are remembered independently.
		/// </summary>
		private OperationType lastTransformationTargetOperationType;
		private string defaultWarrantyPeriod;
		private bool cashbookSummaryGroupByPaymentAccount;
		private bool cashbookSummaryGroupByTurnoverType;
		private bool cashbookSummaryGroupByPaymentType;
		private bool cashbookSummaryGroupByLocation;
		/// <summary>
		/// Purchase planner settings: three day counts, one flag, one int mode, and the raw status
		/// text that PurchasePlannerStatuses parses.
		/// </summary>
		private int purchasePlannerDaysToAnalyze;
		private int purchasePlannerExpectedDaysToDelivery;
		private int purchasePlannerExpectedDaysToNextPurchaseOrder;
		private bool purchasePlannerTreatPurchaseOrdersAsPurchased;
		private int purchasePlannerDateColumnMode;
		private string purchasePlannerPurchaseOrderStatuses;
		/// <summary>
		/// One currency id and one locale id for each of fourteen printable document kinds. The
		/// pairs are laid out the same way as the property pairs at the end of the class.
		/// </summary>
		private long printMultipleSalesOrderReceiptsDefaultCurrencyId;
		private string printMultipleSalesOrderReceiptsDefaultLocaleId;
		private long printMultiplePurchaseOrderReceiptsDefaultCurrencyId;
		private string printMultiplePurchaseOrderReceiptsDefaultLocaleId;
		private long printMultipleWasteReceiptsDefaultCurrencyId;
		private string printMultipleWasteReceiptsDefaultLocaleId;
		private long printMultipleReturnReceiptsDefaultCurrencyId;
		private string printMultipleReturnReceiptsDefaultLocaleId;
		private long printMultiplePurchaseReturnReceiptsDefaultCurrencyId;
		private string printMultiplePurchaseReturnReceiptsDefaultLocaleId;
		private long printMultipleProformaInvoicesDefaultCurrencyId;
		private string printMultipleProformaInvoicesDefaultLocaleId;
		private long printMultipleOfferReceiptsDefaultCurrencyId;
		private string printMultipleOfferReceiptsDefaultLocaleId;
		private long printMultipleWarrantyCardsDefaultCurrencyId;
		private string printMultipleWarrantyCardsDefaultLocaleId;
		private long printMultipleWriteOffReceiptsDefaultCurrencyId;
		private string printMultipleWriteOffReceiptsDefaultLocaleId;
		private long printMultipleConsignmentProtocolsDefaultCurrencyId;
		private string printMultipleConsignmentProtocolsDefaultLocaleId;
		private long printMultipleConsignmentReturnProtocolsDefaultCurrencyId;
		private string printMultipleConsignmentReturnProtocolsDefaultLocaleId;
		private long printMultipleConsignmentSaleReceiptsDefaultCurrencyId;
		private string printMultipleConsignmentSaleReceiptsDefaultLocaleId;
		private long printMultiplePriceChangeProtocolsDefaultCurrencyId;
		private string printMultiplePriceChangeProtocolsDefaultLocaleId;
		private long printMultiplePromotionReceiptsDefaultCurrencyId;
		private string printMultiplePromotionReceiptsDefaultLocaleId;

		/// <summary>The restriction of the sales (the main menu's sales item), which printing their invoices asks for.</summary>
		public const string SalesAccessTree = "mnuOperSales";
		/// <summary>What the name of a database copy's temporary database starts with (DatabaseCloner).</summary>
		public const string WarehouseBackupDatabasePrefix = "WarehouseBackup_";
		/// <summary>The setting of the lot an item's entry goes into when lots are not kept.</summary>
		public const string DefaultItemEntryLot = "DefaultItemEntryLot";

		/// <summary>
		/// Casts BusinessDomain.AppConfiguration to ConfigurationProvider, so this throws
		/// InvalidCastException if the application configuration is some other type. It then
		/// indexes Addins by this class's Type and casts the registered object back.
		/// </summary>
		public static Configuration Addin => (Configuration)((ConfigurationProvider)BusinessDomain.AppConfiguration).Addins[typeof(Configuration)];

		/// <summary>
		/// Does the same lookup on a provider the caller passes in. Use it to reach this add-in's
		/// settings through a configuration other than the application's current one.
		/// </summary>
		public static Configuration GetAddinForConfig(ConfigurationProvider config) => (Configuration)config.Addins[typeof(Configuration)];

		/// <summary>The help topic of the transformation's dialogs.</summary>
		public string HelpFile => "operation_transformation";

		/// <summary>The layout of the chooser of a transformation's target (ChooseTargetOperationDialog, 025).</summary>
		public string OperationTransformationGladeFile => "ChooseTargetOperation.glade";

		/// <summary>
		/// Builds a new list on every read, so callers may reorder or change it without affecting
		/// anyone else. It holds nineteen operation types, each paired with its global display name
		/// from Translator.
		/// </summary>
		public static IList<KeyValuePair<OperationType, string>> AllTransformableOperations
		{
			get
			{
				List<KeyValuePair<OperationType, string>> list = new List<KeyValuePair<OperationType, string>>
				{
					new KeyValuePair<OperationType, string>(OperationType.Sale, Translator.GetOperationTypeGlobalName(OperationType.Sale)),
					new KeyValuePair<OperationType, string>(OperationType.Purchase, Translator.GetOperationTypeGlobalName(OperationType.Purchase)),
					new KeyValuePair<OperationType, string>(OperationType.StockTransfer, Translator.GetOperationTypeGlobalName(OperationType.StockTransfer)),
					new KeyValuePair<OperationType, string>(OperationType.Wastage, Translator.GetOperationTypeGlobalName(OperationType.Wastage)),
					new KeyValuePair<OperationType, string>(OperationType.WarehouseIn, Translator.GetOperationTypeGlobalName(OperationType.WarehouseIn)),
					new KeyValuePair<OperationType, string>(OperationType.Return, Translator.GetOperationTypeGlobalName(OperationType.Return)),
					new KeyValuePair<OperationType, string>(OperationType.WriteOff, Translator.GetOperationTypeGlobalName(OperationType.WriteOff)),
					new KeyValuePair<OperationType, string>(OperationType.ConsignmentProtocol, Translator.GetOperationTypeGlobalName(OperationType.ConsignmentProtocol)),
					new KeyValuePair<OperationType, string>(OperationType.WarrantyCard, Translator.GetOperationTypeGlobalName(OperationType.WarrantyCard)),
					new KeyValuePair<OperationType, string>(OperationType.ProformaInvoice, Translator.GetOperationTypeGlobalName(OperationType.ProformaInvoice)),
					new KeyValuePair<OperationType, string>(OperationType.Offer, Translator.GetOperationTypeGlobalName(OperationType.Offer)),
					new KeyValuePair<OperationType, string>(OperationType.PurchaseOrder, Translator.GetOperationTypeGlobalName(OperationType.PurchaseOrder)),
					new KeyValuePair<OperationType, string>(OperationType.SalesOrder, Translator.GetOperationTypeGlobalName(OperationType.SalesOrder)),
					new KeyValuePair<OperationType, string>(OperationType.Invoice, Translator.GetOperationTypeGlobalName(OperationType.Invoice)),
					new KeyValuePair<OperationType, string>(OperationType.CreditNote, Translator.GetOperationTypeGlobalName(OperationType.CreditNote)),
					new KeyValuePair<OperationType, string>(OperationType.DebitNote, Translator.GetOperationTypeGlobalName(OperationType.DebitNote)),
					new KeyValuePair<OperationType, string>(OperationType.Booking, Translator.GetOperationTypeGlobalName(OperationType.Booking)),
					new KeyValuePair<OperationType, string>(OperationType.Promotion, Translator.GetOperationTypeGlobalName(OperationType.Promotion)),
					new KeyValuePair<OperationType, string>(OperationType.PriceChange, Translator.GetOperationTypeGlobalName(OperationType.PriceChange))
				};
				// The two-string string.Compare overload compares using the current culture. The
				// list is therefore ordered by translated name, not by enum value, and the same
				// types can come out in a different order after the display language changes.
				list.Sort((KeyValuePair<OperationType, string> a, KeyValuePair<OperationType, string> d) => string.Compare(a.Value, d.Value));
				return list;
			}
		}

		/// <summary>
		/// Write-only. Assigning a type also clears the cached helper, so the next
		/// DataProviderExtender read builds a new one. Assigning null clears it too; after that, an
		/// unrecognised provider makes CreateDataAccessExtender throw.
		/// </summary>
		public static Type DataAccessExtenderType
		{
			set
			{
				dataAccessExtenderType = value;
				// Without this reset, a helper built before the assignment would keep being
				// returned and the new type would never be used.
				dataProviderExtender = null;
			}
		}

		/// <summary>
		/// Returns the shared helper, building it on first read. The helper's kind is fixed when it
		/// is built and changes only after DataAccessExtenderType is assigned again.
		/// </summary>
		public static IDataAccessExtender DataProviderExtender
		{
			get
			{
				if (dataProviderExtender == null)
				{
					// CreateDataAccessExtender throws NotSupportedException for an unrecognised
					// provider with no fallback type. In that case the field stays null and the
					// next read tries again.
					dataProviderExtender = CreateDataAccessExtender();
				}
				// This runs on every read, not only on creation, so the shared helper always
				// points at the current BusinessDomain.DataAccessProvider even if the provider
				// object was replaced.
				dataProviderExtender.Provider = BusinessDomain.DataAccessProvider;
				return dataProviderExtender;
			}
		}

		/// <summary>
		/// Chooses a helper by the runtime type of the active provider, checking MySQL, then
		/// SQLite, then MSSQL. Each call returns a new, uncached object and does not set its
		/// Provider; DataProviderExtender sets that.
		/// </summary>
		public static IDataAccessExtender CreateDataAccessExtender()
		{
			if (BusinessDomain.DataAccessProvider is Warehouse.Data.MySQL.DataProvider)
			{
				return new DatabaseOptimizer2();
			}
			if (BusinessDomain.DataAccessProvider is Warehouse.Data.SQLite.DataProvider)
			{
				return new PostDeleteDatabaseOptimizer();
			}
			if (BusinessDomain.DataAccessProvider is Warehouse.Data.MSSQL.DataProvider)
			{
				return new DatabaseOptimizer();
			}
			// Reached only for a provider outside the three checks above. If no fallback type has
			// been registered, it throws NotSupportedException with a message taken from
			// ResourceStrings.
			if (dataAccessExtenderType == null)
			{
				throw new NotSupportedException(ResourceStrings.GetString(-936571978));
			}
			// Activator.CreateInstance needs a public parameterless constructor. The cast throws
			// InvalidCastException if the registered type does not implement IDataAccessExtender.
			return (IDataAccessExtender)Activator.CreateInstance(dataAccessExtenderType);
		}

		/// <summary>
		/// The operation type last chosen as a transformation's source. The attribute text "Sale"
		/// matches the OperationType.Sale member. This setting carries MigrateToDb; its target
		/// counterpart further down does not.
		/// </summary>
		[ConfigurationMember("Sale", DbKey = "LastTransformationSourceType", MigrateToDb = true, PerWorkstation = true)]
		public OperationType LastTransformationSourceType
		{
			get
			{
				return lastTransformationSourceType;
			}
			set
			{
				// SetValueConfig receives the backing field by ref, so it can assign the field
				// itself. The third argument is a string looked up from ResourceStrings, and every
				// setter in the class follows this pattern.
				SetValueConfig(ref lastTransformationSourceType, value, ResourceStrings.GetString(-936571946));
			}
		}

		/// <summary>
		/// One of three per-workstation flags with attribute text "false". The credit note, debit
		/// note and return flags use separate keys, so each document kind is set on its own.
		/// </summary>
		[ConfigurationMemberAttribute("false", DbKey = "CreditNoteChangeIsReturned", MigrateToDb = true, PerWorkstation = true)]
		public bool CreditNoteChangeIsReturned
		{
			get
			{
				return creditNoteChangeIsReturned;
			}
			set
			{
				SetValueConfig(ref creditNoteChangeIsReturned, value, ResourceStrings.GetString(-936571917));
			}
		}

		[ConfigurationMemberAttribute("false", DbKey = "DebitNoteChangeIsReturned", MigrateToDb = true, PerWorkstation = true)]
		public bool DebitNoteChangeIsReturned
		{
			get
			{
				return debitNoteChangeIsReturned;
			}
			set
			{
				SetValueConfig(ref debitNoteChangeIsReturned, value, ResourceStrings.GetString(-936572398));
			}
		}

		[ConfigurationMemberAttribute("false", DbKey = "ReturnChangeIsReturned", MigrateToDb = true, PerWorkstation = true)]
		public bool ReturnChangeIsReturned
		{
			get
			{
				return returnChangeIsReturned;
			}
			set
			{
				SetValueConfig(ref returnChangeIsReturned, value, ResourceStrings.GetString(-936572366));
			}
		}

		/// <summary>
		/// First of twenty preview switches. Each is a bool with its own DbKey and attribute text
		/// "false". The first fifteen, down to ShowWastesPreview, carry MigrateToDb = true.
		/// </summary>
		[ConfigurationMember("false", DbKey = "ShowConsignmentsPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowConsignmentsPreview
		{
			get
			{
				return showConsignmentsPreview;
			}
			set
			{
				SetValueConfig(ref showConsignmentsPreview, value, ResourceStrings.GetString(-936572335));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowConsignmentReturnsPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowConsignmentReturnsPreview
		{
			get
			{
				return showConsignmentReturnsPreview;
			}
			set
			{
				SetValueConfig(ref showConsignmentReturnsPreview, value, ResourceStrings.GetString(-936572297));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowInvoicesPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowInvoicesPreview
		{
			get
			{
				return showInvoicesPreview;
			}
			set
			{
				SetValueConfig(ref showInvoicesPreview, value, ResourceStrings.GetString(-936572269));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowCreditNotesPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowCreditNotesPreview
		{
			get
			{
				return showCreditNotesPreview;
			}
			set
			{
				SetValueConfig(ref showCreditNotesPreview, value, ResourceStrings.GetString(-936572235));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowDebitNotesPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowDebitNotesPreview
		{
			get
			{
				return showDebitNotesPreview;
			}
			set
			{
				SetValueConfig(ref showDebitNotesPreview, value, ResourceStrings.GetString(-936572248));
			}
		}

		/// <summary>
		/// Proforma invoices have their own switch, separate from ShowInvoicesPreview above.
		/// </summary>
		[ConfigurationMember("false", DbKey = "ShowProformaInvoicesPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowProformaInvoicesPreview
		{
			get
			{
				return showProformaInvoicesPreview;
			}
			set
			{
				SetValueConfig(ref showProformaInvoicesPreview, value, ResourceStrings.GetString(-936572212));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowSalesOrderPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowSalesOrderPreview
		{
			get
			{
				return showSalesOrderPreview;
			}
			set
			{
				SetValueConfig(ref showSalesOrderPreview, value, ResourceStrings.GetString(-936572178));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowPurchaseOrderPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowPurchaseOrderPreview
		{
			get
			{
				return showPurchaseOrderPreview;
			}
			set
			{
				SetValueConfig(ref showPurchaseOrderPreview, value, ResourceStrings.GetString(-936569598));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowReturnsPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowReturnsPreview
		{
			get
			{
				return showReturnsPreview;
			}
			set
			{
				SetValueConfig(ref showReturnsPreview, value, ResourceStrings.GetString(-936569565));
			}
		}

		/// <summary>
		/// Purchase returns use a key separate from ShowReturnsPreview, so the two return kinds can
		/// differ.
		/// </summary>
		[ConfigurationMember("false", DbKey = "ShowReturnsPurchasePreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowReturnsPurchasePreview
		{
			get
			{
				return showReturnsPurchasePreview;
			}
			set
			{
				SetValueConfig(ref showReturnsPurchasePreview, value, ResourceStrings.GetString(-936569510));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowWarrantyCardsPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowWarrantyCardsPreview
		{
			get
			{
				return showWarrantyCardsPreview;
			}
			set
			{
				SetValueConfig(ref showWarrantyCardsPreview, value, ResourceStrings.GetString(-936569499));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowOfferPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowOfferPreview
		{
			get
			{
				return showOfferPreview;
			}
			set
			{
				SetValueConfig(ref showOfferPreview, value, ResourceStrings.GetString(-936569446));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowWriteOffsPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowWriteOffsPreview
		{
			get
			{
				return showWriteOffsPreview;
			}
			set
			{
				SetValueConfig(ref showWriteOffsPreview, value, ResourceStrings.GetString(-936569421));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowTransformationSourcesPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowTransformationSourcesPreview
		{
			get
			{
				return showTransformationSourcesPreview;
			}
			set
			{
				SetValueConfig(ref showTransformationSourcesPreview, value, ResourceStrings.GetString(-936569388));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowWastesPreview", MigrateToDb = true, PerWorkstation = true)]
		public bool ShowWastesPreview
		{
			get
			{
				return showWastesPreview;
			}
			set
			{
				SetValueConfig(ref showWastesPreview, value, ResourceStrings.GetString(-936569347));
			}
		}

		/// <summary>
		/// From here on, the five remaining preview switches omit MigrateToDb and keep only DbKey
		/// and PerWorkstation.
		/// </summary>
		[ConfigurationMember("false", DbKey = "ShowBookingPreview", PerWorkstation = true)]
		public bool ShowBookingPreview
		{
			get
			{
				return showBookingPreview;
			}
			set
			{
				SetValueConfig(ref showBookingPreview, value, ResourceStrings.GetString(-936569835));
			}
		}

		[ConfigurationMember("false", DbKey = "ShowBlockingPreview", PerWorkstation = true)]
		public bool ShowBlockingPreview
		{
			get
			{
				return showBlockingPreview;
			}
			set
			{
				SetValueConfig(ref showBlockingPreview, value, ResourceStrings.GetString(-936569844));
			}
		}

		[ConfigurationMemberAttribute("false", DbKey = "ShowPromotionPreview", PerWorkstation = true)]
		public bool ShowPromotionPreview
		{
			get
			{
				return showPromotionPreview;
			}
			set
			{
				SetValueConfig(ref showPromotionPreview, value, ResourceStrings.GetString(-936569818));
			}
		}

		[ConfigurationMemberAttribute("false", DbKey = "ShowPriceChangePreview", PerWorkstation = true)]
		public bool ShowPriceChangePreview
		{
			get
			{
				return showPriceChangePreview;
			}
			set
			{
				SetValueConfig(ref showPriceChangePreview, value, ResourceStrings.GetString(-936569765));
			}
		}

		[ConfigurationMemberAttribute("false", DbKey = "ShowCrmActivityPreview", PerWorkstation = true)]
		public bool ShowCrmActivityPreview
		{
			get
			{
				return showCrmActivityPreview;
			}
			set
			{
				SetValueConfig(ref showCrmActivityPreview, value, ResourceStrings.GetString(-936569730));
			}
		}

		/// <summary>
		/// First of eight cash order texts: three debit and five credit. Each has attribute text ""
		/// and is stored through SetClassConfig, since string is a reference type.
		/// </summary>
		[ConfigurationMember("", DbKey = "DebitCashOrderAcceptedBy", MigrateToDb = true, PerWorkstation = true)]
		public string DebitCashOrderAcceptedBy
		{
			get
			{
				return debitCashOrderAcceptedBy;
			}
			set
			{
				SetClassConfig(ref debitCashOrderAcceptedBy, value, ResourceStrings.GetString(-936569699));
			}
		}

		[ConfigurationMember("", DbKey = "DebitCashOrderReceivedBy", MigrateToDb = true, PerWorkstation = true)]
		public string DebitCashOrderReceivedBy
		{
			get
			{
				return debitCashOrderReceivedBy;
			}
			set
			{
				SetClassConfig(ref debitCashOrderReceivedBy, value, ResourceStrings.GetString(-936569678));
			}
		}

		[ConfigurationMember("", DbKey = "DebitCashOrderHeadAccountant", MigrateToDb = true, PerWorkstation = true)]
		public string DebitCashOrderHeadAccountant
		{
			get
			{
				return debitCashOrderHeadAccountant;
			}
			set
			{
				SetClassConfig(ref debitCashOrderHeadAccountant, value, ResourceStrings.GetString(-936569645));
			}
		}

		/// <summary>
		/// The credit cash order texts start here, each under its own DbKey with MigrateToDb set.
		/// </summary>
		[ConfigurationMember("", DbKey = "CreditCashOrderPutOn", MigrateToDb = true, PerWorkstation = true)]
		public string CreditCashOrderPutOn
		{
			get
			{
				return creditCashOrderPutOn;
			}
			set
			{
				SetClassConfig(ref creditCashOrderPutOn, value, ResourceStrings.GetString(-936569604));
			}
		}

		[ConfigurationMember("", DbKey = "CreditCashOrderAddress", MigrateToDb = true, PerWorkstation = true)]
		public string CreditCashOrderAddress
		{
			get
			{
				return creditCashOrderAddress;
			}
			set
			{
				SetClassConfig(ref creditCashOrderAddress, value, ResourceStrings.GetString(-936569071));
			}
		}

		/// <summary>
		/// The DbKey and property name both use a capital "ID"; only the backing field is spelled
		/// creditCashOrderId.
		/// </summary>
		[ConfigurationMember("", DbKey = "CreditCashOrderID", MigrateToDb = true, PerWorkstation = true)]
		public string CreditCashOrderID
		{
			get
			{
				return creditCashOrderId;
			}
			set
			{
				SetClassConfig(ref creditCashOrderId, value, ResourceStrings.GetString(-936569036));
			}
		}

		[ConfigurationMember("", DbKey = "CreditCashOrderIssuedOn", MigrateToDb = true, PerWorkstation = true)]
		public string CreditCashOrderIssuedOn
		{
			get
			{
				return creditCashOrderIssuedOn;
			}
			set
			{
				SetClassConfig(ref creditCashOrderIssuedOn, value, ResourceStrings.GetString(-936569044));
			}
		}

		[ConfigurationMember("", DbKey = "CreditCashOrderIssuedBy", MigrateToDb = true, PerWorkstation = true)]
		public string CreditCashOrderIssuedBy
		{
			get
			{
				return creditCashOrderIssuedBy;
			}
			set
			{
				SetClassConfig(ref creditCashOrderIssuedBy, value, ResourceStrings.GetString(-936569022));
			}
		}

		/// <summary>
		/// Unlike most flags in this class, its attribute text is "true". It is stored per
		/// workstation with MigrateToDb set.
		/// </summary>
		[ConfigurationMemberAttribute("true", DbKey = "PrintCashOrder", MigrateToDb = true, PerWorkstation = true)]
		public bool PrintCashOrder
		{
			get
			{
				return printCashOrder;
			}
			set
			{
				SetValueConfig(ref printCashOrder, value, ResourceStrings.GetString(-936568992));
			}
		}

		/// <summary>
		/// The last setting in the class that carries MigrateToDb = true. Every setting after it
		/// has only DbKey and PerWorkstation.
		/// </summary>
		[ConfigurationMember("", DbKey = "LastChooseItemImageFolder", MigrateToDb = true, PerWorkstation = true)]
		public string LastChooseItemImageFolder
		{
			get
			{
				return lastChooseItemImageFolder;
			}
			set
			{
				SetClassConfig(ref lastChooseItemImageFolder, value, ResourceStrings.GetString(-936568929));
			}
		}

		/// <summary>
		/// First of five ShowIn flags, all with attribute text "true", for items, item specials,
		/// partners, users and locations.
		/// </summary>
		[ConfigurationMemberAttribute("true", DbKey = "ShowInItemImages", PerWorkstation = true)]
		public bool ShowInItemImages
		{
			get
			{
				return showInItemImages;
			}
			set
			{
				SetValueConfig(ref showInItemImages, value, ResourceStrings.GetString(-936568897));
			}
		}

		[ConfigurationMemberAttribute("true", DbKey = "ShowInItemSpecial", PerWorkstation = true)]
		public bool ShowInItemSpecial
		{
			get
			{
				return showInItemSpecial;
			}
			set
			{
				SetValueConfig(ref showInItemSpecial, value, ResourceStrings.GetString(-936568876));
			}
		}

		[ConfigurationMemberAttribute("true", DbKey = "ShowInPartnerImages", PerWorkstation = true)]
		public bool ShowInPartnerImages
		{
			get
			{
				return showInPartnerImages;
			}
			set
			{
				SetValueConfig(ref showInPartnerImages, value, ResourceStrings.GetString(-936568884));
			}
		}

		[ConfigurationMemberAttribute("true", DbKey = "ShowInUserImages", PerWorkstation = true)]
		public bool ShowInUserImages
		{
			get
			{
				return showInUserImages;
			}
			set
			{
				SetValueConfig(ref showInUserImages, value, ResourceStrings.GetString(-936568858));
			}
		}

		[ConfigurationMemberAttribute("true", DbKey = "ShowInLocationImages", PerWorkstation = true)]
		public bool ShowInLocationImages
		{
			get
			{
				return showInLocationImages;
			}
			set
			{
				SetValueConfig(ref showInLocationImages, value, ResourceStrings.GetString(-936569313));
			}
		}

		/// <summary>
		/// The target half of the remembered transformation choice. Like the source setting it uses
		/// the text "Sale", but it does not carry MigrateToDb.
		/// </summary>
		[ConfigurationMember("Sale", DbKey = "LastTransformationTargetOperationType", PerWorkstation = true)]
		public OperationType LastTransformationTargetOperationType
		{
			get
			{
				return lastTransformationTargetOperationType;
			}
			set
			{
				SetValueConfig(ref lastTransformationTargetOperationType, value, ResourceStrings.GetString(-936569296));
			}
		}

		/// <summary>
		/// Kept as text rather than a number, with attribute text "". Nothing in this class parses
		/// it.
		/// </summary>
		[ConfigurationMember("", DbKey = "DefaultWarrantyPeriod", PerWorkstation = true)]
		public string DefaultWarrantyPeriod
		{
			get
			{
				return defaultWarrantyPeriod;
			}
			set
			{
				SetClassConfig(ref defaultWarrantyPeriod, value, ResourceStrings.GetString(-936569276));
			}
		}

		/// <summary>
		/// First of four cashbook summary grouping flags. Only this one has attribute text "true";
		/// turnover type, payment type and location have "false".
		/// </summary>
		[ConfigurationMember("true", DbKey = "CashbookSummaryGroupByPaymentAccount", PerWorkstation = true)]
		public bool CashbookSummaryGroupByPaymentAccount
		{
			get
			{
				return cashbookSummaryGroupByPaymentAccount;
			}
			set
			{
				SetValueConfig(ref cashbookSummaryGroupByPaymentAccount, value, ResourceStrings.GetString(-936569224));
			}
		}

		[ConfigurationMember("false", DbKey = "CashbookSummaryGroupByTurnoverType", PerWorkstation = true)]
		public bool CashbookSummaryGroupByTurnoverType
		{
			get
			{
				return cashbookSummaryGroupByTurnoverType;
			}
			set
			{
				SetValueConfig(ref cashbookSummaryGroupByTurnoverType, value, ResourceStrings.GetString(-936569203));
			}
		}

		[ConfigurationMember("false", DbKey = "CashbookSummaryGroupByPaymentType", PerWorkstation = true)]
		public bool CashbookSummaryGroupByPaymentType
		{
			get
			{
				return cashbookSummaryGroupByPaymentType;
			}
			set
			{
				SetValueConfig(ref cashbookSummaryGroupByPaymentType, value, ResourceStrings.GetString(-936569132));
			}
		}

		[ConfigurationMember("false", DbKey = "CashbookSummaryGroupByLocation", PerWorkstation = true)]
		public bool CashbookSummaryGroupByLocation
		{
			get
			{
				return cashbookSummaryGroupByLocation;
			}
			set
			{
				SetValueConfig(ref cashbookSummaryGroupByLocation, value, ResourceStrings.GetString(-936569092));
			}
		}

		/// <summary>
		/// First of three day counts with attribute texts "15", "3" and "7". The setter accepts any
		/// int, including zero or negative values, and this class does not check them.
		/// </summary>
		[ConfigurationMember("15", DbKey = "PurchasePlannerDaysToAnalyze", PerWorkstation = true)]
		public int PurchasePlannerDaysToAnalyze
		{
			get
			{
				return purchasePlannerDaysToAnalyze;
			}
			set
			{
				SetValueConfig(ref purchasePlannerDaysToAnalyze, value, ResourceStrings.GetString(-936570597));
			}
		}

		[ConfigurationMember("3", DbKey = "PurchasePlannerExpectedDaysToDelivery", PerWorkstation = true)]
		public int PurchasePlannerExpectedDaysToDelivery
		{
			get
			{
				return purchasePlannerExpectedDaysToDelivery;
			}
			set
			{
				SetValueConfig(ref purchasePlannerExpectedDaysToDelivery, value, ResourceStrings.GetString(-936570588));
			}
		}

		[ConfigurationMember("7", DbKey = "PurchasePlannerExpectedDaysToNextPurchaseOrder", PerWorkstation = true)]
		public int PurchasePlannerExpectedDaysToNextPurchaseOrder
		{
			get
			{
				return purchasePlannerExpectedDaysToNextPurchaseOrder;
			}
			set
			{
				SetValueConfig(ref purchasePlannerExpectedDaysToNextPurchaseOrder, value, ResourceStrings.GetString(-936570552));
			}
		}

		/// <summary>
		/// When set, this changes how the planner counts purchase orders; the flag itself is just
		/// stored here with attribute text "false".
		/// </summary>
		[ConfigurationMember("false", DbKey = "PurchasePlannerTreatPurchaseOrdersAsPurchased", PerWorkstation = true)]
		public bool PurchasePlannerTreatPurchaseOrdersAsPurchased
		{
			get
			{
				return purchasePlannerTreatPurchaseOrdersAsPurchased;
			}
			set
			{
				SetValueConfig(ref purchasePlannerTreatPurchaseOrdersAsPurchased, value, ResourceStrings.GetString(-936570489));
			}
		}

		/// <summary>
		/// An int mode with attribute text "0". Which values are valid is not defined in this
		/// class.
		/// </summary>
		[ConfigurationMember("0", DbKey = "PurchasePlannerDateColumnMode", PerWorkstation = true)]
		public int PurchasePlannerDateColumnMode
		{
			get
			{
				return purchasePlannerDateColumnMode;
			}
			set
			{
				SetValueConfig(ref purchasePlannerDateColumnMode, value, ResourceStrings.GetString(-936570413));
			}
		}

		/// <summary>
		/// The raw text behind PurchasePlannerStatuses. Writing it directly skips the conversion
		/// done there, and the getter then ignores entries it cannot parse.
		/// </summary>
		[ConfigurationMember("", DbKey = "PurchasePlannerPurchaseOrderStatuses", PerWorkstation = true)]
		public string PurchasePlannerPurchaseOrderStatuses
		{
			get
			{
				return purchasePlannerPurchaseOrderStatuses;
			}
			set
			{
				SetClassConfig(ref purchasePlannerPurchaseOrderStatuses, value, ResourceStrings.GetString(-936570369));
			}
		}

		/// <summary>
		/// A computed setting with no attribute and no field of its own. It reads and writes
		/// through PurchasePlannerPurchaseOrderStatuses.
		/// </summary>
		public OperationStatus[] PurchasePlannerStatuses
		{
			get
			{
				// Null, empty or whitespace-only text skips parsing and falls through to the three
				// default statuses.
				if (!string.IsNullOrWhiteSpace(purchasePlannerPurchaseOrderStatuses))
				{
					// Splits on commas, drops empty entries, parses each one, and keeps only the
					// numbers zero or above. For example, "2,x,,-3,5" splits into 2, x, -3 and 5,
					// maps to 2, -1, -3 and 5, and keeps statuses 2 and 5. The kept numbers are
					// cast to OperationStatus without checking that they are defined members.
					OperationStatus[] parsedStatuses = (from a in purchasePlannerPurchaseOrderStatuses.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(delegate(string a)
					{
						int result;
						// int.TryParse uses the current culture and allows leading and trailing
						// whitespace, so " 5" parses. Entries that fail become -1, which the Where
						// clause drops along with any negative number.
						return (!int.TryParse(a, out result)) ? (-1) : result;
					}).Where((int a) => a >= 0)
						select (OperationStatus)a).ToArray();
					// If every entry was dropped, the code uses the default set instead of an
					// empty array, so the getter never returns an empty array.
					if (parsedStatuses.Length != 0)
					{
						return parsedStatuses;
					}
				}
				// The default set: default(OperationStatus), which is enum value zero, plus
				// Ordered and Partial. A new array is built on each read.
				return new OperationStatus[3]
				{
					default(OperationStatus),
					OperationStatus.Ordered,
					OperationStatus.Partial
				};
			}
			set
			{
				// A null or empty array stores empty text, which the getter reads back as the
				// three default statuses. Clearing the setting therefore never produces an empty
				// status set.
				if (value == null || value.Length == 0)
				{
					PurchasePlannerPurchaseOrderStatuses = string.Empty;
				}
				else
				{
					// Writes each status as its integer value in the invariant culture and joins
					// them with a separator taken from ResourceStrings. When reading back, the
					// getter splits the text on ','.
					PurchasePlannerPurchaseOrderStatuses = string.Join(ResourceStrings.GetString(-936570880), value.Select((OperationStatus a) => ((int)a).ToString(CultureInfo.InvariantCulture)));
				}
			}
		}

		/// <summary>
		/// First of fourteen currency and locale pairs, one pair per printable document kind. Each
		/// currency id is a long with attribute text "-1", and each locale id is a string with "".
		/// All are per workstation and none carries MigrateToDb.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleSalesOrderReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleSalesOrderReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultipleSalesOrderReceiptsDefaultCurrencyId;
			}
			set
			{
				// A long is a value type, so this goes through SetValueConfig; the matching locale
				// id goes through SetClassConfig.
				SetValueConfig(ref printMultipleSalesOrderReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936570872));
			}
		}

		/// <summary>
		/// The locale half of the sales order pair. It uses attribute text "" rather than the "-1"
		/// of its currency id.
		/// </summary>
		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleSalesOrderReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleSalesOrderReceiptsDefaultLocaleId
		{
			get
			{
				return printMultipleSalesOrderReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleSalesOrderReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936570815));
			}
		}

		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultiplePurchaseOrderReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultiplePurchaseOrderReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultiplePurchaseOrderReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultiplePurchaseOrderReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936570724));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultiplePurchaseOrderReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultiplePurchaseOrderReceiptsDefaultLocaleId
		{
			get
			{
				return printMultiplePurchaseOrderReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultiplePurchaseOrderReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936570666));
			}
		}

		/// <summary>
		/// The waste receipts pair starts here, with the same attribute texts "-1" and "" as the
		/// pairs above it.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleWasteReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleWasteReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultipleWasteReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleWasteReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936570642));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleWasteReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleWasteReceiptsDefaultLocaleId
		{
			get
			{
				return printMultipleWasteReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleWasteReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936570056));
			}
		}

		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleReturnReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleReturnReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultipleReturnReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleReturnReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936570040));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleReturnReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleReturnReceiptsDefaultLocaleId
		{
			get
			{
				return printMultipleReturnReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleReturnReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936569979));
			}
		}

		/// <summary>
		/// Purchase returns keep a pair separate from the return receipts above, so the two can use
		/// different currencies.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultiplePurchaseReturnReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultiplePurchaseReturnReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultiplePurchaseReturnReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultiplePurchaseReturnReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936569900));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultiplePurchaseReturnReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultiplePurchaseReturnReceiptsDefaultLocaleId
		{
			get
			{
				return printMultiplePurchaseReturnReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultiplePurchaseReturnReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936569879));
			}
		}

		/// <summary>
		/// Proforma invoices have a pair separate from the sales order receipts, using the same
		/// "-1" and "" texts.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleProformaInvoicesDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleProformaInvoicesDefaultCurrencyId
		{
			get
			{
				return printMultipleProformaInvoicesDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleProformaInvoicesDefaultCurrencyId, value, ResourceStrings.GetString(-936570336));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleProformaInvoicesDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleProformaInvoicesDefaultLocaleId
		{
			get
			{
				return printMultipleProformaInvoicesDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleProformaInvoicesDefaultLocaleId, value, ResourceStrings.GetString(-936570241));
			}
		}

		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleOfferReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleOfferReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultipleOfferReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleOfferReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936570232));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleOfferReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleOfferReceiptsDefaultLocaleId
		{
			get
			{
				return printMultipleOfferReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleOfferReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936570150));
			}
		}

		/// <summary>
		/// The warranty card pair follows the same layout: a long currency id and a text locale id.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleWarrantyCardsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleWarrantyCardsDefaultCurrencyId
		{
			get
			{
				return printMultipleWarrantyCardsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleWarrantyCardsDefaultCurrencyId, value, ResourceStrings.GetString(-936570134));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleWarrantyCardsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleWarrantyCardsDefaultLocaleId
		{
			get
			{
				return printMultipleWarrantyCardsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleWarrantyCardsDefaultLocaleId, value, ResourceStrings.GetString(-936567516));
			}
		}

		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleWriteOffReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleWriteOffReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultipleWriteOffReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleWriteOffReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936567436));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleWriteOffReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleWriteOffReceiptsDefaultLocaleId
		{
			get
			{
				return printMultipleWriteOffReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleWriteOffReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936567421));
			}
		}

		/// <summary>
		/// Consignment documents use three separate pairs, for protocols, return protocols and sale
		/// receipts.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleConsignmentProtocolsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleConsignmentProtocolsDefaultCurrencyId
		{
			get
			{
				return printMultipleConsignmentProtocolsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleConsignmentProtocolsDefaultCurrencyId, value, ResourceStrings.GetString(-936567332));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleConsignmentProtocolsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleConsignmentProtocolsDefaultLocaleId
		{
			get
			{
				return printMultipleConsignmentProtocolsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleConsignmentProtocolsDefaultLocaleId, value, ResourceStrings.GetString(-936567785));
			}
		}

		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleConsignmentReturnProtocolsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleConsignmentReturnProtocolsDefaultCurrencyId
		{
			get
			{
				return printMultipleConsignmentReturnProtocolsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleConsignmentReturnProtocolsDefaultCurrencyId, value, ResourceStrings.GetString(-936567764));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleConsignmentReturnProtocolsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleConsignmentReturnProtocolsDefaultLocaleId
		{
			get
			{
				return printMultipleConsignmentReturnProtocolsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleConsignmentReturnProtocolsDefaultLocaleId, value, ResourceStrings.GetString(-936567699));
			}
		}

		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultipleConsignmentSaleReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultipleConsignmentSaleReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultipleConsignmentSaleReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultipleConsignmentSaleReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936567648));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultipleConsignmentSaleReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultipleConsignmentSaleReceiptsDefaultLocaleId
		{
			get
			{
				return printMultipleConsignmentSaleReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultipleConsignmentSaleReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936567580));
			}
		}

		/// <summary>
		/// Price change protocols get their own pair, separate from the promotion receipts that
		/// follow.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultiplePriceChangeProtocolsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultiplePriceChangeProtocolsDefaultCurrencyId
		{
			get
			{
				return printMultiplePriceChangeProtocolsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultiplePriceChangeProtocolsDefaultCurrencyId, value, ResourceStrings.GetString(-936566978));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultiplePriceChangeProtocolsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultiplePriceChangeProtocolsDefaultLocaleId
		{
			get
			{
				return printMultiplePriceChangeProtocolsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultiplePriceChangeProtocolsDefaultLocaleId, value, ResourceStrings.GetString(-936566927));
			}
		}

		/// <summary>
		/// The last pair in the class, for promotion receipts, following the same rules as the
		/// thirteen pairs before it.
		/// </summary>
		[ConfigurationMemberAttribute("-1", DbKey = "PrintMultiplePromotionReceiptsDefaultCurrencyId", PerWorkstation = true)]
		public long PrintMultiplePromotionReceiptsDefaultCurrencyId
		{
			get
			{
				return printMultiplePromotionReceiptsDefaultCurrencyId;
			}
			set
			{
				SetValueConfig(ref printMultiplePromotionReceiptsDefaultCurrencyId, value, ResourceStrings.GetString(-936566898));
			}
		}

		[ConfigurationMemberAttribute("", DbKey = "PrintMultiplePromotionReceiptsDefaultLocaleId", PerWorkstation = true)]
		public string PrintMultiplePromotionReceiptsDefaultLocaleId
		{
			get
			{
				return printMultiplePromotionReceiptsDefaultLocaleId;
			}
			set
			{
				SetClassConfig(ref printMultiplePromotionReceiptsDefaultLocaleId, value, ResourceStrings.GetString(-936566844));
			}
		}
	}
}
