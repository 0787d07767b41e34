/*
 * Holds the per-workstation accounting export settings as a configuration add-in and reads the
 * stored category-to-item map for the current workstation. Every setting pairs a backing field
 * with a property whose attribute gives a DbKey, a text value and migration flags. String setters
 * go through SetClassConfig, and bool, long and int setters go through SetValueConfig. The
 * category map is kept apart from these settings, in a CustomConfig record found by category
 * "accounting", sub-key "categoryItemMap" and the current workstation id, and both map getters
 * share that lookup. The static Addin and GetAddinForConfig accessors fetch the registered
 * instance from a configuration's Addins collection by type.
 */
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using System.Linq;

namespace Warehouse.Exchange.Accounting
{
	[Extension("/Warehouse/Business/Config")]
	partial class AccountingConfiguration : ConfigurationBase, IConfigurationAddin {
		/// <summary>
		/// Every setting below has the same shape: a private field that the getter returns as is,
		/// and a setter that passes the field by reference, with the new value, to a base-class
		/// helper, so changes go through that helper instead of assigning the field.
		/// </summary>
		string accountingProgram;
		/// <summary>
		/// The attribute's first argument is written as text even for bool, long and int
		/// properties, for example "true" for the check flags and "0" for the tag ids. DbKey gives
		/// the setting's key, which is not always the property name.
		/// </summary>
		[ConfigurationMemberAttribute("", DbKey = "AccountingProgram", MigrateToDb = true, PerWorkstation = true)]
		public string AccountingProgram {
			get { return accountingProgram; }
			set { SetClassConfig(ref accountingProgram, value); }
		}

		string accountingProgramVersion;
		[ConfigurationMemberAttribute("", DbKey = "AccountingProgramVersion", MigrateToDb = true, PerWorkstation = true)]
		public string AccountingProgramVersion {
			get { return accountingProgramVersion; }
			set { SetClassConfig(ref accountingProgramVersion, value); }
		}

		/// <summary>
		/// The document-type check flags below all carry "true", except CheckCashFlowStatement and
		/// CheckExportPayments, which carry "false".
		/// </summary>
		bool checkReceivedInvoices;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingCheckReceivedInvoices", MigrateToDb = true, PerWorkstation = true)]
		public bool CheckReceivedInvoices {
			get { return checkReceivedInvoices; }
			set { SetValueConfig(ref checkReceivedInvoices, value); }
		}

		bool checkIssuedInvoices;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingCheckIssuedInvoices", MigrateToDb = true, PerWorkstation = true)]
		public bool CheckIssuedInvoices {
			get { return checkIssuedInvoices; }
			set { SetValueConfig(ref checkIssuedInvoices, value); }
		}

		bool checkDebitNotes;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingCheckDebitNotes", MigrateToDb = true, PerWorkstation = true)]
		public bool CheckDebitNotes {
			get { return checkDebitNotes; }
			set { SetValueConfig(ref checkDebitNotes, value); }
		}

		bool checkReceivedCreditNotes;
		/// <summary>
		/// MigrateToDb is false here and for CheckReceivedDebitNotes, while every other
		/// document-type check flag has it set to true.
		/// </summary>
		[ConfigurationMemberAttribute("true", DbKey = "AccountingCheckReceivedCreditNotes", MigrateToDb = false, PerWorkstation = true)]
		public bool CheckReceivedCreditNotes {
			get { return checkReceivedCreditNotes; }
			set { SetValueConfig(ref checkReceivedCreditNotes, value); }
		}

		bool checkReceivedDebitNotes;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingCheckReceivedDebitNotes", MigrateToDb = false, PerWorkstation = true)]
		public bool CheckReceivedDebitNotes {
			get { return checkReceivedDebitNotes; }
			set { SetValueConfig(ref checkReceivedDebitNotes, value); }
		}

		bool checkCreditNotes;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingCheckCreditNotes", MigrateToDb = true, PerWorkstation = true)]
		public bool CheckCreditNotes {
			get { return checkCreditNotes; }
			set { SetValueConfig(ref checkCreditNotes, value); }
		}

		bool checkUninvoicedSales;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingCheckUninvoicedSales", MigrateToDb = true, PerWorkstation = true)]
		public bool CheckUninvoicedSales {
			get { return checkUninvoicedSales; }
			set { SetValueConfig(ref checkUninvoicedSales, value); }
		}

		bool checkCashFlowStatement;
		[ConfigurationMemberAttribute("false", DbKey = "AccountingCheckCashFlowStatement", MigrateToDb = true, PerWorkstation = true)]
		public bool CheckCashFlowStatement {
			get { return checkCashFlowStatement; }
			set { SetValueConfig(ref checkCashFlowStatement, value); }
		}
		
		bool checkExportPayments;
		[ConfigurationMemberAttribute("false", DbKey = "AccountingCheckExportPayments", MigrateToDb = true, PerWorkstation = true)]
		public bool CheckExportPayments {
			get { return checkExportPayments; }
			set { SetValueConfig(ref checkExportPayments, value); }
		}

