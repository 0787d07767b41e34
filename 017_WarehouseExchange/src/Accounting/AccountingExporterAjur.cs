/*
 * Exports sales documents and sale-related operations into up to four quoted, semicolon-separated
 * text files in a chosen folder. Export loads an AccountingDataSet for the given filters. It first
 * writes issued invoices, credit notes and debit notes through ExportInvoiceLine into the SA1/SA2
 * pair, as one header record per document plus its line records. It then writes the operations of
 * issued invoices and of uninvoiced sales through ExportPaymentLine into the SC1/SC2 pair. Both
 * helpers share the writers and the ref flags that Export owns, and Export later uses those flags
 * to delete files that stayed empty. Without a licensed consumer, a single counter shared by every
 * section stops the run after ten processed documents or operations, then raises
 * LicenseLimitationException once the files are closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Licensing;
using Warehouse.Business.Documents;
using Warehouse.Business.Licensing;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;

namespace Warehouse.Exchange.Accounting
{
    [Mono.Addins.Extension("/Warehouse/Business/AccountingExport")]
    class AccountingExporterAjur : Exchangers.TextDataExchanger, IAccountingExporter
    {
        /// <summary>
        /// Returned by both ExchangeId and ExchangeType, so changing it changes both identifiers at
        /// once.
        /// </summary>
        public const string EXCHANGE_ID = "Бонев Софт Ажур";

        /// <summary>
        /// Kept parameterless and empty; Export builds all the state it needs on each call.
        /// </summary>
        public AccountingExporterAjur()
        {
        }

        public override string ExchangeId => EXCHANGE_ID;

        public override string ExchangeType => EXCHANGE_ID;

        /// <summary>
        /// Capability flags read by callers: received documents, cash flow and payments are
        /// reported as unsupported, while uninvoiced sales and item group mapping are reported as
        /// supported.
        /// </summary>
        public bool CanExportReceivedInvoices => false;
        public bool CanExportReceivedCreditNotes => false;
        public bool CanExportReceivedDebitNotes => false;
        public bool CanExportCashFlowStatement => false;
        public bool CanExportPayments => false;
        public bool CanExportUninvoicedSales => true;
        public bool UsesItemsGroupMapping => true;
        public bool UsesAccountNumbers => false;
        /// <summary>
        /// Output goes to settings.FolderName rather than a single file, because one run writes up
        /// to four files.
        /// </summary>
        public override bool UsesFile => false;
        public override bool UsesFolder => true;
        /// <summary>
        /// Export formats the current date with this pattern once and reuses the string in all four
        /// file names, so the files of one run share the same stamp.
        /// </summary>
        public string DefaultFileFormat => "dd.MM.yyyy ";

        /// <summary>
        /// Builds a new empty list on every read, so no version choice is offered.
        /// </summary>
        public IList<string> Versions => new List<string>();

        public override bool AllowExportedFileOpen => false;

        public override bool AllowFileFormat => false;

        public void Export(ExportSettings settings, AccountingFilters filters)
        {
            // The data set's IssuedInvoices is enumerated twice: once for document headers, and
            // again for the operations of each invoice in the second file pair.
            var data = new AccountingDataSet(filters);
            data.Load(true);
            Exchangers.ExchangerBase.DisplayLicenseLimitationWarning();
            // A missing license consumer is treated the same as an unlicensed one.
            var notLicensedBusiness =
                LicenseConsumer.Current == null ||
                LicenseConsumer.Current.Status != LicenseConsumerStatus.Licensed;
            // Shared by every section. With the `count++ >= 10` test, the first ten iterations
            // pass (counter values 0 to 9). The eleventh sees 10, sets licenseLimitation and
            // breaks. For example, after six invoices the counter is 6, so only four more
            // documents or operations follow in later sections.
            var allowedOperationsCount = 0;
            var licenseLimitation = false;

            // Filled only in the second file pair, where operation records need accounting
            // categories from item groups.
            AccountingCategoryItemMap usedGroupMap = null;

            var dateString = DateTime.Now.ToString(DefaultFileFormat);
            // One code page (1251) is used for all four writers.
            var encoding = Encoding.GetEncoding(1251);

            // Each name is the folder, then a prefix, then dateString, then "txt". SA1 receives
            // document headers and SA2 their detail lines.
            string invoicesFile = Path.Combine(settings.FolderName, $"SA1_{dateString}txt"),
                invoicesDetailsFile = Path.Combine(settings.FolderName, $"SA2_{dateString}txt");

            // ExportInvoiceLine sets these after its first header and detail writes. They decide
            // whether a line break precedes a record, and below whether a file stayed empty.
            var anySale = false;
            var anySaleDetail = false;

            // Each writer opens with append false, so the file is created or overwritten even if
            // nothing is written. Both writers are disposed when this block ends, before the
            // empty-file cleanup.
            using (var saleWriter = new StreamWriter(invoicesFile, false, encoding))
            using (var saleDetailWriter = new StreamWriter(invoicesDetailsFile, false, encoding))
            {
                if (filters.ExportIssuedInvoices)
                {
                    foreach (var issuedInvoice in data.IssuedInvoices)
                    {
                        // Counting happens before the document is processed. A document that
                        // ExportInvoiceLine skips (no operation or no partner) still uses one of
                        // the ten slots.
                        if (notLicensedBusiness)
                        {
                            if (allowedOperationsCount++ >= 10)
                            {
                                licenseLimitation = true;
                                break;
                            }
                        }

                        // Issued invoices reach their sale through GetOperation, while credit and
                        // debit notes are looked up by OperationNumber below.
                        var operation = issuedInvoice.GetOperation<Sale, SaleDetail>();
                        ExportInvoiceLine(issuedInvoice, operation,
                            operation.Details.Cast<OperationDetail>().ToArray(),
                            saleWriter, saleDetailWriter, ref anySale, ref anySaleDetail);
                    }
                }

                // Once the limit is hit in an earlier loop, this section and the debit-note
                // section are skipped entirely.
                if (filters.ExportCreditNotes && !licenseLimitation)
                {
                    foreach (var creditNote in data.CreditNotes)
                    {
                        if (notLicensedBusiness)
                        {
                            if (allowedOperationsCount++ >= 10)
                            {
                                licenseLimitation = true;
                                break;
                            }
                        }

                        // GetById can return null. The `?.` keeps the details expression from
                        // dereferencing it, and ExportInvoiceLine then returns without writing.
                        var operation = CreditNote.GetById(creditNote.OperationNumber);
                        ExportInvoiceLine(creditNote, operation, operation?.Details.Cast<OperationDetail>().ToArray(),
                            saleWriter, saleDetailWriter, ref anySale, ref anySaleDetail);
                    }
                }

                if (filters.ExportDebitNotes && !licenseLimitation)
                {
                    foreach (var debitNote in data.DebitNotes)
                    {
                        if (notLicensedBusiness)
                        {
                            if (allowedOperationsCount++ >= 10)
                            {
                                licenseLimitation = true;
                                break;
                            }
                        }

                        var operation = DebitNote.GetById(debitNote.OperationNumber);
                        ExportInvoiceLine(debitNote, operation, operation?.Details.Cast<OperationDetail>().ToArray(),
                            saleWriter, saleDetailWriter, ref anySale, ref anySaleDetail);
                    }
                }
            }

            // Runs after the writers are closed, so the files can be deleted. An SA file that
            // received no record is removed instead of being left empty.
            if (!anySale && File.Exists(invoicesFile))
            {
                File.Delete(invoicesFile);
            }

            if (!anySaleDetail && File.Exists(invoicesDetailsFile))
            {
                File.Delete(invoicesDetailsFile);
            }

            string paymentsFile, paymentsDetailsFile;

            {

                // Second pair of files: SC1 gets one header record per operation and SC2 one
                // record per detail line.
                paymentsFile = Path.Combine(settings.FolderName, $"SC1_{dateString}txt");
                paymentsDetailsFile = Path.Combine(settings.FolderName, $"SC2_{dateString}txt");

                var anyPayment = false;
                var anyPaymentDetail = false;

                using (var paymentWriter = new StreamWriter(paymentsFile, false, encoding))
                using (var paymentDetailWriter = new StreamWriter(paymentsDetailsFile, false, encoding))
                {
                    usedGroupMap = null;

                    if (filters.ExportIssuedInvoices && !licenseLimitation)
                    {
                        // The item group map is loaded only when a section that needs it runs. The
                        // uninvoiced-sales section reuses it through `??` if it is already loaded.
                        usedGroupMap = AccountingConfiguration.GetAccountingCategoryItemsGroupMap();

                        foreach (var invoice in data.IssuedInvoices)
                        {
                            // The inner loop's break only leaves the operations of the current
                            // invoice. This check, which does not increment, stops the outer loop
                            // at the next invoice once the counter has reached 10.
                            if (notLicensedBusiness && allowedOperationsCount >= 10)
                            {
                                licenseLimitation = true;
                                break;
                            }

                            // Each operation returned for the invoice counts separately toward the
                            // limit. The invoice is passed along so its number and date fill the
                            // invoice columns of the record.
                            foreach (var payment in invoice.GetAllOperations())
                            {
                                if (notLicensedBusiness)
                                {
                                    if (allowedOperationsCount++ >= 10)
                                    {
                                        licenseLimitation = true;
                                        break;
                                    }
                                }

                                // An operation with no detail lines, or with no cached partner, is
                                // skipped inside ExportPaymentLine but has already been counted
                                // here.
                                ExportPaymentLine(payment, payment.DetailsBase.ToArray(), invoice, usedGroupMap,
                                    paymentWriter, paymentDetailWriter, ref anyPayment, ref anyPaymentDetail
                                );
                            }
                        }
                    }

                    if (filters.ExportUnInvoicedSales && !licenseLimitation)
                    {
                        usedGroupMap = usedGroupMap ?? AccountingConfiguration.GetAccountingCategoryItemsGroupMap();

                        // Sales from UnInvoicedSales are written with a null invoice, which
                        // switches the invoice-dependent columns to their uninvoiced values.
                        foreach (Sale sale in data.UnInvoicedSales)
                        {
                            if (notLicensedBusiness)
                            {
                                if (allowedOperationsCount++ >= 10)
                                {
                                    licenseLimitation = true;
                                    break;
                                }
                            }

                            // Details are loaded explicitly before Details is read and converted
                            // to the array ExportPaymentLine expects.
                            sale.LoadDetails();

                            ExportPaymentLine(
                                sale, sale.Details.Cast<OperationDetail>().ToArray(), null, usedGroupMap,
                                paymentWriter, paymentDetailWriter, ref anyPayment, ref anyPaymentDetail
                            );
                        }
                    }
                }

                // Same cleanup as for the SA files, for the SC pair once its writers are closed.
                if (!anyPayment && File.Exists(paymentsFile))
                {
                    File.Delete(paymentsFile);
                }

                if (!anyPaymentDetail && File.Exists(paymentsDetailsFile))
                {
                    File.Delete(paymentsDetailsFile);
                }
            }

            // Thrown only after every writer is closed and empty files are removed, so records
            // written before the limit stay on disk.
            if (licenseLimitation)
            {
                throw new LicenseLimitationException(
                    string.Format(CoreTranslations.LicenseLimitationWarning, DataHelper.ProductName) +
                    LicenseHelper.GetLicenseLimitationWarningAddon());
            }
        }

        /// <summary>
        /// Writes one positional header record to writer and one record per detail to
        /// detailsWriter. Each values.Add is a column, so inserting or removing one shifts every
        /// later column.
        /// </summary>
        private static void ExportInvoiceLine(
            InvoiceBase invoice, Operation operation, OperationDetail[] operationDetails,
            StreamWriter writer, StreamWriter detailsWriter, ref bool anySaleWritten, ref bool anyDetailWritten)
        {
            // A document with no operation, or whose partner is not in Partner.Cache, produces no
            // records and leaves both flags unchanged.
            if (operation == null)
            {
                return;
            }

            var partner = Partner.Cache.GetById(operation.PartnerId);

            if (partner == null)
            {
                return;
            }

            var values = new List<string>();
            // The same ten-wide formatted number starts every detail record below, which ties SA2
            // lines to their SA1 header.
            values.Add(Operation.GetFormattedOperationNumber(invoice.Number, 10));
            values.Add("1");
            values.Add(invoice.Date.ToString("dd/MM/yyyy"));
            values.Add(invoice.TaxDate.ToString("dd/MM/yyyy"));
            // Falls back to the configured main accounting currency when the default currency's
            // name is null, empty or whitespace.
            values.Add(string.IsNullOrWhiteSpace(Currency.Default.Name)
                ? BusinessDomain.AppConfiguration.AccountingMainCurrency
                : Currency.Default.Name);
            values.Add("0");
            // Document type code is 0 for an invoice, 1 for a debit note and 2 for a credit note.
            // Any other type throws before anything is written for this document, and the
            // exception leaves Export through its using blocks.
            switch (invoice.DocumentType)
            {
                case DocumentType.Invoice:
                    values.Add("0");
                    break;
                case DocumentType.DebitNote:
                    values.Add("1");
                    break;
                case DocumentType.CreditNote:
                    values.Add("2");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            values.Add("1");
            // Null partner fields are turned into empty strings first, so PadOrTrimLeft and First
            // never receive null. The code goes to width 7 with '0', and the other fields use
            // limits 30, 60, 15 and 14.
            values.Add((partner.Code ?? string.Empty).PadOrTrimLeft(7, '0'));
            values.Add((partner.Name ?? string.Empty).First(30));
            values.Add((partner.Address ?? string.Empty).First(60));
            values.Add((partner.TaxNumber ?? string.Empty).First(15));
            values.Add((partner.Bulstat ?? string.Empty).First(14));
            // The VAT code comes from the first detail only. Exemption is tested first, so an
            // exempt detail at 20% still yields "2". Rates other than 20, 7 and 0 leave the column
            // empty.
            var vatPercent = operationDetails[0].VatPercent;
            if (operationDetails[0].IsVATExempt)
            {
                values.Add("2");
            }
            else if (vatPercent.IsEqualTo(20.0D))
            {
                values.Add("1");
            }
            else if (vatPercent.IsEqualTo(7.0D))
            {
                values.Add("0");
            }
            else if (vatPercent.IsEqualTo(0.0D))
            {
                values.Add("3");
            }
            else
            {
                values.Add(string.Empty);
            }
            // Reason, LiablePerson, Location, Provider and Description may be null; string.Join
            // writes null elements as empty fields.
            values.Add(invoice.Reason);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(partner.LiablePerson);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(invoice.Location);
            // Debit and credit notes carry the referenced document's number and date. Invoices get
            // two empty columns instead, so every record has the same column count.
            if (invoice.DocumentType != DocumentType.Invoice)
            {
                values.Add(Operation.GetFormattedOperationNumber(invoice.ReferenceNumber, 10));
                values.Add(invoice.ReferenceDate.ToString("dd/MM/yyyy"));
            }
            else
            {
                values.Add(string.Empty);
                values.Add(string.Empty);
            }

            values.Add(invoice.Reason);
            // An unknown payment method id and any base type other than cash, bank card or bank
            // transfer both map to "1".
            var paymentType = PaymentType.Cache.GetById(invoice.PaymentMethod);
            if (paymentType == null)
            {
                values.Add("1");
            }
            else
            {
                switch (paymentType.BaseType)
                {
                    case BasePaymentType.Cash:
                        values.Add("0");
                        break;
                    case BasePaymentType.BankCard:
                        values.Add("1");
                        break;
                    case BasePaymentType.BankTransfer:
                        values.Add("2");
                        break;
                    default:
                        values.Add("1");
                        break;
                }
            }
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(invoice.Date.ToString("dd/MM/yyyy"));
            values.Add("1");
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(invoice.Provider);
            // Credit notes flip the sign of every amount. For example, a Total of 1234.5 on a
            // credit note becomes "-1,234.50", because N2 with the invariant culture adds a comma
            // group separator and two decimals.
            var operationSign = invoice.DocumentType == DocumentType.CreditNote ? -1 : 1;
            // Total fills both the net and goods columns, here and again in the rounded pair
            // below.
            values.Add((invoice.Total * operationSign).ToString("N2", CultureInfo.InvariantCulture)); // CurrencyNetTotal
            values.Add((invoice.Total * operationSign).ToString("N2", CultureInfo.InvariantCulture));        //CurrencyGoodsTotal
            values.Add((invoice.Vat * operationSign).ToString("N2", CultureInfo.InvariantCulture));
            values.Add((invoice.TotalPlusVat * operationSign).ToString("N2", CultureInfo.InvariantCulture));
            values.Add("1");
            values.Add("0");
            values.Add((invoice.Total * operationSign).ToString("N2", CultureInfo.InvariantCulture));          // CurrencyNetTotalRound
            values.Add((invoice.Total * operationSign).ToString("N2", CultureInfo.InvariantCulture));          // CurrencyGoodsTotalRound
            values.Add((invoice.Vat * operationSign).ToString("N2", CultureInfo.InvariantCulture));             // CurrencyVatSum
            values.Add((invoice.TotalPlusVat * operationSign).ToString("N2", CultureInfo.InvariantCulture));    // CurrencyTotalRound
            values.Add("1");                                                                                  // CurrencyPaid
            values.Add("0");                                                                                  // Cash vs Bank
            values.Add("1");                                                                                  // SwiftPayment - SW по Банка
            values.Add("1");                                                                                  // LimitedDelivery
            values.Add(string.Empty);                                                                         // UniqueId
            values.Add(string.Empty);                                                                         // VatNumber
            values.Add(string.Empty);                                                                         // Commission
            values.Add(string.Empty);                                                                         // Tollage
            values.Add(string.Empty);                                                                         // InsurancePremium
            values.Add(string.Empty);                                                                         // AdditionalDeliveryCost
            values.Add(string.Empty);                                                                         // InCashRegister
            values.Add(string.Empty);                                                                         // AgentCode
            values.Add(string.Empty);                                                                         // DeliveryDate
            values.Add(string.Empty);                                                                         // User
            values.Add(string.Empty);                                                                         // PosDevice
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add("0");                                                                                  // ObjectType
            values.Add("1");
            values.Add(invoice.Description);                                                                  // Object
            values.Add(string.Empty);                                                                         // OrderId
            values.Add(string.Empty);                                                                         // ServiceCenter
            values.Add(string.Empty);                                                                         // SalesFactor
            values.Add(string.Empty);                                                                         // Project
            values.Add(string.Empty);                                                                         // AccountingGender
            values.Add(string.Empty);                                                                         // AccountingGenderVat
            values.Add(string.Empty);                                                                         // Deposit
            values.Add(string.Empty);                                                                         // IsPrinted
            values.Add(string.Empty);                                                                         // StockPooling
            values.Add(string.Empty);                                                                         // AccountingGenderRevenue
            values.Add(string.Empty);                                                                         // AICSales
            values.Add(string.Empty);                                                                         // Period
            values.Add(string.Empty);                                                                         // BGFXExport
            values.Add(string.Empty);                                                                         // DeliveryNoteEx
            values.Add(string.Empty);                                                                         // OriginalInvoiceNo
            values.Add(string.Empty);                                                                         // IsCashPayment
            values.Add(string.Empty);                                                                         // IsCashRegPayment
            values.Add(string.Empty);                                                                         // ExternalPayment
            values.Add(string.Empty);                                                                         // ExetnalPaymentStatus
            values.Add(string.Empty);                                                                         // DCPackageCode
            values.Add(string.Empty);                                                                         // DCInvoiceNumber
            values.Add(string.Empty);                                                                         // PartnerClass
            values.Add(string.Empty);                                                                         // Turnover
            values.Add(string.Empty);                                                                         // Deliver
            values.Add(string.Empty);                                                                         // BankRef
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);

            // A line break is written before every record except the first, so the file has no
            // trailing newline. The ref flag carries this state across calls for different
            // documents.
            if (anySaleWritten)
            {
                writer.WriteLine();
            }

            // Each value is wrapped in double quotes and joined by ";". For example, values A and
            // 1 produce "A";"1".
            writer.Write("\"{0}\"", string.Join("\";\"", values));
            anySaleWritten = true;

            // Line numbers restart at 1 for each document.
            int detailLineNumber = 1;
            // Read once per document. The lot column is filled only when lots are enabled.
            bool allowLots = BusinessDomain.AppConfiguration.ItemsManagementUseLots;

            foreach (var detail in operationDetails)
            {
                values.Clear();

                values.Add(Operation.GetFormattedOperationNumber(invoice.Number, 10));
                values.Add("1");
                values.Add((detailLineNumber++).ToString(CultureInfo.InvariantCulture)); //LineNumber
                // The location code comes from the operation, so every line of a document carries
                // the same one.
                values.Add(operation.LocationCode);
                values.Add(detail.ItemCode);
                values.Add(allowLots ? detail.Lot : string.Empty);
                // A missing production or expiration date gives an empty column rather than a
                // default date.
                values.Add(detail.ProductionDate?.ToString("dd/MM/yyyy") ?? string.Empty);      //ProductionDate 7-ма колона
                values.Add(string.Empty);
                values.Add(detail.ExpirationDate?.ToString("dd/MM/yyyy") ?? string.Empty);
                values.Add(detail.ItemName);
                values.Add(detail.MUnitName);
                // Quantity is written twice: here with plain invariant formatting (2.5 becomes
                // "2.5"), and again further down with N3 ("2.500").
                values.Add(detail.Quantity.ToString(CultureInfo.InvariantCulture));
                values.Add("1");
                values.Add("0");
                // The original price fills two columns, and the discounted PriceOutWithoutVAT
                // fills four.
                values.Add(detail.OriginalPriceOutWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.OriginalPriceOutWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.Discount.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceOutWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceOutWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceOutWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceOutWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(detail.VatPercent.ToString(CultureInfo.InvariantCulture));

                // The purchase-side price without VAT is included in the sale line record.
                values.Add(detail.PriceInWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.Quantity.ToString("N3", CultureInfo.InvariantCulture));
                values.Add(string.Empty);                                                        // LOCATIONCOUNT
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);

                if (anyDetailWritten)
                {
                    detailsWriter.WriteLine();
                }

                detailsWriter.Write("\"{0}\"", string.Join("\";\"", values));
                anyDetailWritten = true;
            }
        }

        /// <summary>
        /// Writes one SC1 header per operation and one SC2 record per detail. It handles In and Out
        /// operations only, and its columns are positional like those in ExportInvoiceLine.
        /// </summary>
        private static void ExportPaymentLine(
            Operation operation, OperationDetail[] operationDetails, InvoiceBase invoice,
            AccountingCategoryItemMap map, StreamWriter writer, StreamWriter detailsWriter,
            ref bool anyPaymentWritten, ref bool anyPaymentDetailWritten)
        {
            // The cast to object makes this a plain reference check that bypasses any == operator
            // on Operation. An empty detail array is skipped because the header reads
            // operationDetails[0].
            if ((object)operation == null || operationDetails.Length == 0)
            {
                return;
            }

            var partner = Partner.Cache.GetById(operation.PartnerId);

            if (partner == null)
            {
                return;
            }

            var values = new List<string>();

            // In and Out map to paired codes in several columns: 1/2 here, 1/0 after the number,
            // then 0/1 and 2/3 further on. Any other type returns before a record is written,
            // leaving both flags unchanged.
            switch (operation.OperationType)
            {
                case OperationType.In:
                    values.Add("1");
                    break;
                case OperationType.Out:
                    {
                        values.Add("2");
                        break;
                    }
                default:
                    return;
            }

            values.Add(Operation.GetFormattedOperationNumber(operation.Id, 10));
            switch (operation.OperationType)
            {
                case OperationType.In:
                    values.Add("1");
                    break;
                case OperationType.Out:
                    {
                        values.Add("0");
                        break;
                    }
                default:
                    return;
            }
            values.Add("1");
            values.Add(operation.Date.ToString("dd/MM/yyyy"));
            values.Add(operation.Date.ToString("dd/MM/yyyy"));
            // If the first detail has no Item, it is fetched from Item.Cache and stored on the
            // detail, so the detail loop reuses it.
            var item = operationDetails[0].Item ?? (operationDetails[0].Item = Item.Cache.GetById(operationDetails[0].ItemId));

            // The header's accounting category comes from the first detail's item group,
            // translated through the map that Export passed in.
            var group = ItemsGroup.Cache.GetById(item.GroupId);
            values.Add(map.GetUsedAccountingCategory(group.Code));
            // Filtered with char.IsDigit, unlike the zero-padded code in the invoice file.
            values.Add((partner.Code ?? string.Empty).Filter(char.IsDigit));
            values.Add(string.Empty);
            values.Add(string.Empty);
            // Both totals sum over all detail lines. With PriceIn lines of 2 × 5.00 and 1 × 3.50,
            // NetTotal is "13.50". GoodsTotal applies PriceOut the same way.
            values.Add(operationDetails.Sum(d => d.Quantity * d.PriceIn).ToString("N2", CultureInfo.InvariantCulture)); // NetTotal
            values.Add(operationDetails.Sum(d => d.Quantity * d.PriceOut).ToString("N2", CultureInfo.InvariantCulture));  // GoodsTotal
            values.Add(string.Empty); // TotalPaid
            values.Add("1");
            // For uninvoiced sales the invoice is null, so the number and date columns are empty.
            // The `?.` keeps ToString from running on a missing invoice.
            values.Add(invoice?.DocumentNumber ?? string.Empty);
            values.Add(invoice?.Date.ToString("dd/MM/yyyy") ?? string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            // Partner fields use different limits from the invoice file: 30, 30, 13, 15 and 25.
            values.Add((partner.Name ?? string.Empty).First(30));
            values.Add((partner.Address ?? string.Empty).First(30));
            values.Add((partner.Bulstat ?? string.Empty).First(13));
            values.Add((partner.TaxNumber ?? string.Empty).First(15));
            values.Add((partner.LiablePerson ?? string.Empty).First(25));
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            // Takes the StringValue of the property keyed "InvoiceProviderNumber", or an empty
            // field when the operation has none.
            values.Add(operation.Properties.FirstOrDefault(p => p.Key == "InvoiceProviderNumber")?.StringValue ?? string.Empty);
            values.Add(operation.Note);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            switch (operation.OperationType)
            {
                case OperationType.In:
                    values.Add("0");
                    break;
                case OperationType.Out:
                    {
                        values.Add("1");
                        break;
                    }
                default:
                    return;
            }
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            // "0" marks an operation tied to an invoice and "1" an uninvoiced sale.
            values.Add(invoice != null ? "0" : "1");
            values.Add(string.Empty);
            switch (operation.OperationType)
            {
                case OperationType.In:
                    // Both types behave alike here: "0" when an invoice is present, otherwise an
                    // empty column.
                    values.Add(invoice != null ? "0" : string.Empty);
                    break;
                case OperationType.Out:
                    {
                        values.Add(invoice != null ? "0" : string.Empty);
                        break;
                    }
                default:
                    return;
            }

            switch (operation.OperationType)
            {
                case OperationType.In:
                    values.Add("2");
                    break;
                case OperationType.Out:
                    {
                        values.Add("3");
                        break;
                    }
                default:
                    return;
            }
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);
            values.Add(string.Empty);

            // Same separator logic as the invoice records, tracked with the payment flags.
            if (anyPaymentWritten)
            {
                writer.WriteLine();
            }

            writer.Write("\"{0}\"", string.Join("\";\"", values));
            anyPaymentWritten = true;

            // Line numbers restart at 1 for each operation.
            var linenumber = 1;
            bool allowLots = BusinessDomain.AppConfiguration.ItemsManagementUseLots;

            foreach (var detail in operationDetails)
            {
                values.Clear();

                // Detail records repeat the header's type code and formatted number, so SC2 lines
                // can be matched to their SC1 record.
                switch (operation.OperationType)
                {
                    case OperationType.In:
                        values.Add("1");
                        break;
                    case OperationType.Out:
                        {
                            values.Add("2");
                            break;
                        }
                    default:
                        return;
                }

                values.Add(Operation.GetFormattedOperationNumber(operation.Id, 10));
                switch (operation.OperationType)
                {
                    case OperationType.In:
                        values.Add("1");
                        break;
                    case OperationType.Out:
                        {
                            values.Add("0");
                            break;
                        }
                    default:
                        return;
                }
                values.Add("1");
                values.Add((linenumber++).ToString(CultureInfo.InvariantCulture));
                values.Add(detail.ItemCode);
                values.Add(allowLots ? detail.Lot : string.Empty);
                values.Add("1");
                values.Add(detail.VatPercent.ToString(CultureInfo.InvariantCulture));
                values.Add(detail.MUnitName);
                // Quantity is written twice without a format string. PriceOut and the trailing
                // PriceIn use three decimals (N3), while the other prices use two.
                values.Add(detail.Quantity.ToString(CultureInfo.InvariantCulture));
                values.Add(detail.Quantity.ToString(CultureInfo.InvariantCulture));
                values.Add(detail.PriceOut.ToString("N3", CultureInfo.InvariantCulture));
                values.Add(detail.PriceIn.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceOutWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceInWithoutVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceInPlusVAT.ToString("N2", CultureInfo.InvariantCulture));
                values.Add(detail.PriceIn.ToString("N3", CultureInfo.InvariantCulture));
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(detail.ItemName);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(detail.ExpirationDate?.ToString("dd/MM/yyyy") ?? string.Empty);
                values.Add(detail.MUnitName);
                // Each line's own item group gives its category, so lines may differ from the
                // header, which uses only the first line's group.
                item = detail.Item ?? (detail.Item = Item.Cache.GetById(detail.ItemId));
                group = ItemsGroup.Cache.GetById(item.GroupId);
                values.Add(map.GetUsedAccountingCategory(group.Code));
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);
                values.Add(string.Empty);

                if (anyPaymentDetailWritten)
                {
                    detailsWriter.WriteLine();
                }

                detailsWriter.Write("\"{0}\"", string.Join("\";\"", values));
                anyPaymentDetailWritten = true;
            }
        }
    }
}
