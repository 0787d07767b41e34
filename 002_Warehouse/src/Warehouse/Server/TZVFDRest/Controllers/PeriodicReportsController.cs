/*
 * Serves a GET endpoint that returns a periodic sales report for the registered device. It parses
 * an optional date range, loads the sales created in it, sums their paid payments by base payment
 * type, and sums their line totals and included VAT by VAT category. It then totals all sales with
 * no date filter for the gross figures. Taxpayer fields come from the loaded registration, and the
 * registration date comes from an installed certificate. Three static helpers map a VAT group to a
 * category code, a category to a rate, and a sale line to its included VAT, and the last one calls
 * the other two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.Tanzania;
using Warehouse.Server.TZVFDRest.Models;

namespace Warehouse.Server.TZVFDRest.Controllers
{
    public class PeriodicReportsController : ApiController
    {
        public PeriodicReportsController()
        {
        }

        /// <summary>
        /// Both query parameters are optional. Any error after parsing is caught below, logged, and
        /// returned as a 500 response rather than rethrown.
        /// </summary>
        [HttpGet]
        [Route("periodic-reports")]
        public IHttpActionResult GetPeriodicReport(string from = null, string to = null)
        {
            try
            {
                DateTime fromDateParam;
                DateTime toDateParam;

                // The default start is midnight one month before today, so a call on the 15th
                // starts at midnight on the 15th of the previous month.
                if (string.IsNullOrEmpty(from))
                {
                    fromDateParam = DateTime.Today.AddMonths(-1);
                }
                else if (!DateTime.TryParse(from, out fromDateParam))
                {
                    // TryParse uses the current culture and accepts more than the format named in
                    // the message; a string that includes a time keeps that time.
                    return BadRequest("Invalid 'from' date format. Use yyyy-MM-dd format.");
                }

                if (string.IsNullOrEmpty(to))
                {
                    toDateParam = DateTime.Today;
                }
                else if (!DateTime.TryParse(to, out toDateParam))
                {
                    return BadRequest("Invalid 'to' date format. Use yyyy-MM-dd format.");
                }

                // The check runs before the end date is widened, so equal dates are accepted and
                // cover that whole day.
                if (fromDateParam > toDateParam)
                {
                    return BadRequest("'from' date must be before or equal to 'to' date.");
                }

                // This pushes the end to the last second of its day, so a bare date D becomes D
                // 23:59:59. An end date that carries a time is moved from that time instead.
                toDateParam = toDateParam.AddDays(1).AddSeconds(-1);

                var registrationResponse = RegistrationResponse.Load();
                // The device was registered on the day its certificate, whose thumbprint is the
                // device's serial, became valid; empty when the certificate is not found.
                string registrationDate = string.Empty;
                // A certificate is searched only when registration data exists and the sales
                // controller parameters hold a serial. A serial that is not a string compares as
                // null and matches no thumbprint.
                if (registrationResponse != null && Device.GetDefaultSalesDataController().GetParameters().TryGetValue(ConnectParameters.DeviceSerial, out object thumbprint))
                {
                    // The second callback runs only for a matching certificate, so
                    // registrationDate stays empty when none is found.
                    BusinessDomain.DeviceManager.TryFindInstalledX509Certificate(certificate => certificate.Thumbprint == thumbprint as string, certificate => registrationDate = certificate.NotBefore.ToString("yyyy-MM-dd"));
                }

                var dataQuery = new DataQuery();
                dataQuery.Filters.Add(new DataFilter(DataFilterLogic.IntervalBetween, DataField.CreateDate)
                    .SetValues(fromDateParam, toDateParam));

                var salesResult = Sale.GetAll(dataQuery, OperationType.Sale, (OperationDocumentState)(-1));

                // All five keys are seeded with zero, so the indexer reads in the response never
                // throw and unused types report 0.
                Dictionary<BasePaymentType, decimal> paymentTypes = new Dictionary<BasePaymentType, decimal>
                {
                    [BasePaymentType.Cash] = 0,
                    [BasePaymentType.Cheque] = 0,
                    [BasePaymentType.Credit] = 0,
                    [BasePaymentType.Electronic] = 0,
                    [BasePaymentType.Invoice] = 0
                };

                foreach (Sale sale in salesResult)
                {
                    // Details must be loaded here because the VAT grouping and the discount sum
                    // below read sale.Details for these sales.
                    sale.LoadDetails();
                    var payments = Payment.GetForOperation(sale, PaymentMode.Paid);
                    foreach (Payment payment in payments)
                    {
                        // A payment with no type counts as cash. A base type outside the five
                        // seeded keys is also added to cash.
                        BasePaymentType baseType = payment.Type?.BaseType ?? BasePaymentType.Cash;
                        if (paymentTypes.ContainsKey(baseType))
                        {
                            paymentTypes[baseType] += (decimal)payment.Quantity;
                        }
                        else
                        {
                            paymentTypes[BasePaymentType.Cash] += (decimal)payment.Quantity;
                        }
                    }
                }

                // Line totals are summed per category and rounded to 2 decimals only after
                // summing, which keeps per-line rounding error out of the totals.
                var fiscalVatRateTotals = salesResult
                    .SelectMany(sale => sale.Details)
                    .GroupBy(detail => GetVatCategory(detail.VatGroup))
                    .Select(g => new VatRateTotal
                    {
                        Code = g.Key,
                        Rate = GetVatRate(g.Key),
                        TotalAmount = Math.Round(g.Sum(detail => (decimal)detail.Total), 2),
                        TaxAmount = Math.Round(g.Sum(detail => (decimal)CalculateVatAmount(detail)), 2)
                    })
                    .ToList();

                // Missing categories are added with zeros so the response always lists all five.
                // GetVatCategory never returns VAT_C or VAT_D, so those two always come from this
                // padding.
                string[] vatCategories = new[] { VatRateTotal.VAT_A, VatRateTotal.VAT_B, VatRateTotal.VAT_C, VatRateTotal.VAT_D, VatRateTotal.VAT_E };
                foreach (string category in vatCategories)
                {
                    if (!fiscalVatRateTotals.Any(v => v.Code == category))
                    {
                        fiscalVatRateTotals.Add(new VatRateTotal
                        {
                            Code = category,
                            Rate = GetVatRate(category),
                            TotalAmount = 0,
                            TaxAmount = 0
                        });
                    }
                }

                // Padding appends at the end, so the list is sorted by code afterwards to restore
                // a stable order.
                fiscalVatRateTotals = fiscalVatRateTotals.OrderBy(v => v.Code).ToList();

                // The discount is the sum of DiscountValue over every line of the sales in range.
                decimal fiscalDiscountTotal = (decimal)salesResult.Sum(sale => sale.Details.Sum(d => d.DiscountValue));
                // Each sale in range counts as one fiscal ticket.
                int fiscalTicketsCount = salesResult.Count;

                // A null query applies no date filter, so the gross figures cover every sale,
                // whatever range was requested.
                var allSales = Sale.GetAll(null, OperationType.Sale, (OperationDocumentState)(-1));
                decimal grossTotal = (decimal)allSales.Sum(sale => sale.Total);

                var grossVatRateTotals = allSales
                    .SelectMany(sale => sale.Details)
                    .GroupBy(detail => GetVatCategory(detail.VatGroup))
                    .Select(g => new VatRateTotal
                    {
                        Code = g.Key,
                        Rate = GetVatRate(g.Key),
                        TotalAmount = Math.Round(g.Sum(detail => (decimal)detail.Total), 2),
                        TaxAmount = Math.Round(g.Sum(detail => (decimal)CalculateVatAmount(detail)), 2)
                    })
                    .ToList();

                // Same padding as for the fiscal totals, so the gross list also always holds all
                // five categories.
                foreach (string category in vatCategories)
                {
                    if (!grossVatRateTotals.Any(v => v.Code == category))
                    {
                        grossVatRateTotals.Add(new VatRateTotal
                        {
                            Code = category,
                            Rate = GetVatRate(category),
                            TotalAmount = 0,
                            TaxAmount = 0
                        });
                    }
                }

                grossVatRateTotals = grossVatRateTotals.OrderBy(v => v.Code).ToList();

                // The void ticket counts are fixed at zero. Without registration data, Vrn reads
                // "NOT REGISTERED", Address stays null, and the other text fields become empty.
                var response = new PeriodicReportResponse
                {
                    Status = 200,
                    StatusCode = "OK",
                    Message = "Periodic report retrieved successfully",
                    Data = new PeriodicReportData
                    {
                        TaxPayerName = registrationResponse?.Name ?? string.Empty,
                        Tin = registrationResponse?.TIN ?? string.Empty,
                        Vrn = registrationResponse?.VRN ?? "NOT REGISTERED",
                        Uin = registrationResponse?.UIN ?? string.Empty,
                        TaxOffice = registrationResponse?.TaxOffice ?? string.Empty,
                        Address = registrationResponse?.Address,
                        Street = registrationResponse?.Street ?? string.Empty,
                        City = registrationResponse?.City ?? string.Empty,
                        Mobile = registrationResponse?.Mobile ?? string.Empty,
                        RegId = registrationResponse?.RegId ?? string.Empty,
                        EfdSerial = registrationResponse?.Serial ?? string.Empty,
                        Date = DateTime.Now.ToString("yyyy-MM-dd"),
                        Time = DateTime.Now.ToString("HH:mm:ss"),
                        RegDate = registrationDate,
                        PaymentTypes = new List<PaymentTypeTotal>
                        {
                            new PaymentTypeTotal { PaymentType = "Cash", Amount = paymentTypes[BasePaymentType.Cash] },
                            new PaymentTypeTotal { PaymentType = "Cheque", Amount = paymentTypes[BasePaymentType.Cheque] },
                            new PaymentTypeTotal { PaymentType = "Ccard", Amount = paymentTypes[BasePaymentType.Credit] },
                            new PaymentTypeTotal { PaymentType = "Emoney", Amount = paymentTypes[BasePaymentType.Electronic] },
                            new PaymentTypeTotal { PaymentType = "Invoice", Amount = paymentTypes[BasePaymentType.Invoice] }
                        },
                        VatRateTotals = fiscalVatRateTotals,
                        TicketsFiscal = fiscalTicketsCount,
                        TicketsFiscalVoid = 0,
                        TicketsVoid = 0,
                        TicketsVoidAmount = 0,
                        PaymentsTypes = new PaymentTypesObject
                        {
                            Cash = paymentTypes[BasePaymentType.Cash],
                            Cheque = paymentTypes[BasePaymentType.Cheque],
                            Ccard = paymentTypes[BasePaymentType.Credit],
                            Emoney = paymentTypes[BasePaymentType.Electronic],
                            Invoice = paymentTypes[BasePaymentType.Invoice]
                        },
                        Discount = fiscalDiscountTotal,
                        Gross = grossTotal,
                        GrossVatRateTotals = grossVatRateTotals
                    }
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex);
                // The body carries 500, a fixed message, and the exception's own message as its
                // three values.
                return Content(HttpStatusCode.InternalServerError, new TripleValue<int, string, string>(500, "Error retrieving periodic report", ex.Message));
            }
        }

        /// <summary>
        /// A null group or a rate of 18 or more gives VAT_A, exactly 0 gives VAT_E, and any other
        /// value, including negatives or 5, gives VAT_B.
        /// </summary>
        private static string GetVatCategory(VATGroup vatGroup)
        {
            if (vatGroup == null)
                return VatRateTotal.VAT_A;

            double vatValue = vatGroup.VatValue;

            if (vatValue >= 18)
                return VatRateTotal.VAT_A;
            else if (vatValue == 0)
                return VatRateTotal.VAT_E;
            else
                return VatRateTotal.VAT_B;
        }

        /// <summary>
        /// Only VAT_A has a non-zero rate, so only its lines ever produce tax, and unknown codes
        /// fall back to 0.
        /// </summary>
        private static decimal GetVatRate(string vatCategory)
        {
            switch (vatCategory)
            {
                case VatRateTotal.VAT_A:
                    return 18m;
                case VatRateTotal.VAT_B:
                    return 0m;
                case VatRateTotal.VAT_C:
                    return 0m;
                case VatRateTotal.VAT_D:
                    return 0m;
                case VatRateTotal.VAT_E:
                    return 0m;
                default:
                    return 0m;
            }
        }

        /// <summary>
        /// Line totals are treated as VAT-inclusive, so the tax is extracted rather than added. For
        /// example, a total of 118 at 18 gives 118 × 18 / 118 = 18. A zero rate returns early.
        /// </summary>
        private static double CalculateVatAmount(SaleDetail detail)
        {
            decimal vatRate = GetVatRate(GetVatCategory(detail.VatGroup));
            if (vatRate == 0) return 0;
            return (detail.Total * (double)vatRate) / (100 + (double)vatRate);
        }
    }
}
