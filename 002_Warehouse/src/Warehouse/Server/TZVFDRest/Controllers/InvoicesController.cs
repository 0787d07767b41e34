/*
 * Serves HTTP endpoints that read the fiscal registration and stored sales, and turns saved sales
 * into receipt and invoice response objects. GetInvoices and GetInvoice load sales, either through
 * an operation-property dictionary or by number, and pass them through shared builders. The
 * builders share one tax chain: GetTaxCode resolves a code, GetVatRate turns it into a percent,
 * and CalculateVatAmount extracts the VAT from a gross total. MapReceiptItem divides prices by the
 * sale's exchange rate. Whenever a sale has no signature, the receipt numbers, Z number,
 * verification values and date fall back to the sale's own Id and Date. The static lookup sets
 * back ValidateReceiptRequest, and the static lock object is shared by every controller instance
 * in the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Web.Http;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Server.TZVFDRest.Models;

namespace Warehouse.Server.TZVFDRest.Controllers
{
    /// <summary>
    /// API controller for invoice management operations.
    /// Allows external systems to retrieve receipt and saved invoice information.
    /// </summary>
    public partial class InvoicesController : ApiController
    {
        /// <summary>
        /// This is a single static instance, and GenerateInvoiceSyncRoot always returns it. Any
        /// code that locks on it is therefore serialized across all requests in the process, even
        /// though Web API builds a new controller for each request.
        /// </summary>
        private static readonly object generateInvoiceSyncRoot = new object();

        /// <summary>
        /// This set uses a case-insensitive comparer, so ValidateReceiptRequest accepts a payment
        /// type in any letter case.
        /// </summary>
        private static readonly HashSet<string> ValidPaymentTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringResolver.Lookup(-1335702745),
            StringResolver.Lookup(-1335702742),
            StringResolver.Lookup(-1335702561),
            StringResolver.Lookup(-1335702589),
            StringResolver.Lookup(-1335702540)
        };

        /// <summary>
        /// This set uses the default comparer, which is case-sensitive and exact.
        /// CustIdTypeToString and ValidateReceiptRequest compare against these same lookups. The
        /// last entry is the one type that may omit CustId, and the first entry requires a CustId
        /// of 9 characters.
        /// </summary>
        private static readonly HashSet<string> ValidCustIdTypes = new HashSet<string>
        {
            StringResolver.Lookup(-1335699845),
            StringResolver.Lookup(-1335699950),
            StringResolver.Lookup(-1335701338),
            StringResolver.Lookup(-1335699942),
            StringResolver.Lookup(-1335699966),
            StringResolver.Lookup(-1335699958)
        };

        /// <summary>
        /// This set compares case-sensitively, but ValidateReceiptRequest uppercases the code
        /// before Contains. VatGroupToTaxNumber maps these entries, in this order, to 1 through 5,
        /// and the first entry is the only one GetVatRate rates at 18%.
        /// </summary>
        private static readonly HashSet<string> ValidTaxCodes = new HashSet<string>
        {
            StringResolver.Lookup(-1335702693),
            StringResolver.Lookup(-1335702717),
            StringResolver.Lookup(-1335702709),
            StringResolver.Lookup(-1335702669),
            StringResolver.Lookup(-1335702661)
        };

        /// <summary>The sale whose operation number the text holds, or null.</summary>
        private static Sale FindSale(string id)
        {
            // Text that is not a plain integer, or that overflows long, yields null without
            // calling Sale.GetById.
            return long.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? Sale.GetById(number) : null;
        }

        public static object GenerateInvoiceSyncRoot
        {
            get { return generateInvoiceSyncRoot; }
        }

        /// <summary>
        /// Get server registration information.
        /// </summary>
        /// <returns>Registration response with fiscal device and server details.</returns>
        [HttpGet]
        [Route("registration")]
        public IHttpActionResult GetRegistration()
        {
            // Any exception is logged and returned as a 500 response whose third value is the
            // exception message.
            try
            {
                var registration = Hardware.Obrarix.Tanzania.RegistrationResponse.Load();

                // A null registration yields a 404 response in the same three-value shape as the
                // 500 response.
                if (registration == null)
                {
                    return Content(HttpStatusCode.NotFound, new TripleValue<int, string, string>(
                        404,
                        StringResolver.Lookup(-1335719298),
                        StringResolver.Lookup(-1335719314)));
                }

                return Ok(registration);
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
                return Content(HttpStatusCode.InternalServerError, new TripleValue<int, string, string>(
                    500,
                    StringResolver.Lookup(-1335719409),
                    ex.Message));
            }
        }

        /// <summary>
        /// Map Warehouse customer ID type to the API string code.
        /// </summary>
        private static string CustIdTypeToString(string warehouseType)
        {
            // The comparisons use ordinal equality, so matching is case-sensitive. An unrecognized
            // type gets the same result as the last known type, because both return the same
            // lookup.
            if (warehouseType == StringResolver.Lookup(-1335699845)) return StringResolver.Lookup(-1335702156);
            if (warehouseType == StringResolver.Lookup(-1335699950)) return StringResolver.Lookup(-1335719373);
            if (warehouseType == StringResolver.Lookup(-1335701338)) return StringResolver.Lookup(-1335719379);
            if (warehouseType == StringResolver.Lookup(-1335699942)) return StringResolver.Lookup(-1335719207);
            if (warehouseType == StringResolver.Lookup(-1335699966)) return StringResolver.Lookup(-1335719224);
            if (warehouseType == StringResolver.Lookup(-1335699958)) return StringResolver.Lookup(-1335719170);
            return StringResolver.Lookup(-1335719170);
        }

        /// <summary>
        /// Parse the customer ID type integer; values that are not numbers map to 6.
        /// </summary>
        private static int CustIdTypeToInt(string apiType)
        {
            int value;
            // The parse uses the current culture. For example, "3" gives 3, while "abc", an empty
            // string or null all give 6.
            if (int.TryParse(apiType, out value))
                return value;

            return 6;
        }

        /// <summary>
        /// VAT group code to Warehouse tax group number (for signFiscalReceipt).
        /// </summary>
        private static int VatGroupToTaxNumber(string vatGroup)
        {
            // The null-conditional operator turns a null group into a null code, which matches
            // nothing and falls through to 1. Uppercasing applies the same normalization that
            // validation uses before its set lookup.
            string code = vatGroup?.ToUpperInvariant();
            if (code == StringResolver.Lookup(-1335702693)) return 1;
            if (code == StringResolver.Lookup(-1335702717)) return 2;
            if (code == StringResolver.Lookup(-1335702709)) return 3;
            if (code == StringResolver.Lookup(-1335702669)) return 4;
            if (code == StringResolver.Lookup(-1335702661)) return 5;
            // An unknown code returns 1, the same number as the first tax code.
            return 1;
        }

        /// <summary>
        /// Get the list of invoices performed on this fiscal device,
        /// sorted from latest to oldest, limited to the latest 100.
        /// </summary>
        [HttpGet]
        [Route("invoices")]
        public IHttpActionResult GetInvoices()
        {
            // The ToDictionary call in the next statement maps a null operation number to key 0.
            // If two properties share a key, the call throws, and the catch below turns that into
            // a 500 response.
            try
            {
                // Invoice numbers keyed by operation number
                var operationProperties = OperationProperty
                    .GetAll(OperationType.Sale, key: StringResolver.Lookup(-1335719767))
                    .ToDictionary(x => x.OperationNumber ?? 0, x => x.StringValue);

                // With no stored invoice numbers, the response is still a 200 envelope. It carries
                // an empty list and a different message lookup than the normal result.
                if (operationProperties.Count == 0)
                {
                    return Ok(new CompositeKey<int, string, string, List<InvoiceListItem>>(
                        200,
                        StringResolver.Lookup(-1335719196),
                        StringResolver.Lookup(-1335719191),
                        new List<InvoiceListItem>()));
                }

                // Each key costs one Sale.GetById call, and sales that come back null are dropped.
                // Take(100) runs after the descending sort on Date, so the result holds the 100
                // newest sales, not the first 100 keys.
                var sales = operationProperties.Keys
                    .ToList()
                    .Select(id => Sale.GetById(id))
                    .Where(s => s != null)
                    .OrderByDescending(s => s.Date)
                    .Take(100)
                    .ToList();

                var invoices = new List<InvoiceListItem>();
                foreach (var sale in sales)
                {
                    // Each detail's VAT is summed as a double, then cast to decimal and rounded.
                    // For example, a single detail at 18% with a total of 118 gives 118 × 18 / 118
                    // = 18.00.
                    decimal taxAmount = Math.Round((decimal)sale.Details.Sum(d => CalculateVatAmount(d)), 2);
                    decimal totalDiscount = Math.Round((decimal)sale.Details.Sum(d => d.DiscountValue), 2);
                    // This lookup reads Partner.Cache, whereas BuildPostReceiptResponse calls
                    // Partner.GetById directly.
                    Partner partner = sale.PartnerId > 0 ? Partner.Cache.GetById(sale.PartnerId) : null;
                    SaleSignature sig = sale.Signature;
                    // Without a signature, both receipt numbers become sale.Id, and the Z number
                    // becomes the sale date formatted with a lookup. The verification number is
                    // built from receiptNo and sale.Id, and the fiscal date becomes sale.Date. The
                    // ?. operator short-circuits the ZReportId.ToString() chain, so a null
                    // signature reaches the fallback.
                    long receiptNo = sig?.ReceiptId ?? sale.Id;
                    long dailyReceiptNo = sig?.DailyReceiptId ?? sale.Id;
                    string znum = sig?.ZReportId.ToString() ?? sale.Date.ToString(StringResolver.Lookup(-1335702759));
                    string verificationNo = sig?.ReceiptVerificationCode ?? string.Format(StringResolver.Lookup(-1335719295), receiptNo, sale.Id);
                    DateTime fiscalDt = sig?.FiscalDateTime ?? sale.Date;
                    string traderInvoiceNo;

                    invoices.Add(new InvoiceListItem
                    {
                        Id = sale.Id,
                        ReceiptNo = receiptNo,
                        DateTime = fiscalDt.ToString(StringResolver.Lookup(-1335702492)),
                        TraderInvoiceNo = operationProperties.TryGetValue(sale.Id, out traderInvoiceNo) ? traderInvoiceNo : sale.Id.ToString(),
                        TotalAmount = Math.Round((decimal)sale.Total, 2),
                        TaxAmount = taxAmount,
                        TaxableAmount = Math.Round((decimal)sale.Total - taxAmount, 2),
                        Gc = receiptNo,
                        Dc = (int)dailyReceiptNo,
                        Znum = znum,
                        TotalDiscount = totalDiscount,
                        ReceipVerificationNo = verificationNo,
                        Status = sig != null ? StringResolver.Lookup(-1335719261) : StringResolver.Lookup(-1335719248),
                        CustName = sig?.CustomerName ?? sale.PartnerName ?? string.Empty,
                        CustPhone = sig?.CustomerTelephone ?? partner?.Telephone ?? string.Empty,
                        CustId = sig?.CustomerId ?? partner?.Bulstat ?? string.Empty
                    });
                }

                return Ok(new CompositeKey<int, string, string, List<InvoiceListItem>>(
                    200,
                    StringResolver.Lookup(-1335719196),
                    StringResolver.Lookup(-1335719082),
                    invoices));
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
                return Content(HttpStatusCode.InternalServerError, new TripleValue<int, string, string>(
                    500,
                    StringResolver.Lookup(-1335719409),
                    ex.Message));
            }
        }

        /// <summary>
        /// Get a specific invoice by ID in fdmsapi format.
        /// The invoice ID is the Operation.Id.
        /// </summary>
        [HttpGet]
        [Route("invoices/{id}")]
        public IHttpActionResult GetInvoice(long id)
        {
            try
            {
                // The long is formatted with the invariant culture, so FindSale's parse always
                // succeeds. A 404 therefore only means that no sale with that number was found.
                var operation = FindSale(id.ToString(CultureInfo.InvariantCulture));

                if (operation == null)
                {
                    return Content(HttpStatusCode.NotFound, new TripleValue<int, string, string>(
                        404,
                        StringResolver.Lookup(-1335719298),
                        StringResolver.Lookup(-1335719056)));
                }

                // This is the same invoice-number property that GetInvoices reads, and it falls
                // back to the sale Id's text.
                string invoiceNumber = GetInvoiceNumber(operation);
                GetReceiptResponse invoice = SaleToInvoiceResponse(operation, invoiceNumber, StringResolver.Lookup(-1335719064));

                return Ok(invoice);
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
                return Content(HttpStatusCode.InternalServerError, new TripleValue<int, string, string>(
                    500,
                    StringResolver.Lookup(-1335719409),
                    ex.Message));
            }
        }

        /// <summary>
        /// Validate a receipt request. Returns the error message, or null when the request is valid.
        /// </summary>
        private static string ValidateReceiptRequest(ReceiptRequest request)
        {
            // The checks run in a fixed order and only the first failure is returned. A null
            // request throws NullReferenceException on this first access.
            if (string.IsNullOrWhiteSpace(request.TraderInvoiceNo))
                return StringResolver.Lookup(-1335718686);

            if (request.TotalAmount <= 0m)
                return StringResolver.Lookup(-1335718784);

            if (string.IsNullOrWhiteSpace(request.PaymentType))
                return StringResolver.Lookup(-1335718743);

            if (!ValidPaymentTypes.Contains(request.PaymentType))
                return StringResolver.Lookup(-1335718581) + request.PaymentType + StringResolver.Lookup(-1335718545);

            if (string.IsNullOrWhiteSpace(request.CustIdType))
                return StringResolver.Lookup(-1335718623);

            if (!ValidCustIdTypes.Contains(request.CustIdType))
                return StringResolver.Lookup(-1335718462) + request.CustIdType + StringResolver.Lookup(-1335718407);

            // Every customer ID type except the last listed one requires a CustId.
            if (request.CustIdType != StringResolver.Lookup(-1335699958) && string.IsNullOrWhiteSpace(request.CustId))
                return StringResolver.Lookup(-1335718513);

            // For the first ID type, a supplied CustId must be exactly 9 characters, spaces
            // included. For example, "12345678" is rejected.
            if (request.CustIdType == StringResolver.Lookup(-1335699845) && !string.IsNullOrWhiteSpace(request.CustId) && request.CustId.Length != 9)
                return StringResolver.Lookup(-1335718329);

            if (request.SalesItems == null || request.SalesItems.Count == 0)
                return StringResolver.Lookup(-1335718278);

            for (int i = 0; i < request.SalesItems.Count; i++)
            {
                ReceiptItem item = request.SalesItems[i];
                // The prefix carries the zero-based item index, so the first item is reported as
                // index 0.
                string prefix = string.Format(StringResolver.Lookup(-1335718342), i);

                if (string.IsNullOrWhiteSpace(item.Name))
                    return prefix + StringResolver.Lookup(-1335718190);

                if (item.Qty <= 0m)
                    return prefix + StringResolver.Lookup(-1335718195);

                // A unit price of 0 passes this check but then fails the discount check below,
                // because even a zero discount equals a zero gross amount.
                if (item.UnitPrice < 0m)
                    return prefix + StringResolver.Lookup(-1335718166);

                if (string.IsNullOrWhiteSpace(item.TaxCode))
                    return prefix + StringResolver.Lookup(-1335718263);

                // The code is uppercased for the lookup, but the error message repeats the text
                // exactly as it was sent.
                if (!ValidTaxCodes.Contains(item.TaxCode.ToUpperInvariant()))
                    return prefix + StringResolver.Lookup(-1335718225) + item.TaxCode + StringResolver.Lookup(-1335718073);

                if (item.Discount < 0m)
                    return prefix + StringResolver.Lookup(-1335718034);

                decimal grossAmount = item.UnitPrice * item.Qty;
                // The discount must be strictly below the gross amount. For example, price 10 ×
                // quantity 2 gives a gross of 20, so a discount of 20 is rejected and 19.99
                // passes.
                if (item.Discount >= grossAmount)
                    return prefix + StringResolver.Lookup(-1335718132);
            }

            return null;
        }

        /// <summary>
        /// Build the response for a posted receipt from a saved sale.
        /// </summary>
        private static PostReceiptResponse BuildPostReceiptResponse(Sale sale, string traderInvoiceNo, string message)
        {
            // A missing, zero or negative stored rate becomes 1. This keeps the divisions here and
            // in MapReceiptItem defined, and leaves amounts unconverted.
            double? storedRate = sale.GetDoublePropertyValue(StringResolver.Lookup(-1335718875));
            double exchangeRate = storedRate.HasValue && storedRate.Value > 0d ? storedRate.Value : 1d;
            // When the sale has no currency property, a fixed default lookup is used.
            string currency = sale.GetStringPropertyValue(StringResolver.Lookup(-1335718704)) ?? StringResolver.Lookup(-1335718717);

            // Each item's price, amount, discount and tax are divided by the rate. For example,
            // with a rate of 2500, a price of 5000 becomes 2.00.
            List<ReceiptItemResponse> items = sale.Details.Select(d => MapReceiptItem(d, exchangeRate)).ToList();
            // The total tax is a sum of per-item taxes that were already rounded, so it can differ
            // slightly from rounding the unrounded sum.
            decimal totalTax = items.Sum(i => i.TaxAmount);
            Partner partner = sale.PartnerId > 0 ? Partner.GetById(sale.PartnerId) : null;
            SaleSignature sig = sale.Signature;
            long receiptNo = sig?.ReceiptId ?? sale.Id;
            long dailyReceiptNo = sig?.DailyReceiptId ?? sale.Id;
            string znum = sig?.ZReportId.ToString() ?? sale.Date.ToString(StringResolver.Lookup(-1335702759));
            string verificationNo = sig?.ReceiptVerificationCode ?? string.Format(StringResolver.Lookup(-1335719295), receiptNo, sale.Id);
            // Without a signature, the verification URL is formatted from the verification number
            // and the sale date.
            string verificationUrl = sig?.ReceiptVerificationQRCode ?? string.Format(StringResolver.Lookup(-1335717938), verificationNo, sale.Date);
            DateTime fiscalDt = sig?.FiscalDateTime ?? sale.Date;

            // Items are grouped by tax code. Each group's totals add up pre-discount item amounts,
            // because MapReceiptItem builds Amount from the original price times the quantity.
            List<VatRateTotal> vatRateTotals = items
                .GroupBy(i => i.TaxCode)
                .Select(g => new VatRateTotal
                {
                    Code = g.Key,
                    Rate = GetVatRate(g.Key),
                    TotalAmount = Math.Round(g.Sum(i => i.Amount), 2),
                    TaxAmount = Math.Round(g.Sum(i => i.TaxAmount), 2)
                })
                .ToList();

            // The total comes from sale.Total, not from the item amounts. For example, 25000 at a
            // rate of 2500 gives 10.00, and the tax-exclusive amount below is that figure minus
            // totalTax.
            decimal totalAmount = (decimal)(sale.Total / exchangeRate);

            return new PostReceiptResponse
            {
                Status = 200,
                StatusCode = StringResolver.Lookup(-1335719196),
                Message = message,
                Data = new PostReceiptData
                {
                    ReceiptNo = receiptNo,
                    TraderInvoiceNo = traderInvoiceNo,
                    TotalAmount = Math.Round(totalAmount, 2),
                    TotalAmountTaxExcl = Math.Round(totalAmount - totalTax, 2),
                    TotalTaxAmount = Math.Round(totalTax, 2),
                    PaymentType = StringResolver.Lookup(-1335718016),
                    DateTime = fiscalDt.ToString(StringResolver.Lookup(-1335702492)),
                    Currency = currency,
                    Znum = znum,
                    Gc = receiptNo,
                    Dc = (int)dailyReceiptNo,
                    CustIdType = sig?.CustomerIdType ?? (!string.IsNullOrEmpty(partner?.Bulstat) ? StringResolver.Lookup(-1335702156) : StringResolver.Lookup(-1335719170)),
                    CustId = sig?.CustomerId ?? partner?.Bulstat ?? string.Empty,
                    CustName = sig?.CustomerName ?? sale.PartnerName ?? string.Empty,
                    CustPhone = sig?.CustomerTelephone ?? partner?.Telephone ?? string.Empty,
                    ReceipVerificationNo = verificationNo,
                    InvoiceVerificationUrl = verificationUrl,
                    ExchangeRate = (decimal)exchangeRate,
                    SalesItems = items,
                    VatRateTotals = vatRateTotals
                }
            };
        }

        /// <summary>
        /// Build the response for a posted receipt using the prices of the original request.
        /// </summary>
        private static NewPostReceiptResponse BuildNewPostReceiptResponse(Sale sale, ReceiptRequest request)
        {
            // Unlike the other builders, this one takes the rate from the request rather than from
            // a property stored on the sale. A non-positive rate becomes 1.
            double exchangeRate = request.ExchangeRate > 0m ? (double)request.ExchangeRate : 1d;
            var items = new Dictionary<string, NewReceiptItemResponse>();
            int index = 0;

            foreach (SaleDetail detail in sale.Details)
            {
                // Details are paired with request items by position. This requires sale.Details to
                // follow the request's item order and to have no more entries than
                // request.SalesItems; otherwise the indexer goes out of range.
                ReceiptItem requestItem = request.SalesItems[index];
                string taxCode = GetTaxCode(detail.VatGroup);
                // The tax comes from the stored detail and is divided by the rate. The price and
                // amount come from the request unconverted and before any discount. For example, 3
                // × 2.50 gives 7.50.
                decimal taxAmount = Math.Round((decimal)(CalculateVatAmount(detail) / exchangeRate), 2);
                decimal unitPrice = Math.Round(requestItem.UnitPrice, 2);
                decimal amount = Math.Round(requestItem.UnitPrice * requestItem.Qty, 2);

                // The dictionary keys are the zero-based index as text ("0", "1", …), while
                // ItemSeq counts from 1.
                items[index.ToString()] = new NewReceiptItemResponse
                {
                    Name = detail.ItemName,
                    Qty = Math.Round((decimal)detail.Quantity, 3),
                    UnitPrice = unitPrice,
                    Amount = amount,
                    Discount = Math.Round(requestItem.Discount, 2),
                    TaxCode = taxCode,
                    ItemSeq = index + 1,
                    TaxNumber = VatGroupToTaxNumber(taxCode),
                    TaxAmount = taxAmount,
                    TaxableAmount = Math.Round(amount - taxAmount, 2)
                };
                index++;
            }

            decimal totalTax = items.Values.Sum(i => i.TaxAmount);
            if (sale.PartnerId > 0)
                Partner.GetById(sale.PartnerId);

            SaleSignature sig = sale.Signature;
            long receiptNo = sig?.ReceiptId ?? sale.Id;
            long dailyReceiptNo = sig?.DailyReceiptId ?? sale.Id;
            string znum = sig?.ZReportId.ToString() ?? sale.Date.ToString(StringResolver.Lookup(-1335702759));
            string verificationNo = sig?.ReceiptVerificationCode ?? string.Format(StringResolver.Lookup(-1335719295), receiptNo, sale.Id);
            string verificationUrl = sig?.ReceiptVerificationQRCode ?? string.Format(StringResolver.Lookup(-1335717938), verificationNo, sale.Date);
            DateTime fiscalDt = sig?.FiscalDateTime ?? sale.Date;

            List<VatRateTotal> vatRateTotals = items.Values
                .GroupBy(i => i.TaxCode)
                .Select(g => new VatRateTotal
                {
                    Code = g.Key,
                    Rate = GetVatRate(g.Key),
                    TotalAmount = Math.Round(g.Sum(i => i.Amount), 2),
                    TaxAmount = Math.Round(g.Sum(i => i.TaxAmount), 2)
                })
                .ToList();

            // The total uses the stored sale.Total divided by the rate, not the request-based item
            // amounts.
            decimal totalAmount = (decimal)(sale.Total / exchangeRate);

            return new NewPostReceiptResponse
            {
                Status = 200,
                StatusCode = StringResolver.Lookup(-1335719196),
                Message = StringResolver.Lookup(-1335717961),
                Data = new NewPostReceiptData
                {
                    ReceiptNo = receiptNo,
                    TraderInvoiceNo = request.TraderInvoiceNo,
                    TotalAmount = Math.Round(totalAmount, 2),
                    TotalAmountTaxExcl = Math.Round(totalAmount - totalTax, 2),
                    TotalTaxAmount = Math.Round(totalTax, 2),
                    PaymentType = StringResolver.Lookup(-1335718016),
                    DateTime = fiscalDt.ToString(StringResolver.Lookup(-1335702685)),
                    Currency = request.Currency ?? StringResolver.Lookup(-1335718717),
                    Znum = znum,
                    Gc = receiptNo,
                    Dc = (int)dailyReceiptNo,
                    ReceipVerificationNo = verificationNo,
                    InvoiceVerificationUrl = verificationUrl,
                    ExchangeRate = (decimal)exchangeRate,
                    SalesItems = items,
                    VatRateTotals = vatRateTotals,
                    CustIdType = CustIdTypeToInt(request.CustIdType),
                    CustId = request.CustId ?? string.Empty,
                    CustName = request.CustName ?? string.Empty,
                    CustPhone = request.CustPhone ?? string.Empty
                }
            };
        }

        /// <summary>
        /// Build the single receipt response for a saved sale.
        /// </summary>
        private static GetReceiptResponse SaleToInvoiceResponse(Sale sale, string traderInvoiceNo, string message)
        {
            // The rate and currency fallbacks are the same as in BuildPostReceiptResponse.
            double? storedRate = sale.GetDoublePropertyValue(StringResolver.Lookup(-1335718875));
            double exchangeRate = storedRate.HasValue && storedRate.Value > 0d ? storedRate.Value : 1d;
            string currency = sale.GetStringPropertyValue(StringResolver.Lookup(-1335718704)) ?? StringResolver.Lookup(-1335718717);

            List<ReceiptItemResponse> items = sale.Details.Select(d => MapReceiptItem(d, exchangeRate)).ToList();
            decimal totalTax = items.Sum(i => i.TaxAmount);
            // The total discount sums the item discounts, which are already converted and rounded.
            decimal totalDiscount = items.Sum(i => i.Discount);
            // Like GetInvoices, this lookup reads the partner from Partner.Cache.
            Partner partner = sale.PartnerId > 0 ? Partner.Cache.GetById(sale.PartnerId) : null;
            SaleSignature sig = sale.Signature;
            long receiptNo = sig?.ReceiptId ?? sale.Id;
            long dailyReceiptNo = sig?.DailyReceiptId ?? sale.Id;
            string znum = sig?.ZReportId.ToString() ?? sale.Date.ToString(StringResolver.Lookup(-1335702759));
            string verificationNo = sig?.ReceiptVerificationCode ?? string.Format(StringResolver.Lookup(-1335719295), receiptNo, sale.Id);
            string verificationUrl = sig?.ReceiptVerificationQRCode ?? string.Format(StringResolver.Lookup(-1335717938), verificationNo, sale.Date);
            DateTime fiscalDt = sig?.FiscalDateTime ?? sale.Date;

            decimal totalAmount = (decimal)(sale.Total / exchangeRate);

            return new GetReceiptResponse
            {
                Status = 204,
                StatusCode = StringResolver.Lookup(-1335719196),
                Message = message,
                Data = new GetReceiptData
                {
                    Id = sale.Id,
                    ReceiptNo = receiptNo,
                    DateTime = fiscalDt.ToString(StringResolver.Lookup(-1335702492)),
                    TraderInvoiceNo = traderInvoiceNo,
                    TotalAmount = Math.Round(totalAmount, 2),
                    TaxAmount = Math.Round(totalTax, 2),
                    TaxableAmount = Math.Round(totalAmount - totalTax, 2),
                    Gc = receiptNo,
                    Dc = (int)dailyReceiptNo,
                    Znum = znum,
                    Time = fiscalDt.ToString(StringResolver.Lookup(-1335702797)),
                    TotalDiscount = Math.Round(totalDiscount, 2),
                    ReceipVerificationNo = verificationNo,
                    SentAt = DateTime.Now.ToString(StringResolver.Lookup(-1335702685)),
                    Status = sig != null ? StringResolver.Lookup(-1335719261) : StringResolver.Lookup(-1335721904),
                    CustIdType = sig?.CustomerIdType ?? (!string.IsNullOrEmpty(partner?.Bulstat) ? StringResolver.Lookup(-1335702156) : StringResolver.Lookup(-1335719170)),
                    CustId = sig?.CustomerId ?? partner?.Bulstat ?? string.Empty,
                    CustName = sig?.CustomerName ?? sale.PartnerName ?? string.Empty,
                    CustPhone = sig?.CustomerTelephone ?? partner?.Telephone ?? string.Empty,
                    InvoiceVerificationUrl = verificationUrl,
                    ExchangeRate = (decimal)exchangeRate,
                    Currency = currency,
                    Items = items
                }
            };
        }

        /// <summary>
        /// Map a sale detail to a receipt item, converted with the given exchange rate.
        /// </summary>
        private static ReceiptItemResponse MapReceiptItem(SaleDetail detail, double exchangeRate)
        {
            // A discount stored as a property on the detail takes precedence over DiscountValue.
            double? storedDiscount = detail.GetDoublePropertyValue(StringResolver.Lookup(-1335719334));
            // The original price drives both the unit price and the amount, so Amount is before
            // discount. For example, a price of 5000 × quantity 2 at a rate of 2500 gives a unit
            // price of 2.00 and an amount of 4.00.
            double originalPrice = detail.OriginalPriceOut;

            return new ReceiptItemResponse
            {
                Name = detail.ItemName,
                UnitPrice = Math.Round((decimal)(originalPrice / exchangeRate), 2),
                Qty = Math.Round((decimal)detail.Quantity, 3),
                Amount = Math.Round((decimal)(originalPrice * detail.Quantity / exchangeRate), 2),
                TaxCode = GetTaxCode(detail.VatGroup),
                Discount = storedDiscount.HasValue
                    ? Math.Round((decimal)(storedDiscount.Value / exchangeRate), 2)
                    : Math.Round((decimal)(detail.DiscountValue / exchangeRate), 2),
                TaxAmount = Math.Round((decimal)(CalculateVatAmount(detail) / exchangeRate), 2)
            };
        }

        /// <summary>
        /// Tax code of a VAT group, with the first code as the default.
        /// </summary>
        private static string GetTaxCode(VATGroup vatGroup)
        {
            // A null group and an empty code both fall back to the first tax code.
            if (vatGroup == null)
                return StringResolver.Lookup(-1335702693);

            if (string.IsNullOrEmpty(vatGroup.Code))
                return StringResolver.Lookup(-1335702693);

            // A non-empty code is returned as stored, neither uppercased nor checked against
            // ValidTaxCodes. Because GetVatRate compares exactly, a code in a different letter
            // case gets a rate of 0.
            return vatGroup.Code;
        }

        /// <summary>
        /// VAT rate in percent for a tax code; only the first code carries 18%.
        /// </summary>
        private static decimal GetVatRate(string taxCode)
        {
            // Only an exact match with the first tax code returns 18; every other code, known or
            // unknown, returns 0.
            if (taxCode == StringResolver.Lookup(-1335702693))
                return 18m;

            return 0m;
        }

        /// <summary>
        /// VAT contained in the total of a sale detail.
        /// </summary>
        private static double CalculateVatAmount(SaleDetail detail)
        {
            // The detail total includes VAT, so the VAT part is total × rate / (100 + rate). For
            // example, 1180 at 18% gives 1180 × 18 / 118 = 180.
            decimal rate = GetVatRate(GetTaxCode(detail.VatGroup));
            if (rate == 0m)
                return 0d;

            return detail.Total * (double)rate / (100d + (double)rate);
        }

        /// <summary>
        /// Invoice number stored on the sale, or the sale ID when there is none.
        /// </summary>
        private static string GetInvoiceNumber(Sale sale)
        {
            // This reads the same property key that GetInvoices uses to build its dictionary.
            string invoiceNumber = sale.GetStringPropertyValue(StringResolver.Lookup(-1335719767));
            if (!string.IsNullOrEmpty(invoiceNumber))
                return invoiceNumber;

            return sale.Id.ToString();
        }

        private static void ValidateFiscalDevice()
        {
            // The callback chooses the sales data controller driver when it implements
            // ICashReceiptPrinterController, and the cash receipt printer driver otherwise. It
            // runs a daily Z report only when that driver lists the command as supported.
            if (!BusinessDomain.DeviceManager.TryReceiptPrinterCommand(error =>
            {
                var deviceManager = BusinessDomain.DeviceManager;
                var controller = deviceManager.SalesDataControllerDriver as ICashReceiptPrinterController
                              ?? deviceManager.CashReceiptPrinterDriver;
                if (controller != null && controller.SupportedCommands.Contains(DeviceCommands.DailyZReport))
                    controller.DailyZReport(true, out _, out _);
            }, true, true, MessageButtons.All))
            {
                // When TryReceiptPrinterCommand returns false, the method throws a
                // HardwareErrorException with critical severity, so the caller does not continue.
                throw new HardwareErrorException(new ErrorState(StringResolver.Lookup(-1335719840), HardwareErrorSeverity.Critical), null);
            }
        }
    }
}