		bool checkExportPaymentsCash;
		/// <summary>
		/// The DbKey drops the word Check that the property name carries, so a lookup by key must
		/// use AccountingExportPaymentsCash; the same holds for the bank, card and coupon flags
		/// below.
		/// </summary>
		[ConfigurationMemberAttribute("true", DbKey = "AccountingExportPaymentsCash", MigrateToDb = false, PerWorkstation = true)]
		public bool CheckExportPaymentsCash {
			get { return checkExportPaymentsCash; }
			set { SetValueConfig(ref checkExportPaymentsCash, value); }
		}

		bool checkExportPaymentsBank;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingExportPaymentsBank", MigrateToDb = false, PerWorkstation = true)]
		public bool CheckExportPaymentsBank {
			get { return checkExportPaymentsBank; }
			set { SetValueConfig(ref checkExportPaymentsBank, value); }
		}

		bool checkExportPaymentsCard;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingExportPaymentsCard", MigrateToDb = false, PerWorkstation = true)]
		public bool CheckExportPaymentsCard {
			get { return checkExportPaymentsCard; }
			set { SetValueConfig(ref checkExportPaymentsCard, value); }
		}

		bool checkExportPaymentsCoupon;
		[ConfigurationMemberAttribute("true", DbKey = "AccountingExportPaymentsCoupon", MigrateToDb = false, PerWorkstation = true)]
		public bool CheckExportPaymentsCoupon {
			get { return checkExportPaymentsCoupon; }
			set { SetValueConfig(ref checkExportPaymentsCoupon, value); }
		}

		/// <summary>
		/// The two tag ids are longs carried as "0", and the two default accounts below are ints
		/// carried as "304" and "702". Every account setting after them, from receivables onward,
		/// is a string.
		/// </summary>
		long accountingPurchaseTagId;
		[ConfigurationMemberAttribute("0", DbKey = "AccountingPurchaseTagId", MigrateToDb = true, PerWorkstation = true)]
		public long AccountingPurchaseTagId {
			get { return accountingPurchaseTagId; }
			set { SetValueConfig(ref accountingPurchaseTagId, value); }
		}

		long accountingSaleTagId;
		[ConfigurationMemberAttribute("0", DbKey = "AccountingSaleTagId", MigrateToDb = true, PerWorkstation = true)]
		public long AccountingSaleTagId {
			get { return accountingSaleTagId; }
			set { SetValueConfig(ref accountingSaleTagId, value); }
		}

		int accountingDefaultPurchaseAccount;
		[ConfigurationMemberAttribute("304", DbKey = "AccountingDefaultPurchaseAccount", MigrateToDb = true, PerWorkstation = true)]
		public int AccountingDefaultPurchaseAccount {
			get { return accountingDefaultPurchaseAccount; }
			set { SetValueConfig(ref accountingDefaultPurchaseAccount, value); }
		}

		int accountingDefaultSaleAccount;
		[ConfigurationMemberAttribute("702", DbKey = "AccountingDefaultSaleAccount", MigrateToDb = true, PerWorkstation = true)]
		public int AccountingDefaultSaleAccount {
			get { return accountingDefaultSaleAccount; }
			set { SetValueConfig(ref accountingDefaultSaleAccount, value); }
		}

		/// <summary>
		/// From here to LastExportFolder, every setting has MigrateToDb set to false and is written
		/// through SetClassConfig.
		/// </summary>
		string accountingReceivablesAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingReceivablesAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingReceivablesAccount {
			get { return accountingReceivablesAccount; }
			set { SetClassConfig(ref accountingReceivablesAccount, value); }
		}

		string accountingPayablesAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingPayablesAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingPayablesAccount {
			get { return accountingPayablesAccount; }
			set { SetClassConfig(ref accountingPayablesAccount, value); }
		}

		string accountingVatPurchaseAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingVatPurchaseAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingVatPurchaseAccount {
			get { return accountingVatPurchaseAccount; }
			set { SetClassConfig(ref accountingVatPurchaseAccount, value); }
		}

		string accountingVatSaleAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingVatSaleAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingVatSaleAccount {
			get { return accountingVatSaleAccount; }
			set { SetClassConfig(ref accountingVatSaleAccount, value); }
		}

		string accountingCashAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingCashAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingCashAccount {
			get { return accountingCashAccount; }
			set { SetClassConfig(ref accountingCashAccount, value); }
		}

		string accountingBankAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingBankAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingBankAccount {
			get { return accountingBankAccount; }
			set { SetClassConfig(ref accountingBankAccount, value); }
		}

		string accountingCardAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingCardAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingCardAccount {
			get { return accountingCardAccount; }
			set { SetClassConfig(ref accountingCardAccount, value); }
		}

