/*
 * Exports sales, debit notes and credit notes as invoice XML, writing one file per document.
 * Export reads the exchange set's rows into DocumentInfo records, reloads each operation and, for
 * notes, its reference invoice. It then calls BuildInvoiceXml, which always builds a head,
 * parties, lines and totals section in that order. Line and summary amounts use the same
 * absolute-value arithmetic, so summary values are sums of the per-line values. The written paths
 * are handed to ProcessExportedFiles only after all documents are saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Data;
using OT=Warehouse.Data.OperationType;

namespace Warehouse.Exchange.Exchangers
{
    /// <summary>
    /// Exporter for ECOD e-invoice XML format focused on sales exports (sales invoices + debit/credit notes).
    /// One file per exported document.
    /// </summary>
    [Mono.Addins.Extension("/Warehouse/Business/Exchange")]
    class ECODDataExporter : ExchangerBase, IDataExporter, IDataExchanger
    {
        // === Document Info ===
        internal class DocumentInfo
        {
            /// <summary>
            /// Database id of the operation; ExtractDocumentsFromExchangeSet keeps only positive
            /// ids, and only one record per id.
            /// </summary>
            public long OperationId;
            /// <summary>
            /// Invoice number taken from the row's OtherNumber column, trimmed; rows without one
            /// never produce a record. It also names the output file.
            /// </summary>
            public string InvoiceNumber;
            /// <summary>
            /// Stays DateTime.MinValue when neither OtherDate nor OperationBaseDate yielded a date;
            /// BuildHead then falls back to the operation's own date.
            /// </summary>
            public DateTime InvoiceDate;
            /// <summary>
            /// Defaults to Sale when the row has no type column or an empty value; it decides how
            /// LoadOperation fetches the operation and which document type is written.
            /// </summary>
            public OperationType OperationType;
            /// <summary>
            /// Filled only by LoadDocumentReferenceInfo for debit and credit notes, and left null
            /// when no note document is found.
            /// </summary>
            public string ReferenceInvoiceNumber;
            /// <summary>
            /// Set together with ReferenceInvoiceNumber; it is written to the XML only when that
            /// number is not blank.
            /// </summary>
            public DateTime ReferenceInvoiceDate;
        }

        /// <summary>
        /// Keys are matched case-insensitively because of the OrdinalIgnoreCase comparer, and
        /// several keys share one target, so different spellings of a unit collapse to a single
        /// output code. Units that are not keys are handled in MapMeasureUnit.
        /// </summary>
        static readonly Dictionary<string, string> MeasureUnitMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { t.eo(1045579736), t.eo(1045579723) }, { t.eo(1045579313), t.eo(1045579723) }, { t.eo(1045579302), t.eo(1045579723) }, { t.eo(1045579307), t.eo(1045579723) },
            { t.eo(1045564532), t.eo(1045579281) }, { t.eo(1045579271), t.eo(1045579281) }, { t.eo(1045579274), t.eo(1045579281) },
            { t.eo(1045579377), t.eo(1045579384) }, { t.eo(1045579374), t.eo(1045579384) }, { t.eo(1045579347), t.eo(1045579384) },
            { t.eo(1045564811), t.eo(1045579355) }, { t.eo(1045579329), t.eo(1045579355) }, { t.eo(1045579446), t.eo(1045579355) },
            { t.eo(1045579454), t.eo(1045579427) }, { t.eo(1045579433), t.eo(1045579427) }, { t.eo(1045579420), t.eo(1045579427) },
            { t.eo(1045564920), t.eo(1045579395) }, { t.eo(1045579401), t.eo(1045579395) }, { t.eo(1045579518), t.eo(1045579395) },
            { t.eo(1045564885), t.eo(1045579494) }, { t.eo(1045579500), t.eo(1045579494) },
            { t.eo(1045564864), t.eo(1045579475) }, { t.eo(1045579481), t.eo(1045579475) },
            { t.eo(1045579456), t.eo(1045579057) }, { t.eo(1045579064), t.eo(1045579057) }, { t.eo(1045579051), t.eo(1045579057) },
            { t.eo(1045579025), t.eo(1045579010) }, { t.eo(1045579017), t.eo(1045579010) }, { t.eo(1045579132), t.eo(1045579010) }
        };

        /// <summary>
        /// ExchangeId and ExchangeType return the same value.
        /// </summary>
        public override string ExchangeId { get { return t.eo(1045579105); } }
        public override string ExchangeType { get { return t.eo(1045579105); } }
        /// <summary>
        /// Both the file mask and the default extension are fixed, and AllowFileFormat returning
        /// false means no format choice is offered.
        /// </summary>
        public override string[] FileMasks { get { return new string[] { t.eo(1045580093) }; } }
        public override string DefaultFileExtension { get { return t.eo(1045580065); } }
        public override bool AllowFileFormat { get { return false; } }
        /// <summary>
        /// Accepts Sale and any subclass of it, plus OperationExchangeDataModel and its subclasses;
        /// any other type is refused.
        /// </summary>
        public override bool SupportsType(Type type)
        {
            return typeof(Sale).IsAssignableFrom(type) || typeof(OperationExchangeDataModel).IsAssignableFrom(type);
        }

        // ==================== EXPORT ====================

        public void Export(ExportSettings settings, DataExchangeSet exportData)
        {
            DisplayLicenseLimitationWarning();

            // When the set yields no usable rows, the method returns before any directory is
            // created or ProcessExportedFiles is called.
            var documents = ExtractDocumentsFromExchangeSet(exportData);
            if (documents.Count == 0)
                return;

            var callerCompany = CompanyRecord.Default;
            // Takes the first GLN property of the default company. It may be null; BuildParties
            // then writes the same placeholder used for a missing buyer GLN.
            var callerGln = callerCompany.Properties.OfType<CompanyRecordGLNProperty>().FirstOrDefault()?.StringValue;

            // Files are not written to settings.FileName itself. They go into a subfolder named
            // after its base name, one file per invoice number, keeping the chosen extension. For
            // example, a chosen path of out/sales.xml gives the folder out/sales.
            string fileBase = Path.GetFileNameWithoutExtension(settings.FileName);
            string directory = Path.Combine(Path.GetDirectoryName(settings.FileName), fileBase);
            string extension = Path.GetExtension(settings.FileName);

            var exported = new List<string>();
            foreach (DocumentInfo doc in documents) {
                // An operation that can no longer be loaded is skipped silently; no file is
                // written and it is not counted in exported.
                Operation operation = LoadOperation(doc);
                if (operation == null)
                    continue;

                // Load reference info for debit/credit notes
                LoadDocumentReferenceInfo(doc);

                // The path is built from the subfolder, the invoice number and the extension. Two
                // documents with the same invoice number produce the same path, and the later save
                // replaces the earlier file.
                string outputPath = string.Format(t.eo(1045579098), directory, doc.InvoiceNumber, extension);
                // CreateDirectory does nothing when the folder already exists, so calling it on
                // every pass is harmless. It runs only after a document has loaded, so an export
                // where every load fails creates no folder.
                Directory.CreateDirectory(directory);
                BuildInvoiceXml(operation, doc, callerGln, callerCompany)
                    .Save(outputPath);
                exported.Add(outputPath);
            }

            // Post-processing runs only when at least one file was saved.
            if (exported.Count > 0) {
                ProcessExportedFiles(settings, exported.ToArray());
            }
        }

        // ==================== DOCUMENT LOADING ====================

        internal static Operation LoadOperation(DocumentInfo doc)
        {
            // Notes are loaded through the generic Operation.GetById with their own type. Every
            // other type, including one that failed to parse, is loaded as a Sale.
            if (doc.OperationType == OT.DebitNote || doc.OperationType == OT.CreditNote) {
                return Operation.GetById(doc.OperationType, doc.OperationId);
            }

            return Sale<SaleDetail>.GetById(doc.OperationId);
        }

        /// <summary>
        /// Load reference document number and date for debit/credit notes.
        /// </summary>
        internal static void LoadDocumentReferenceInfo(DocumentInfo doc)
        {
            // Sales have no referenced invoice, so their DocumentInfo keeps null and default
            // reference fields.
            if (doc.OperationType != OT.DebitNote && doc.OperationType != OT.CreditNote)
                return;

            // The cast to InvoiceBase lets both note document types share the same
            // ReferenceNumberString and ReferenceDate access below.
            var referenceInfo = doc.OperationType == OT.DebitNote
                ? (InvoiceBase)DataProviderExtender.GetDebitNoteDocumentById<DebitNoteDocument> (doc.OperationId)
                : (InvoiceBase)DataProviderExtender.GetCreditNoteDocumentById<CreditNoteDocument> (doc.OperationId);

            // When no note document exists, the reference fields stay unset and BuildHead writes
            // an empty referenced-document element.
            if (referenceInfo != null) {
                doc.ReferenceInvoiceNumber = referenceInfo.ReferenceNumberString;
                doc.ReferenceInvoiceDate = referenceInfo.ReferenceDate;
            }
        }

        /// <summary>
        /// Locates the needed columns by comparing each ColumnFields entry with known DataField
        /// values, then turns each row into a DocumentInfo. Without column fields or without an id
        /// column, the result is an empty list.
        /// </summary>
        private static List<DocumentInfo> ExtractDocumentsFromExchangeSet(DataExchangeSet exchangeSet)
        {
            int i;

            // Find column indices
            DbField[] allFields = exchangeSet.ColumnFields;
            if (allFields == null) {
                return new List<DocumentInfo>();
            }
            int idIndex = -1;
            int typeIndex = -1;
            int dateIndex = -1;
            int invoiceNumIndex = -1;
            int invoiceDateIndex = -1;

            // If a field appears more than once, the last matching column index wins.
            for (i = 0; i < allFields.Length; i++) {
                if (allFields[i] == DataField.OperationBaseId) {
                    idIndex = i;
                } else if (allFields[i] == DataField.OperationBaseType) {
                    typeIndex = i;
                } else if (allFields[i] == DataField.OperationBaseDate) {
                    dateIndex = i;
                } else if (allFields[i] == DataField.OtherNumber) {
                    invoiceNumIndex = i;
                } else if (allFields[i] == DataField.OtherDate) {
                    invoiceDateIndex = i;
                }
            }

            // Every other column is optional, but the id column is required because each document
            // is reloaded by id.
            if (idIndex < 0)
                return new List<DocumentInfo>();

            var documents = new List<DocumentInfo>();
            var seenIds = new HashSet<long>();

            foreach (DataRow row in exchangeSet.Contents.Rows) {
                object idVal = row[idIndex];
                long opId;
                // Ids may arrive as long values or as text. For example, the text "42" parses to
                // 42, while "abc" or a null cell skips the row.
                if (idVal is long) {
                    opId = (long)idVal;
                } else if (!long.TryParse(idVal != null ? idVal.ToString() : null, out opId)) {
                    continue;
                }
                // seenIds.Add runs before the invoice-number check. So the first row for an id
                // decides it: if that row has no invoice number, later rows with the same id are
                // skipped as well. Ids of zero or below are dropped.
                if (opId <= 0 || !seenIds.Add(opId))
                    continue;

                // The null-conditional chain turns a null cell into null instead of throwing, and
                // Trim removes surrounding spaces before the blank check.
                string invoiceNumber = invoiceNumIndex >= 0 ? row[invoiceNumIndex] ?. ToString () ?. Trim () : null;
                if (string.IsNullOrWhiteSpace(invoiceNumber))
                    continue;

                OperationType opType = OT.Sale;
                if (typeIndex >= 0) {
                    string typeStr = row[typeIndex]?.ToString();
                    if (!string.IsNullOrEmpty(typeStr)) {
                        // The match ignores case, so a value written in any letter case still
                        // selects its member.
                        Enum.TryParse(typeStr, true, out opType);
                    }
                }

                DateTime invoiceDate = DateTime.MinValue;
                if (invoiceDateIndex >= 0) {
                    string invDateStr = row[invoiceDateIndex]?.ToString();
                    if (!string.IsNullOrWhiteSpace(invDateStr)) {
                        // Parsing uses the invariant culture. When parsing fails, TryParse leaves
                        // invoiceDate at DateTime.MinValue, which lets the fallback below take
                        // over.
                        DateTime.TryParse(invDateStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out invoiceDate);
                    }
                }

                // The operation date column is used only when it holds an actual DateTime; text in
                // that column is ignored.
                if (invoiceDate == DateTime.MinValue && dateIndex >= 0) {
                    object dateVal = row[dateIndex];
                    if (dateVal is DateTime) {
                        DateTime dt = (DateTime)dateVal;
                        invoiceDate = dt;
                    }
                }

                documents.Add(new DocumentInfo
                {
                    OperationId = opId,
                    InvoiceNumber = invoiceNumber,
                    InvoiceDate = invoiceDate,
                    OperationType = opType
                });
            }

            return documents;
        }

        // ==================== XML BUILDER ====================

        internal static XmlDocument BuildInvoiceXml(Operation op, DocumentInfo doc, string sellerGLN, CompanyRecord company)
        {
            XmlDocument xdoc = new XmlDocument();

            // The declaration is added before the root element, so it is the document's first
            // node.
            XmlDeclaration decl = xdoc.CreateXmlDeclaration(t.eo(1045580276), t.eo(1045579081), null);
            xdoc.AppendChild(decl);

            XmlElement root = xdoc.CreateElement(t.eo(1045579197));
            xdoc.AppendChild(root);

            // Partner for buyer data
            Partner partner = Partner.Cache.GetById(op.PartnerId);

            // Head, parties, lines and totals are appended to the root in this order, which fixes
            // their order in the output file.
            BuildHead(xdoc, root, op, doc, partner);
            BuildParties(xdoc, root, op, partner, sellerGLN, company);
            BuildLines(xdoc, root, op, partner);
            BuildTotals(xdoc, root, op);

            return xdoc;
        }

        private static void BuildHead(XmlDocument xdoc, XmlElement root, Operation op, DocumentInfo doc, Partner partner)
        {
            XmlElement head = xdoc.CreateElement(t.eo(1045579158));
            root.AppendChild (head);

            AddText(xdoc, head, t.eo(1045579137), doc.InvoiceNumber);

            // Invoice date = fiscal invoice date (from OtherDate or the operation date)
            DateTime invoiceDate = doc.InvoiceDate != DateTime.MinValue ? doc.InvoiceDate : op.Date;
            // All dates in the head use the same format string. The fiscal date may differ from
            // op.Date when OtherDate was supplied.
            AddText(xdoc, head, t.eo(1045579261), invoiceDate.ToString(t.eo(1045564188))); // fiscal date
            AddText(xdoc, head, t.eo(1045579243), op.Date.ToString(t.eo(1045564188))); // transaction date
            AddText(xdoc, head, t.eo(1045579227), t.eo(1045576218));

            // Value date: debt due date, then payment end date, then invoice date
            DateTime valueDate = GetValueDate(op, invoiceDate);
            AddText(xdoc, head, t.eo(1045578805), valueDate.ToString(t.eo(1045564188)));
            AddText(xdoc, head, t.eo(1045578793), ResolvePaymentMethod(op)); // payment method
            AddText(xdoc, head, t.eo(1045578752), t.eo(1045578853));

            OperationType opType = doc.OperationType;
            string docType;
            // Credit notes, debit notes and everything else each get their own document type
            // value; anything that is not a note is written as the sale type.
            if (opType == OT.CreditNote)
                docType = t.eo(1045578861);
            else if (opType == OT.DebitNote)
                docType = t.eo(1045578836);
            else
                docType = t.eo(1045562678);

            AddText(xdoc, head, t.eo(1045578843), docType); // DocumentType

            // Reference to the originating order or to the document itself
            XmlElement reference = xdoc.CreateElement(t.eo(1045578825));
            head.AppendChild (reference);

            // Writes either the originating sales order or, failing that, this invoice's own
            // number and date.
            AddOrderReference(xdoc, reference, op, doc, invoiceDate);

            // Referenced invoice for credit/debit notes
            if (doc.OperationType == OT.CreditNote || doc.OperationType == OT.DebitNote) {
                XmlElement refDocumentInfo = xdoc.CreateElement(t.eo(1045578941));
                head.AppendChild (refDocumentInfo);
                if (!string.IsNullOrWhiteSpace(doc.ReferenceInvoiceNumber)) {
                    AddText(xdoc, refDocumentInfo, t.eo(1045578925), doc.ReferenceInvoiceNumber);
                    AddText(xdoc, refDocumentInfo, t.eo(1045578880), doc.ReferenceInvoiceDate.ToString(t.eo(1045564188)));
                }
            }

            XmlElement proformaData = xdoc.CreateElement(t.eo(1045578981));
            head.AppendChild (proformaData);

            // Sales without a partner GLN get the same placeholder value that BuildParties uses.
            string buyerGln = partner?.Properties.OfType<PartnerGLNProperty>().FirstOrDefault()?.StringValue;
            if (string.IsNullOrWhiteSpace(buyerGln)) {
                buyerGln = t.eo(1045578966);
            }

            // A missing partner or postal code property yields an empty string, which AddText
            // writes as an empty element.
            string buyerPostalCode = partner?.Properties.OfType<PartnerPostalCodeProperty>().FirstOrDefault()?.StringValue ?? string.Empty;

            AddText(xdoc, proformaData, t.eo(1045578946), buyerGln); // buyer GLN
            AddText(xdoc, proformaData, t.eo(1045578533), op.Date.ToString(t.eo(1045564188))); // transaction date
            AddText(xdoc, proformaData, t.eo(1045578514), doc.InvoiceNumber); // fiscal number
            AddText(xdoc, proformaData, t.eo(1045578615), invoiceDate.ToString(t.eo(1045564188))); // fiscal date
            AddText(xdoc, proformaData, t.eo(1045578606), op.Date.ToString(t.eo(1045564188))); // transaction date
            AddText(xdoc, proformaData, t.eo(1045581818), partner?.Name ?? string.Empty);
            AddText(xdoc, proformaData, t.eo(1045578567), partner?.Address ?? string.Empty);
            AddText(xdoc, proformaData, t.eo(1045578673), partner?.City ?? string.Empty);
            AddText(xdoc, proformaData, t.eo(1045578658), buyerPostalCode);
            AddText(xdoc, proformaData, t.eo(1045592316), t.eo(1045575778));
        }

        /// <summary>
        /// Writes buyer, delivery and seller blocks. The buyer and delivery blocks carry the same
        /// partner data; the seller block comes from the company record and the GLN found in
        /// Export.
        /// </summary>
        private static void BuildParties(XmlDocument xdoc, XmlElement root, Operation op, Partner partner, string sellerGLN, CompanyRecord company)
        {
            XmlElement parties = xdoc.CreateElement(t.eo(1045578641));
            root.AppendChild (parties);

            // Recomputed with the same placeholder fallback as in BuildHead, so both sections
            // always show the same buyer GLN.
            string buyerGln = partner?.Properties.OfType<PartnerGLNProperty>().FirstOrDefault()?.StringValue;
            if (string.IsNullOrWhiteSpace(buyerGln)) {
                buyerGln = t.eo(1045578966);
            }

            string buyerPostalCode = partner?.Properties.OfType<PartnerPostalCodeProperty>().FirstOrDefault()?.StringValue ?? string.Empty;

            XmlElement buyer = xdoc.CreateElement(t.eo(1045578635));
            parties.AppendChild (buyer);

            AddText(xdoc, buyer, t.eo(1045578751), buyerGln); // client GLN
            AddText(xdoc, buyer, t.eo(1045578725), partner?.TaxNumber ?? string.Empty); // partner VAT number
            AddText(xdoc, buyer, t.eo(1045578729), partner?.Bulstat ?? string.Empty); // partner Bulstat
            AddText(xdoc, buyer, t.eo(1045581818), partner?.Name ?? string.Empty);
            AddText(xdoc, buyer, t.eo(1045578567), partner?.Address ?? string.Empty);
            AddText(xdoc, buyer, t.eo(1045578673), partner?.City ?? string.Empty);
            AddText(xdoc, buyer, t.eo(1045578658), buyerPostalCode);
            AddText(xdoc, buyer, t.eo(1045592316), t.eo(1045575778));
            AddText(xdoc, buyer, t.eo(1045578697), partner?.LiablePerson ?? string.Empty);

            XmlElement delivery = xdoc.CreateElement(t.eo(1045578273));
            parties.AppendChild (delivery);

            AddText(xdoc, delivery, t.eo(1045578751), buyerGln);
            AddText(xdoc, delivery, t.eo(1045578725), partner?.TaxNumber ?? string.Empty);
            AddText(xdoc, delivery, t.eo(1045578729), partner?.Bulstat ?? string.Empty);
            AddText(xdoc, delivery, t.eo(1045581818), partner?.Name ?? string.Empty);
            AddText(xdoc, delivery, t.eo(1045578567), partner?.Address ?? string.Empty);
            AddText(xdoc, delivery, t.eo(1045578673), partner?.City ?? string.Empty);
            AddText(xdoc, delivery, t.eo(1045578658), buyerPostalCode);
            AddText(xdoc, delivery, t.eo(1045592316), t.eo(1045575778));

            // Holds the company's postal code and is written into the seller block's postal code
            // element.
            string accepted = company?.Properties.OfType<CompanyRecordPostalCodeProperty>().FirstOrDefault()?.StringValue ?? string.Empty;

            XmlElement seller = xdoc.CreateElement(t.eo(1045578258));
            parties.AppendChild (seller);

            // A blank company GLN is replaced by the same placeholder used for buyers.
            AddText(xdoc, seller, t.eo(1045578751), string.IsNullOrWhiteSpace(sellerGLN) ? t.eo(1045578966) : sellerGLN);
            AddText(xdoc, seller, t.eo(1045578725), company?.TaxNumber ?? string.Empty);
            AddText(xdoc, seller, t.eo(1045578729), company?.Bulstat ?? string.Empty);
            AddText(xdoc, seller, t.eo(1045578245), company?.Code ?? string.Empty);
            AddText(xdoc, seller, t.eo(1045581818), company?.Name ?? string.Empty);
            AddText(xdoc, seller, t.eo(1045578567), company?.Address ?? string.Empty);
            AddText(xdoc, seller, t.eo(1045578673), company?.City ?? string.Empty);
            AddText(xdoc, seller, t.eo(1045578658), accepted);
            AddText(xdoc, seller, t.eo(1045592316), t.eo(1045575778));
        }

        /// <summary>
        /// Writes one line element per operation detail. Line numbers start at 1 and follow the
        /// order of op.DetailsBase.
        /// </summary>
        private static void BuildLines(XmlDocument xdoc, XmlElement root, Operation op, Partner partner)
        {
            XmlElement details = xdoc.CreateElement(t.eo(1045578355));
            root.AppendChild (details);

            int row = 1;
            foreach (OperationDetail detail in op.DetailsBase) {
                XmlElement detailEl = xdoc.CreateElement(t.eo(1045578351));
                details.AppendChild (detailEl);

                XmlElement lineRef = xdoc.CreateElement(t.eo(1045578324));
                detailEl.AppendChild (lineRef);

                Item item = Item.Cache.GetById(detail.ItemId);
                string barcode = item?.BarCode ?? string.Empty;
                string itemIDForSupplier = string.Empty;

                // The partner-specific item code is taken from the item's first
                // ItemPartnerCodeProperty whose PartnerId matches this partner. Without an item, a
                // partner or a match, it stays empty.
                if (item != null && partner != null) {
                    var codeProp = item.Properties
                        .OfType<ItemPartnerCodeProperty>()
                        .FirstOrDefault(p => p.PartnerId == partner.Id);
                    if (codeProp != null) {
                        itemIDForSupplier = codeProp.Code ?? string.Empty;
                    }
                }

                AddText(xdoc, lineRef, t.eo(1045578308), row.ToString()); // line number
                AddText(xdoc, lineRef, t.eo(1045578419), barcode); // barcode
                AddText(xdoc, lineRef, t.eo(1045578425), itemIDForSupplier); // item code for the partner
                AddText(xdoc, lineRef, t.eo(1045578389), detail.ItemCode); // item code
                AddText(xdoc, lineRef, t.eo(1045578382), detail.ItemName); // item name
                AddText(xdoc, lineRef, t.eo(1045578488), t.eo(1045578473)); // item identification type

                // Quantity and totals are written as absolute values, so notes whose amounts are
                // stored as negatives show their sizes here.
                AddText(xdoc, lineRef, t.eo(1045578448), F(Math.Abs(detail.Quantity)));
                // Unknown or empty unit names fall back to a single default unit; see
                // MapMeasureUnit.
                AddText(xdoc, lineRef, t.eo(1045578442), MapMeasureUnit(detail.MUnitName));

                AddText(xdoc, lineRef, t.eo(1045578022), F(detail.PriceWithoutVAT));

                double vatPercent = detail.VatPercent;
                AddText(xdoc, lineRef, t.eo(1045578012), F(vatPercent));
                AddText(xdoc, lineRef, t.eo(1045577998), VEVATClassification(vatPercent));

                // Line VAT is derived rather than read from the detail. For example, a detail with
                // TotalWithoutVAT -100 and TotalPlusVAT -120 gives subtotal 100, total 120 and VAT
                // 20.
                double subtotal = Math.Abs(detail.TotalWithoutVAT);
                double totalWithVat = Math.Abs(detail.TotalPlusVAT);
                double vat = totalWithVat - subtotal;

                AddText(xdoc, lineRef, t.eo(1045578104), F(vat));
                AddText(xdoc, lineRef, t.eo(1045578088), F(subtotal));
                AddText(xdoc, lineRef, t.eo(1045578072), F(totalWithVat));

                row++;
            }
        }

        /// <summary>
        /// Repeats the line arithmetic from BuildLines, so the summary matches the sum of the
        /// written lines before formatting.
        /// </summary>
        private static void BuildTotals(XmlDocument xdoc, XmlElement root, Operation op)
        {
            XmlElement summary = xdoc.CreateElement(t.eo(1045578166));
            root.AppendChild (summary);

            // Groups by the exact double VAT rate. Each array holds VAT, subtotal and total, in
            // indices 0, 1 and 2.
            var totalsByVat = new Dictionary<double, double[]>();
            double subTotal = 0, grandTotal = 0;
            int recordCount = 0;

            foreach (OperationDetail d in op.DetailsBase) {
                double subtotal = Math.Abs(d.TotalWithoutVAT);
                double totalWithVat = Math.Abs(d.TotalPlusVAT);
                double vat = totalWithVat - subtotal;

                double rate = d.VatPercent;

                subTotal += subtotal;
                grandTotal += totalWithVat;
                recordCount++;

                // The first detail at a new rate creates its zeroed array. For example, details of
                // 100/120 and 50/60 at rate 20 end as [30, 150, 180].
                if (!totalsByVat.ContainsKey(rate))
                    totalsByVat[rate] = new double[3];
                totalsByVat[rate][0] += vat;
                totalsByVat[rate][1] += subtotal;
                totalsByVat[rate][2] += totalWithVat;
            }

            // Equals the sum of the line VAT values, since each of those is the difference between
            // a line's total and subtotal.
            double totalVat = grandTotal - subTotal;

            // The record count includes every detail, matching the number of line elements
            // BuildLines writes.
            AddText(xdoc, summary, t.eo(1045578144), recordCount.ToString()); // total records
            AddText(xdoc, summary, t.eo(1045578143), F(subTotal));
            AddText(xdoc, summary, t.eo(1045578122), F(totalVat));
            AddText(xdoc, summary, t.eo(1045578213), F(grandTotal));

            XmlElement vatBreakdown = xdoc.CreateElement(t.eo(1045578206));
            summary.AppendChild (vatBreakdown);

            // Writes one breakdown entry per distinct rate. An operation with no details gets an
            // empty breakdown and zero totals.
            foreach (var kvp in totalsByVat) {
                XmlElement vatEl = xdoc.CreateElement(t.eo(1045578188));
                vatBreakdown.AppendChild (vatEl);

                AddText(xdoc, vatEl, t.eo(1045578012), F(kvp.Key));
                AddText(xdoc, vatEl, t.eo(1045577998), VEVATClassification(kvp.Key));
                AddText(xdoc, vatEl, t.eo(1045578104), F(kvp.Value[0]));
                AddText(xdoc, vatEl, t.eo(1045577765), F(kvp.Value[1]));
                AddText(xdoc, vatEl, t.eo(1045578072), F(kvp.Value[2]));
            }
        }

        // ==================== HELPERS ====================

        private static void AddText(XmlDocument xdoc, XmlElement parent, string name, string value)
        {
            // A null or empty value still creates the element, just with no text, so the element
            // is always present.
            XmlElement el = xdoc.CreateElement(name);
            if (!string.IsNullOrEmpty(value))
                el.InnerText = value;
            parent.AppendChild(el);
        }

        private static string MapMeasureUnit(string unit)
        {
            // Null or empty input, and any unit not found after trimming, returns the default
            // unit. The map's comparer makes the lookup ignore case.
            if (string.IsNullOrEmpty(unit))
                return t.eo(1045579723);

            string mapped;
            if (!MeasureUnitMap.TryGetValue(unit.Trim(), out mapped))
                return t.eo(1045579723);

            return mapped;
        }

        private static string VEVATClassification(double vatPercent)
        {
            // Zero and negative rates share one classification; any positive rate gets the other.
            if (vatPercent <= 0)
                return t.eo(1045577745);
            return t.eo(1045577753);
        }

        private static string ResolvePaymentMethod(Operation op)
        {
            // Only the first payment is checked. A card base type gives one method value; any
            // other type, a payment without a type, or no payments at all gives the same other
            // value.
            if (op.Payments != null && op.Payments.Count > 0) {
                Payment payment = op.Payments[0];
                if (payment.Type != null) {
                    if (payment.Type.BaseType == BasePaymentType.Card) {
                        return t.eo(1045589094);
                    }
                    return t.eo(1045577729);
                }
            }
            return t.eo(1045577729);
        }

        /// <summary>
        /// ValueDate = Debt.EndDate > matching payment EndDate > first operation payment EndDate > fallback
        /// </summary>
        private static DateTime GetValueDate(Operation op, DateTime fallback)
        {
            // Prefer the debt due date
            if (op.Debt != null)
                return op.Debt.EndDate;

            // Check payment terms on the operation
            Payment dueT = op.Payments?.FirstOrDefault(p => p.Mode == PaymentMode.All);
            if (dueT != null)
                return dueT.EndDate;

            // Check operation payments
            Payment[] payments = Payment.GetForOperation(op, PaymentMode.All);
            if (payments.Length > 0)
                return payments[0].EndDate;

            return fallback;
        }

        private static void AddOrderReference(XmlDocument xdoc, XmlElement reference, Operation op, DocumentInfo doc, DateTime invoiceDate)
        {
            // Looks through the sale's backward transformations for the first one whose source is
            // a sales order.
            Transformation transformation = Transformation
                .GetAll(OT.Sale, op.Id, TransformationDirection.Backward)
                .FirstOrDefault(x => x.FromOperationType == OT.SalesOrder);

            if (transformation != null) {
                SalesOrder originOrder = SalesOrder.GetById(transformation.FromOperationId);
                // The order is referenced by its numeric Id, not by an invoice number. The early
                // return keeps the fallback below from adding a second pair of elements.
                if (originOrder != null) {
                    AddText(xdoc, reference, t.eo(1045577736), originOrder.Id.ToString());
                    AddText(xdoc, reference, t.eo(1045577825), originOrder.Date.ToString(t.eo(1045564188)));
                    return;
                }
            }

            // Without a source order, or if the order no longer loads, the document references
            // itself with its own invoice number and fiscal date.
            AddText(xdoc, reference, t.eo(1045577736), doc.InvoiceNumber);
            AddText(xdoc, reference, t.eo(1045577825), invoiceDate.ToString(t.eo(1045564188)));
        }

        private static string F(double val)
        {
            // Uses the invariant culture, so the decimal separator does not depend on the
            // machine's locale.
            return val.ToString(t.eo(1045576288), CultureInfo.InvariantCulture);
        }
    }
}
