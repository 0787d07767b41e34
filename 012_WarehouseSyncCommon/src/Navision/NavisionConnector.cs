/*
 * Turns a point-of-sale sale into a Navision sales invoice and posts it over HTTP. SendSale builds
 * one header and a list of numbered lines. PostOrder sends the header to one endpoint and then
 * each line to another, stopping at the first real failure. The constructor fixes, once, the base
 * URL, the two flags that blank the location and TIMS fields, and a NavisionHttpClient holding the
 * resolved user, domain and password; every call shares these. Non-2xx responses are split by
 * IsDuplicateKeyError into already stored documents, which are let through, and other failures,
 * which are logged with text from ExtractErrorMessage and mapped to a result by
 * ClassifyHttpStatus.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Warehouse.Sync.Common.Navision
{
    /// <summary>
    /// Client for the Navision sales invoice web services. The domain may be
    /// passed separately or as a "DOMAIN\user" prefix of the username.
    /// </summary>
    public class NavisionConnector : IDisposable
    {
        /// <summary>
        /// These fields are set once in the constructor and read by every send. None changes
        /// afterwards.
        /// </summary>
        private readonly string _endpointUrl;
        private readonly bool _sendLocationCode;
        private readonly bool _sendTimsInformation;
        private readonly NavisionHttpClient _httpClient;

        public NavisionConnector(string endpointUrl, string username, string password, string domain = null, bool sendLocationCode = true, bool sendTimsInformation = true)
        {
            // Trailing slashes are trimmed so that appending "/NavisionSalesInvoiceHeaders" never
            // produces a double slash. A null URL stays null.
            _endpointUrl = endpointUrl?.TrimEnd('/');
            _sendLocationCode = sendLocationCode;
            _sendTimsInformation = sendTimsInformation;

            string resolvedUser = username;
            string resolvedDomain = domain;

            if (string.IsNullOrEmpty(resolvedDomain) && !string.IsNullOrEmpty(resolvedUser))
            {
                int backslashIndex = resolvedUser.IndexOf('\\');
                // The index must be above 0, so a username with no backslash, or one starting with
                // a backslash, is passed through whole and the domain stays as given.
                if (backslashIndex > 0)
                {
                    resolvedDomain = resolvedUser.Substring(0, backslashIndex);
                    resolvedUser = resolvedUser.Substring(backslashIndex + 1);
                }
            }

            _httpClient = new NavisionHttpClient(resolvedUser, resolvedDomain, password);
        }

        /// <summary>
        /// Extracts a human-readable message from an error body. Falls back to a
        /// length-capped raw body if the structured extraction fails.
        /// </summary>
        private string ExtractErrorMessage(string body)
        {
            try
            {
                // The preferred form is a JSON object with error.message. A body that is not JSON,
                // or is null, makes Parse throw, and the empty catch moves on to the pattern
                // checks below.
                var parsed = JObject.Parse(body);
                var fromStructured = parsed["error"]?["message"]?.ToString();
                if (!string.IsNullOrEmpty(fromStructured))
                {
                    return fromStructured;
                }
            }
            catch
            {
            }

            // The pattern search runs only when the body contains an "error" key in double or
            // single quotes.
            if (body?.Contains("\"error\"") == true || body?.Contains("'error'") == true)
            {
                // This captures the value of the first message key, up to the next single or
                // double quote.
                var jsonMatch = Regex.Match(body, @"[""']message[""']\s*:\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                if (jsonMatch.Success)
                {
                    var candidate = jsonMatch.Groups[1].Value.Trim();
                    if (candidate.StartsWith("[SQL Server]"))
                    {
                        return candidate.Substring(6);
                    }
                    if (candidate.StartsWith("[Microsoft]"))
                    {
                        return candidate.Substring(6);
                    }
                    if (candidate.StartsWith("[ODBC SQL Server Driver]"))
                    {
                        return candidate.Substring(6);
                    }
                    if (candidate.StartsWith("[Warehouse.Report]"))
                    {
                        return candidate.Substring(6);
                    }
                    // Any message without one of the listed prefixes is returned trimmed.
                    return candidate;
                }

                // The XML-style message element is tried only when no JSON-style message key
                // matched.
                var xmlMatch = Regex.Match(body, @"<message>([^<]+)</message>", RegexOptions.IgnoreCase);
                if (xmlMatch.Success)
                {
                    return xmlMatch.Groups[1].Value.Trim();
                }
            }

            // As a last resort, the body is capped to keep log lines short. A 250-character body
            // becomes its first 200 characters plus "...", 203 in all, and a shorter or null body
            // is returned as it is.
            if (body?.Length > 200)
            {
                return body.Substring(0, 200) + "...";
            }

            return body;
        }

        /// <summary>
        /// Maps an HTTP status code to a coarse connector verdict. Auth failures
        /// are distinguished from generic transient failures.
        /// </summary>
        private static NavisionSendResult ClassifyHttpStatus(int statusCode)
        {
            // Only 401 and 403 count as authentication failures. Every other status that reaches
            // here, including 400, 404 and 500, is reported as transient.
            if (statusCode == 401 || statusCode == 403)
            {
                return NavisionSendResult.AuthError;
            }
            return NavisionSendResult.TransientError;
        }

        /// <summary>
        /// Detects the "unique constraint" error that Navision raises when the
        /// document has already been persisted in a previous round.
        /// </summary>
        private static bool IsDuplicateKeyError(string body)
        {
            // This is a case-insensitive substring test, so "Unique Constraint" matches too. A
            // null or empty body never counts as a duplicate.
            return !string.IsNullOrEmpty(body) &&
                   body.IndexOf("unique constraint", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Posts a sales invoice header and its matching lines to NAV, returning
        /// whether the operation succeeded.
        /// </summary>
        private NavisionSendResult PostOrder(NavisionSalesOrderHeader header, List<NavisionSalesOrderLine> lines)
        {
            var headerUrl = _endpointUrl + "/NavisionSalesInvoiceHeaders";
            // Only the header uses these settings, which write dates as UTC with a trailing Z.
            // Lines are serialised with default settings.
            var jsonSetting = new JsonSerializerSettings { DateFormatString = "yyyy-MM-ddTHH:mm:ssZ", DateTimeZoneHandling = DateTimeZoneHandling.Utc };
            var headerJson = JsonConvert.SerializeObject(header, jsonSetting);
            var headerResponse = _httpClient.Post(headerUrl, headerJson);
            // Any status outside 200–299 counts as a failure.
            if (headerResponse.GetStatusCode() < 200 || headerResponse.GetStatusCode() >= 300)
            {
                // Already-processed order: NAV raises the duplicate-key error when we
                // resend a document that was persisted in a previous round.
                if (IsDuplicateKeyError(headerResponse.GetBody()))
                {
                    // A duplicate header only logs a warning and falls through to the lines, so
                    // resending a partly posted invoice can still add the lines that are missing.
                    ErrorHandling.LogApplicationLogAndError("Warning: Navision rejected order " + header.No + " because it already exists - treating as already processed.", ErrorSeverity.Warning);
                }
                else
                {
                    ErrorHandling.LogApplicationLogAndError(string.Format("Error connecting to Navision, {0}. Body: {1}. Reason: {2}", headerResponse.GetStatusCode(), headerJson, ExtractErrorMessage(headerResponse.GetBody())), ErrorSeverity.Error);
                    // Any other header failure returns before a single line is posted.
                    return ClassifyHttpStatus(headerResponse.GetStatusCode());
                }
            }

            var lineUrl = _endpointUrl + "/NavisionSalesInvoiceLines";
            foreach (var line in lines)
            {
                // Lines are posted one at a time, in list order.
                var lineJson = JsonConvert.SerializeObject(line);
                var lineResponse = _httpClient.Post(lineUrl, lineJson);
                if (lineResponse.GetStatusCode() < 200 || lineResponse.GetStatusCode() >= 300)
                {
                    if (IsDuplicateKeyError(lineResponse.GetBody()))
                    {
                        // A line that is already stored is skipped without logging, and the loop
                        // goes on to the next line.
                        continue;
                    }
                    ErrorHandling.LogApplicationLogAndError(string.Format("Error connecting to Navision, {0}. Body: {1}. Reason: {2}", lineResponse.GetStatusCode(), lineJson, ExtractErrorMessage(lineResponse.GetBody())), ErrorSeverity.Error);
                    // The first real line failure ends the send. Nothing here undoes the lines
                    // posted before it, so a retry relies on the duplicate-key check to pass over
                    // them.
                    return ClassifyHttpStatus(lineResponse.GetStatusCode());
                }
            }

            // Success also covers a duplicate header and an empty line list.
            return NavisionSendResult.Success;
        }

        /// <summary>
        /// Builds a Navision sales invoice header + lines from a POS sale and posts it
        /// to the configured endpoint.
        /// </summary>
        public NavisionSendResult SendSale(Sale sale)
        {
            // TIMS fields are filled only when the flag is on; otherwise the device id and the
            // verification code stay null.
            var deviceId = _sendTimsInformation ? sale.Signature?.DeviceId : null;
            if (!string.IsNullOrEmpty(deviceId))
            {
                // The device id is cut at its first space, so "CU01 front" becomes "CU01". An id
                // with no space, or one starting with a space, is kept whole.
                var spaceIndex = deviceId.IndexOf(' ');
                if (spaceIndex > 0)
                {
                    deviceId = deviceId.Substring(0, spaceIndex);
                }
            }

            var receiptVerificationCode = _sendTimsInformation ? sale.Signature?.ReceiptVerificationCode : null;
            var customerPinNo = string.Empty;
            // The customer PIN comes from the cached partner's Bulstat only for a positive
            // PartnerId. It becomes null if the cache has no such partner, and stays an empty
            // string when there is no partner.
            if (_sendTimsInformation && sale.PartnerId > 0)
            {
                var partner = Warehouse.Business.Entities.Partner.Cache.GetById(sale.PartnerId);
                customerPinNo = partner?.Bulstat;
            }

            // The sale's Id goes into External_Document_No, and Location_Code is null when
            // location sending is off.
            var header = new NavisionSalesOrderHeader
            {
                No = sale.FormattedOperationNumber,
                Document_Type = "Invoice",
                Sell_to_Customer_No = sale.PartnerCode,
                Sell_to_Customer_Name = sale.PartnerName,
                Order_Date = DataHelper.GetWithKind(sale.Date, DateTimeKind.Utc),
                Location_Code = _sendLocationCode ? sale.Location : null,
                External_Document_No = sale.Id.ToString(),
                Customer_PIN_No = _sendTimsInformation ? customerPinNo : null,
                TIMS_CU_Serial_No = deviceId,
                TIMS_Invoice_No = receiptVerificationCode
            };

            var lines = new List<NavisionSalesOrderLine>();
            // Line numbers step by 10000: 10000, 20000, 30000, and so on.
            var lineIndex = 10000;
            foreach (var detail in sale.Details)
            {
                if (detail.Quantity == 0)
                {
                    continue;
                }

                // Math.Abs makes every amount positive, so a detail with quantity -2 and total -50
                // is sent as 2 and 50.
                var line = new NavisionSalesOrderLine
                {
                    Document_No = header.No,
                    Document_Type = "Invoice",
                    Line_No = lineIndex.ToString(),
                    No = detail.ItemCode,
                    Description = detail.ItemName,
                    Quantity = (decimal)Math.Abs(detail.Quantity),
                    Unit_Price = (decimal)Math.Abs(detail.PriceOut),
                    Amount = (decimal)Math.Abs(detail.Total),
                    Amount_Including_VAT = (decimal)Math.Abs(detail.TotalPlusVAT)
                };
                lines.Add(line);
                lineIndex += 10000;
            }

            return PostOrder(header, lines);
        }

        public void Dispose()
        {
            // This only suppresses finalization of this object.
            GC.SuppressFinalize(this);
        }
    }
}
