/*
 * Extends the shared accounting settings with QuickBooks-specific options: authorization state and
 * URL, the account, term, tax-rate and payment-method lists to choose from, and the chosen
 * accounts and terms for items, customers, vendors, invoices, bills and receipts. Flags choose
 * which document kinds are saved. List properties never return null and fall back to an empty
 * array instead. The two match-field lists are fixed and kept out of JSON, while the tax-rate and
 * payment-method maps start empty on each new instance.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Accounting
{
    public class QuickBooksConnectorDescription : AccountingConnectorDescription
    {
        public bool IsAuthorized { get; set; }
        public string AuthorizationUrl { get; set; }

        private AccountDescription[] inventoryAccounts;
        /// <summary>
        /// The getter substitutes a new empty array when the field is null, so callers can
        /// enumerate without a null check. The same pattern repeats for every array property below,
        /// and assigning null just restores that empty result.
        /// </summary>
        public AccountDescription[] InventoryAccounts
        {
            get { return inventoryAccounts ?? new AccountDescription[0]; }
            set { inventoryAccounts = value; }
        }

        private AccountDescription[] incomeAccounts;
        public AccountDescription[] IncomeAccounts
        {
            get { return incomeAccounts ?? new AccountDescription[0]; }
            set { incomeAccounts = value; }
        }

        private AccountDescription[] expenseAccounts;
        public AccountDescription[] ExpenseAccounts
        {
            get { return expenseAccounts ?? new AccountDescription[0]; }
            set { expenseAccounts = value; }
        }

        private AccountDescription[] depositAccounts;
        public AccountDescription[] DepositAccounts
        {
            get { return depositAccounts ?? new AccountDescription[0]; }
            set { depositAccounts = value; }
        }

        private AccountDescription[] billAccounts;
        public AccountDescription[] BillAccounts
        {
            get { return billAccounts ?? new AccountDescription[0]; }
            set { billAccounts = value; }
        }

        private TermDescription[] allTerms;
        public TermDescription[] AllTerms
        {
            get { return allTerms ?? new TermDescription[0]; }
            set { allTerms = value; }
        }

        /// <summary>
        /// Built anew on each read and skipped by Newtonsoft serialization, so these fixed choices
        /// are never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public string[] AccountingItemMatchFields { get { return new[] { "Id", "Name" }; } }

        /// <summary>
        /// Offers four partner fields, where items offer only Id and Name.
        /// </summary>
        [JsonIgnore]
        public string[] AccountingPartnerMatchFields { get { return new[] { "Id", "Name", "Email", "Fullname" }; } }

        public string ItemIncomeAccount { get; set; }

        public string ItemInventoryAssetAccount { get; set; }

        public string ItemExpenseAccount { get; set; }

        public string CustomerSalesTerm { get; set; }

        public string VendorSalesTerm { get; set; }

        public bool UseExternalDocumentNumbers { get; set; }

        /// <summary>
        /// These four settings cover each combination of fully or partially paid, with or without
        /// an invoice, and each one is chosen independently.
        /// </summary>
        public QuickBooksOperationType SaveFullyPaidSalesWithInvoiceAs { get; set; }

        public QuickBooksOperationType SavePartiallyPaidSalesWithInvoiceAs { get; set; }

        public QuickBooksOperationType SaveFullyPaidSalesAs { get; set; }

        public QuickBooksOperationType SavePartiallyPaidSalesAs { get; set; }

        public string SalesReceiptDepositAccount { get; set; }

        public string InvoiceSalesTerm { get; set; }

        public bool UseSaleNumberInInvoice { get; set; }

        public bool SavePurchases { get; set; }

        public string BillPaymentsAccount { get; set; }

        public string BillSalesTerm { get; set; }

        public bool SaveRefundReceipts { get; set; }

        public string RefundReceiptSourceAccount { get; set; }

        public bool SavePurchaseOrders { get; set; }

        public bool SaveOffers { get; set; }

        public bool SaveCreditNotes { get; set; }

        private TaxDescription[] allTaxRates;
        public TaxDescription[] AllTaxRates
        {
            get { return allTaxRates ?? new TaxDescription[0]; }
            set { allTaxRates = value; }
        }

        /// <summary>
        /// Unlike the array properties, this default is created once per instance, so a null
        /// assigned later is returned as null.
        /// </summary>
        public Dictionary<long, string> TaxRatesMap { get; set; } = new Dictionary<long, string>();

        private PaymentMethodDescription[] allPaymentMethods;
        public PaymentMethodDescription[] AllPaymentMethods
        {
            get { return allPaymentMethods ?? new PaymentMethodDescription[0]; }
            set { allPaymentMethods = value; }
        }

        /// <summary>
        /// Same construction-time default as TaxRatesMap, with the same behaviour when null is
        /// assigned.
        /// </summary>
        public Dictionary<long, string> PaymentMethodsMap { get; set; } = new Dictionary<long, string>();
    }
}