		string accountingCouponAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingCouponAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingCouponAccount {
			get { return accountingCouponAccount; }
			set { SetClassConfig(ref accountingCouponAccount, value); }
		}

		/// <summary>
		/// These purchase-side payment accounts mirror the cash, bank, card and coupon accounts
		/// above, with a Purchase prefix in both the property name and the DbKey.
		/// </summary>
		string accountingPurchaseCashAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingPurchaseCashAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingPurchaseCashAccount {
			get { return accountingPurchaseCashAccount; }
			set { SetClassConfig(ref accountingPurchaseCashAccount, value); }
		}

		string accountingPurchaseBankAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingPurchaseBankAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingPurchaseBankAccount {
			get { return accountingPurchaseBankAccount; }
			set { SetClassConfig(ref accountingPurchaseBankAccount, value); }
		}

		string accountingPurchaseCardAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingPurchaseCardAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingPurchaseCardAccount {
			get { return accountingPurchaseCardAccount; }
			set { SetClassConfig(ref accountingPurchaseCardAccount, value); }
		}

		string accountingPurchaseCouponAccount;
		[ConfigurationMemberAttribute("", DbKey = "AccountingPurchaseCouponAccount", MigrateToDb = false, PerWorkstation = true)]
		public string AccountingPurchaseCouponAccount {
			get { return accountingPurchaseCouponAccount; }
			set { SetClassConfig(ref accountingPurchaseCouponAccount, value); }
		}

		string lastExportFolder;
		[ConfigurationMemberAttribute("", DbKey = "AccountingLastExportFolder", MigrateToDb = false, PerWorkstation = true)]
		public string LastExportFolder {
			get { return lastExportFolder; }
			set { SetClassConfig(ref lastExportFolder, value); }
		}

		/// <summary>
		/// Sets nothing itself, so every field keeps its type's default (null, false or 0) until a
		/// setter runs.
		/// </summary>
		public AccountingConfiguration() {}

		/// <summary>
		/// Returns the stored map together with its record. When no record exists, it returns an
		/// empty map plus a CustomConfig built here, handed back through mapConfig.
		/// </summary>
		public AccountingCategoryItemMap GetAccountingCategoryItemsGroupMap(out CustomConfig mapConfig)
		{
			// mapConfig is assigned before the null test so that the caller receives the stored
			// record whenever one exists.
			mapConfig = GetAccountingCategoryItemsGroupConfigData();
			if (mapConfig != null)
				return mapConfig.GetJsonData<AccountingCategoryItemMap>();

			// The new record repeats the values the lookup filters on: category "accounting",
			// empty profile and key, sub-key "categoryItemMap" and the current workstation id. A
			// record built here therefore matches a later lookup for this workstation. Format
			// "json" pairs with GetJsonData on the read path.
			mapConfig = new CustomConfig
			{
				Category = "accounting",
				Profile = string.Empty,
				Key = string.Empty,
				SubKey = "categoryItemMap",
				WorkstationId = BusinessDomain.CurrentWorkstation.Id,
				Format = "json"
			};
			// The empty map is a separate instance, and nothing here writes it into mapConfig.
			return new AccountingCategoryItemMap();
		}

		public static AccountingCategoryItemMap GetAccountingCategoryItemsGroupMap()
		{
			var mapConfig = GetAccountingCategoryItemsGroupConfigData();
			// The null-conditional call together with ?? yields an empty map both when no record
			// exists and when GetJsonData returns null. No record is created on this path.
			return mapConfig?.GetJsonData<AccountingCategoryItemMap>() ?? new AccountingCategoryItemMap();
		}
		
		public static AccountingConfiguration Addin
		{
			// Takes the instance registered under this type in the application configuration and
			// casts it; an object of another type in that slot makes the cast throw
			// InvalidCastException.
			get { return (AccountingConfiguration) BusinessDomain.AppConfiguration.Addins[typeof(AccountingConfiguration)]; }
		}

		public static AccountingConfiguration GetAddinForConfig(ConfigurationHolder config)
		{
			// Performs the same type-keyed lookup as Addin, but against the ConfigurationHolder
			// passed in instead of the application configuration.
			return (AccountingConfiguration) config.Addins[typeof(AccountingConfiguration)];
		}

		/// <summary>The stored accounting category map of this workstation, or null.</summary>
		static CustomConfig GetAccountingCategoryItemsGroupConfigData ()
		{
			// The workstation id is read once before the query, so the filter compares every
			// record with the same value.
			long workstation = BusinessDomain.CurrentWorkstation.Id;
			// The workstation is not passed to CustomConfig.Get, so the match on WorkstationId
			// happens here. FirstOrDefault keeps the first matching record and returns null when
			// none matches, which both map getters treat as no stored map.
			return CustomConfig.Get ("accounting", string.Empty, string.Empty, "categoryItemMap").FirstOrDefault (config => config.WorkstationId == workstation);
		}
	}
}
