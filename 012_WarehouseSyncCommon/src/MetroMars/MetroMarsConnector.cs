/*
 * Talks to a remote B2B service through one shared HttpClient. It lists invoice documents for a
 * clamped date window, downloads single invoices as XML and builds MetroMarsInvoice objects with
 * line details from them, and marks documents confirmed. It posts sales data in chunks of 300,
 * retrying each failing chunk. Article-library and waiting-article lists are fetched on demand and
 * held for five minutes in dictionaries keyed by SubsysId, refilled under a lock when stale.
 * Barcode suggestions read the waiting-article cache to decide whether to extend an existing
 * record or post a new one.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Sync.Common.MetroMars
{
    public partial class MetroMarsConnector : IDisposable
    {
        /// <summary>
        /// The client id and key go into the URL format strings of each call, not into headers, so
        /// the order of the string.Format arguments must match each format's placeholders.
        /// </summary>
        private readonly string _clientId;
        private readonly string _apiKey;
        /// <summary>
        /// Created once in the constructor and reused for every request, so the Basic authorization
        /// and User-Agent headers set there travel with every call. Dispose releases it.
        /// </summary>
        private readonly HttpClient _httpClient;

        // Cached article library mapped by SubsysId
        private Dictionary<string, MetroMarsArticleLibraryItem> _subsysLookup = new Dictionary<string, MetroMarsArticleLibraryItem>();
        /// <summary>
        /// Starts at MinValue so the first read of SubsysLookup always counts as stale and triggers
        /// a fetch.
        /// </summary>
        private DateTime _articlesCacheTime = DateTime.MinValue;

        // Cached waiting articles mapped by SubsysId for barcoding suggestions
        private Dictionary<string, MetroMarsWaitingArticle> _waitingSubsysLookup = new Dictionary<string, MetroMarsWaitingArticle>();
        /// <summary>
        /// Starts at MinValue for the same reason, forcing a fetch on the first read of
        /// WaitingSubsysLookup. InvalidateWaitingSubsysCache resets it back to MinValue.
        /// </summary>
        private DateTime _waitingArticlesCacheTime = DateTime.MinValue;

        /// <summary>
        /// Stores the credentials used in URLs and configures the shared client. No request is made
        /// here.
        /// </summary>
        public MetroMarsConnector(string clientId, string apiKey)
        {
            _clientId = clientId;
            _apiKey = apiKey;

            // If the server string does not form an absolute URI, BaseAddress stays null. Every
            // request below builds a full URL starting with metroServer, so requests do not depend
            // on the base address.
            _httpClient = new HttpClient { BaseAddress = System.Uri.TryCreate(metroServer + "/", UriKind.Absolute, out var server) ? server : null };
            string rawCredentials = "YOUR_USERNAME:YOUR_PASSWORD";
            // The user:password pair is UTF-8 encoded and then Base64 encoded, as the HTTP Basic
            // scheme requires.
            string encodedCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(rawCredentials));
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedCredentials);
            // The User-Agent is the product name followed by a fixed version suffix.
            _httpClient.DefaultRequestHeaders.Add("User-Agent", $"{DataHelper.ProductName}/1.0.0");
        }

        /// <summary>
        /// Clamps the window to the last 30 days, ending yesterday. With today as T: null values
        /// give T-30 to T-1. A start of T-45 is raised to T-30. An end of T+2 becomes T-1. Start
        /// T-2 with end T-10 sets the end to T-2.
        /// </summary>
        public static void FixInvoiceDateRange(ref DateTime? dateFrom, ref DateTime? dateTo)
        {
            if (!dateFrom.HasValue || dateFrom < DateTime.Today.AddDays(-30))
                dateFrom = DateTime.Today.AddDays(-30);

            // The end is moved to yesterday whenever it is today or later, so the range never
            // includes the current day.
            if (!dateTo.HasValue || dateTo >= DateTime.Today)
                dateTo = DateTime.Today.AddDays(-1);

            // This runs last so the earlier clamps cannot leave an inverted range. If the start is
            // after yesterday, for example T+3, the end is pulled up to T+3.
            if (dateTo < dateFrom)
                dateTo = dateFrom;
        }

        /// <summary>
        /// Returns header-only invoices. Each one gets Id, Number, Date, SupplierName and Status
        /// but no Details, which only GetInvoiceById fills by reading the invoice XML.
        /// </summary>
        public MetroMarsInvoice[] GetAllInvoices(DateTime? dateFrom, DateTime? dateTo)
        {
            try
            {
                FixInvoiceDateRange(ref dateFrom, ref dateTo);

                string fetchAllUrl = string.Format(metroDocumentsPath, _clientId, _apiKey);
                // After FixInvoiceDateRange both dates have values, so .Value cannot throw here.
                // They are sent as yyyy-MM-dd.
                string query = $"{metroServer}{fetchAllUrl}&documentCategoryCode=INVOICE&issueDateFrom={dateFrom.Value:yyyy-MM-dd}&issueDateTo={dateTo.Value:yyyy-MM-dd}";

                var response = _httpClient.GetAsync(query).Result;
                string result = response.Content.ReadAsStringAsync().Result;

                // The body is read before the status check so that the thrown message carries the
                // server's error text.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("GetAllInvoices error: " + response.ReasonPhrase + " - " + result);
                }

                var documents = JsonConvert.DeserializeObject<MetroMarsDocumentsResponse>(result);
                // An empty or "null" body, or a response with no Documents list, yields an empty
                // array instead of an exception.
                if (documents?.Documents == null)
                {
                    return Array.Empty<MetroMarsInvoice>();
                }

                return documents.Documents.Select(MapDocumentToInvoice).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("GetAllInvoices error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Downloads one document as XML and parses it into an invoice with line details. Any
        /// failure, including a non-success status or bad XML, is rethrown wrapped with this
        /// method's prefix.
        /// </summary>
        public MetroMarsInvoice GetInvoiceById(string invoiceId)
        {
            try
            {
                string docUrl = string.Format(metroDocumentPath, _clientId, _apiKey, invoiceId);

                string pathWPermission = $"{metroServer}{docUrl}";
                var response = _httpClient.GetAsync(pathWPermission).Result;
                // A non-success status throws an HttpRequestException here, before the body is
                // parsed.
                response.EnsureSuccessStatusCode();

                string xmlString = response.Content.ReadAsStringAsync().Result;
                var invoice = ReadMetroMarsXmlInvoice(xmlString);
                // The parser does not set Id, so the caller's document id is copied onto the
                // result.
                invoice.Id = invoiceId;

                return invoice;
            }
            catch (Exception ex)
            {
                throw new Exception("GetInvoiceById error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Unlike the other calls, this URL contains no client id or key, so the request is
        /// identified only by the Basic authorization header.
        /// </summary>
        private List<MetroMarsArticleLibraryItem> FetchArticleLibrary()
        {
            try
            {
                var response = _httpClient.GetAsync($"{metroServer}/rest/b2b/articleLibrary").Result;
                string result = response.Content.ReadAsStringAsync().Result;

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("FetchArticleLibrary error: " + response.ReasonPhrase + " - " + result);
                }

                var items = JsonConvert.DeserializeObject<List<MetroMarsArticleLibraryItem>>(result);
                // A body of "null" deserializes to null, so an empty list is returned to keep the
                // cache loop free of null checks.
                if (items == null) return new List<MetroMarsArticleLibraryItem>();
                return items;
            }
            catch (Exception ex)
            {
                throw new Exception("FetchArticleLibrary error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Same pattern as FetchArticleLibrary, but for the waiting-articles endpoint. Filtering by
        /// status happens in EnsureWaitingArticlesCache, not here.
        /// </summary>
        private List<MetroMarsWaitingArticle> FetchWaitingArticles()
        {
            try
            {
                var response = _httpClient.GetAsync($"{metroServer}/rest/b2b/articles/waiting").Result;
                string result = response.Content.ReadAsStringAsync().Result;

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("FetchWaitingArticles error: " + response.ReasonPhrase + " - " + result);
                }

                var items = JsonConvert.DeserializeObject<List<MetroMarsWaitingArticle>>(result);
                if (items == null) return new List<MetroMarsWaitingArticle>();
                return items;
            }
            catch (Exception ex)
            {
                throw new Exception("FetchWaitingArticles error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Proposes item.BarCode for the article whose SubsysId is metroItemCode. If a WAITING
        /// record exists, the barcode is appended to its other EANs and the whole record is posted
        /// again. Otherwise a new record is posted with the barcode as its main EAN. Errors are
        /// logged and swallowed, so callers never see an exception.
        /// </summary>
        public void SendArticleBarcodeSuggestion(string metroItemCode, Item item, Action<string> logger)
        {
            try
            {
                if (WaitingSubsysLookup.TryGetValue(metroItemCode, out MetroMarsWaitingArticle existing))
                {
                    if (existing.WaitingArticleStatus == "RESERVED") return;

                    // Skips the post when the barcode is already the main EAN or one of the other
                    // EANs, so repeated calls do not add duplicates.
                    if (existing.Ean == item.BarCode) return;
                    if (existing.OtherEans != null && existing.OtherEans.Contains(item.BarCode)) return;

                    // ToList makes a new list, so adding the barcode does not change the OtherEans
                    // of the cached record.
                    var otherEansList = existing.OtherEans?.ToList() ?? new List<string>();
                    otherEansList.Add(item.BarCode);

                    // Every field of the existing record is copied into the post so the service
                    // receives the full record with only the EAN list grown.
                    var post = new MetroMarsWaitingArticlePost
                    {
                        ArticleLibraryId = existing.ArticleLibraryId,
                        Name = existing.Name,
                        SubsysId = existing.SubsysId,
                        MgbId = existing.MgbId,
                        Ean = existing.Ean,
                        OtherEans = otherEansList.ToArray(),
                        CategoryId = existing.CategoryId,
                        BundleUnit = existing.BundleUnit,
                        BundleSize = existing.BundleSize,
                        Brand = existing.Brand
                    };

                    SendWaitingArticles(new[] { post }, logger);
                }
                else
                {
                    // A new suggestion has no library, category or brand ids, so those are sent as
                    // empty strings, with a bundle size of 1 in the item's own measure unit.
                    var post = new MetroMarsWaitingArticlePost
                    {
                        ArticleLibraryId = string.Empty,
                        Name = item.Name,
                        SubsysId = metroItemCode,
                        MgbId = string.Empty,
                        Ean = item.BarCode,
                        OtherEans = new string[] { },
                        CategoryId = string.Empty,
                        BundleUnit = item.MUnit,
                        BundleSize = 1,
                        Brand = string.Empty
                    };

                    SendWaitingArticles(new[] { post }, logger);
                }
            }
            catch (Exception ex)
            {
                // The exception stops here: it is recorded through ErrorHandling and not rethrown.
                ErrorHandling.LogException(ex, "MetroMarsConnector: Failed to send barcode suggestion to Metro Mars", ErrorSeverity.Error);
            }
        }

        /// <summary>
        /// Parses an invoice XML document into an invoice header plus one detail per LabelLine.
        /// Missing header elements fall back to defaults instead of throwing; only a missing
        /// Invoice/InvoiceReport path throws.
        /// </summary>
        private MetroMarsInvoice ReadMetroMarsXmlInvoice(string xmlString)
        {
            var doc = XDocument.Parse(xmlString);
            var root = doc.Root;

            // The expected path is root > Invoice > InvoiceReport. The null-conditional chain
            // turns any missing level into null, which then triggers the exception.
            var invEl = root?.Element("Invoice")?.Element("InvoiceReport");
            if (invEl == null)
                throw new Exception("Invalid Metro Mars Invoice XML structure.");

            var headEl = invEl.Element("InvoiceHeadings");
            var listEl = invEl.Element("IssueLabeling");
            var footEl = invEl.Element("InvoiceFooter");

            // An unparsable date falls back to DateTime.Now, and a missing currency falls back to
            // "HUF". DateTime.TryParse here uses the current culture because none is passed.
            var mInvoice = new MetroMarsInvoice
            {
                Number = headEl?.Element("InvoiceNumber")?.Value,
                Date = DateTime.TryParse(headEl?.Element("InvoiceIdDate")?.Value, out var d) ? d : DateTime.Now,
                Currency = headEl?.Element("Currency")?.Value ?? "HUF",
                SupplierName = headEl?.Element("Sellers")?.Element("SellersRow")?.Value,
                SupplierTaxNumber = headEl?.Element("Sellers")?.Element("TaxNumber")?.Value,
                TotalAmount = decimal.TryParse(footEl?.Element("DueToHUF")?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var amt) ? amt : 0
            };

            var details = new List<MetroMarsInvoiceDetail>();
            // When line items exist, TotalAmount from the footer is later replaced by the sum of
            // the line amounts. Without an IssueLabeling element the footer value stays.
            if (listEl != null)
            {
                decimal invTotal = 0;
                // This read is from application configuration and decides whether line totals come
                // from AmountGross or AmountNet.
                bool isVatIncluded = BusinessDomain.AppConfiguration.VATIncluded;

                foreach (XElement itemRowEl in listEl.Elements("LabelLine"))
                {
                    var det = new MetroMarsInvoiceDetail
                    {
                        ItemCode = itemRowEl.Element("SupplierItemCode")?.Value,
                        ItemName = itemRowEl.Element("EAN")?.Value,
                        MeasureUnit = itemRowEl.Element("UnitOfMeasure")?.Value,
                        Quantity = decimal.TryParse(itemRowEl.Element("Quantity")?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var q) ? q : 0,
                        TaxRate = decimal.TryParse(itemRowEl.Element("VATRate")?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var tr) ? tr : 0
                    };

                    // The line amount is parsed with the invariant culture. It becomes 0 when the
                    // element is missing or unparsable.
                    decimal tPrice = decimal.TryParse(itemRowEl.Element(isVatIncluded ? "AmountGross" : "AmountNet")?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var tp) ? tp : 0;
                    // The unit price is the line total divided by the quantity. For example, 1500
                    // over a quantity of 3 gives 500. A quantity of 0 or less divides by 1, so a
                    // line of 1500 with quantity 0 gets a unit price of 1500 instead of a
                    // division-by-zero error.
                    det.UnitPrice = tPrice / (det.Quantity > 0 ? det.Quantity : 1);
                    details.Add(det);
                    invTotal += tPrice;
                }
                // Sums the same gross or net line amounts used for the unit prices. With two lines
                // of 1500 and 800, the total becomes 2300, whatever DueToHUF said.
                mInvoice.TotalAmount = invTotal;
            }

            mInvoice.Details = details.ToArray();
            return mInvoice;
        }

        /// <summary>
        /// Builds a header-only invoice from a listing entry. The currency is always set to "HUF",
        /// Details is an empty array, and an unparsable date becomes DateTime.Now.
        /// </summary>
        private MetroMarsInvoice MapDocumentToInvoice(MetroMarsDocument doc)
        {
            return new MetroMarsInvoice
            {
                Id = doc.DocumentId,
                Number = doc.DocumentNumber,
                Date = DateTime.TryParse(doc.DocumentDate, out DateTime d) ? d : DateTime.Now,
                SupplierName = doc.Issuer,
                Status = doc.SimplifiedClassificationDesc,
                Currency = "HUF",
                Details = Array.Empty<MetroMarsInvoiceDetail>()
            };
        }

        /// <summary>
        /// Reading this may block on an HTTP fetch when the cache is older than five minutes. It
        /// returns the same dictionary instance each time.
        /// </summary>
        public Dictionary<string, MetroMarsArticleLibraryItem> SubsysLookup
        {
            get
            {
                EnsureArticlesCache();
                return _subsysLookup;
            }
        }

        /// <summary>
        /// Refreshes the article cache when five minutes have passed since the last successful
        /// fill, and otherwise returns without a request.
        /// </summary>
        public void EnsureArticlesCache()
        {
            // The dictionary itself serves as the lock object. That works because it is only
            // cleared and refilled, never replaced, so every caller locks the same instance.
            lock (_subsysLookup)
            {
                if (DateTime.Now - _articlesCacheTime >= TimeSpan.FromMinutes(5))
                {
                    // The dictionary is cleared before the fetch. If the fetch throws, it stays
                    // empty and the timestamp is not updated, so the next read tries again.
                    _subsysLookup.Clear();
                    var items = FetchArticleLibrary();
                    foreach (var item in items)
                    {
                        // Records with a blank SubsysId are dropped. When SubsysIds repeat, the
                        // last record wins.
                        if (!string.IsNullOrWhiteSpace(item.SubsysId))
                        {
                            _subsysLookup[item.SubsysId] = item;
                        }
                    }

                    _articlesCacheTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Same lazy five-minute refresh as SubsysLookup, applied to the waiting-articles cache.
        /// </summary>
        public Dictionary<string, MetroMarsWaitingArticle> WaitingSubsysLookup
        {
            get
            {
                EnsureWaitingArticlesCache();
                return _waitingSubsysLookup;
            }
        }

        private void EnsureWaitingArticlesCache()
        {
            lock (_waitingSubsysLookup)
            {
                if (DateTime.Now - _waitingArticlesCacheTime >= TimeSpan.FromMinutes(5))
                {
                    _waitingSubsysLookup.Clear();
                    var items = FetchWaitingArticles();
                    foreach (var item in items)
                    {
                        // Only records whose status is exactly "WAITING" are kept, so
                        // SendArticleBarcodeSuggestion sees nothing else as existing.
                        if (!string.IsNullOrWhiteSpace(item.SubsysId) && item.WaitingArticleStatus == "WAITING")
                        {
                            _waitingSubsysLookup[item.SubsysId] = item;
                        }
                    }

                    _waitingArticlesCacheTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Resetting the timestamp makes the next read of WaitingSubsysLookup refetch. The
        /// dictionary is left as it is until then.
        /// </summary>
        public void InvalidateWaitingSubsysCache()
        {
            _waitingArticlesCacheTime = DateTime.MinValue;
        }

        /// <summary>
        /// Posts a state change for one document. Transport failures are wrapped once in the try,
        /// and a non-success status throws its own message outside the try.
        /// </summary>
        public void SetInvoiceConfirmed(string documentId)
        {
            HttpResponseMessage response;
            string result;
            try
            {
                string confirmUrl = string.Format(metroStatePath, _clientId, _apiKey, documentId);
                string pathWPermission = $"{metroServer}{confirmUrl}";

                // The request has no body. The document id travels only in the formatted URL.
                response = _httpClient.PostAsync(pathWPermission, null).Result;
                result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                throw new Exception("SetInvoiceConfirmed error: " + ex.Message, ex);
            }

            // The status check sits outside the try, so its exception is not caught and wrapped a
            // second time.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("SetInvoiceConfirmed error: " + response.ReasonPhrase + " - " + result);
            }
        }

        /// <summary>
        /// Sends the sales in chunks of 300, in order, retrying each chunk. The retry counter
        /// resets after every success, so each chunk gets up to 11 attempts. Chunks already sent
        /// stay sent if a later chunk gives up and the exception propagates.
        /// </summary>
        public void SendDailySales(List<MetroMarsSaleEvent> sales, Action<string> logger)
        {
            if (sales == null || sales.Count == 0) return;

            int chunkSize = 300;
            // For example, 650 sales give Math.Ceiling(2.17) = 3 chunks, of 300, 300 and 50 items.
            int chunkCount = (int)Math.Ceiling(sales.Count / (double)chunkSize);
            int retryCounter = 0;

            for (int i = 0; i < chunkCount; i++)
            {
                var chunkSales = sales.Skip(i * chunkSize).Take(chunkSize).ToList();
                try
                {
                    SendChunkSales(chunkSales, logger);
                    retryCounter = 0;
                    // A one-second pause follows each successful chunk before the next is sent.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // The 11th consecutive failure on the same chunk makes 11 > 10 true, which
                    // logs and rethrows the original exception.
                    if (++retryCounter > 10)
                    {
                        logger?.Invoke($"Hiba, {10} próbálkozás után feladás: {ex.Message}");
                        throw;
                    }
                    else
                    {
                        // Decrementing i makes the loop's i++ land on the same index, so the same
                        // chunk is rebuilt and resent after the 10-second wait.
                        i--;
                        logger?.Invoke($"Hiba történt ({ex.Message}). Újrapróbálkozás {10000} ms múlva...");
                        System.Threading.Thread.Sleep(10000);
                    }
                }
            }
        }

        private void SendChunkSales(List<MetroMarsSaleEvent> sales, Action<string> logger)
        {
            HttpResponseMessage response;
            string result;
            try
            {
                // Here the key is passed before the client id, the reverse of the document and
                // article paths.
                string salesUrl = string.Format(metroAnalysisPath, _apiKey, _clientId);
                string path = $"{metroServer}{salesUrl}";

                var stringPayload = JsonConvert.SerializeObject(sales);
                var httpContent = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                response = _httpClient.PostAsync(path, httpContent).Result;
                result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                throw new Exception("SendChunkSales error: " + ex.Message, ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("SendChunkSales error: " + response.ReasonPhrase + " - " + result);
            }

            // The logged count is the chunk size, not the full list size.
            logger?.Invoke($"Sikeres küldés ({sales.Count} tétel): {response.ReasonPhrase} - {result}");
        }

        /// <summary>
        /// Uses the same chunking and retry scheme as SendDailySales: 300 per chunk, a one-second
        /// pause after each success, a 10-second wait before a retry, and a rethrow after the 11th
        /// failure of one chunk.
        /// </summary>
        public void SendDailyCategorySales(List<MetroMarsAggregatedCategorySaleEvent> categorySales, Action<string> logger)
        {
            if (categorySales == null || categorySales.Count == 0) return;

            int chunkSize = 300;
            int chunkCount = (int)Math.Ceiling(categorySales.Count / (double)chunkSize);
            int retryCounter = 0;

            for (int i = 0; i < chunkCount; i++)
            {
                var chunkSales = categorySales.Skip(i * chunkSize).Take(chunkSize).ToList();
                try
                {
                    SendCategoryChunkSales(chunkSales, logger);
                    retryCounter = 0;
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    if (++retryCounter > 10)
                    {
                        logger?.Invoke($"Category Sales Hiba, {10} próbálkozás után feladás: {ex.Message}");
                        throw;
                    }
                    else
                    {
                        i--;
                        logger?.Invoke($"Category Sales Hiba történt ({ex.Message}). Újrapróbálkozás {10000} ms múlva...");
                        System.Threading.Thread.Sleep(10000);
                    }
                }
            }
        }

        /// <summary>
        /// Posts one chunk of category aggregates as JSON. Arguments are passed key first, then
        /// client id.
        /// </summary>
        private void SendCategoryChunkSales(List<MetroMarsAggregatedCategorySaleEvent> categorySales, Action<string> logger)
        {
            HttpResponseMessage response;
            string result;
            try
            {
                string salesUrl = string.Format(metroCategoryAnalysisPath, _apiKey, _clientId);
                string path = $"{metroServer}{salesUrl}";

                var stringPayload = JsonConvert.SerializeObject(categorySales);
                var httpContent = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                response = _httpClient.PostAsync(path, httpContent).Result;
                result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                throw new Exception("SendCategoryChunkSales error: " + ex.Message, ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("SendCategoryChunkSales error: " + response.ReasonPhrase + " - " + result);
            }

            logger?.Invoke($"Sikeres Category Sales küldés ({categorySales.Count} tétel): {response.ReasonPhrase} - {result}");
        }

        /// <summary>
        /// Uses the same chunk and retry scheme as SendDailySales, applied to payment-type
        /// aggregates.
        /// </summary>
        public void SendDailyPaymentTypeSales(List<MetroMarsAggregatedPaymentTypeSaleEvent> paymentSales, Action<string> logger)
        {
            if (paymentSales == null || paymentSales.Count == 0) return;

            int chunkSize = 300;
            int chunkCount = (int)Math.Ceiling(paymentSales.Count / (double)chunkSize);
            int retryCounter = 0;

            for (int i = 0; i < chunkCount; i++)
            {
                var chunkSales = paymentSales.Skip(i * chunkSize).Take(chunkSize).ToList();
                try
                {
                    SendPaymentTypeChunkSales(chunkSales, logger);
                    retryCounter = 0;
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    if (++retryCounter > 10)
                    {
                        logger?.Invoke($"Payment Type Sales Hiba, {10} próbálkozás után feladás: {ex.Message}");
                        throw;
                    }
                    else
                    {
                        i--;
                        logger?.Invoke($"Payment Type Sales Hiba történt ({ex.Message}). Újrapróbálkozás {10000} ms múlva...");
                        System.Threading.Thread.Sleep(10000);
                    }
                }
            }
        }

        /// <summary>
        /// Posts one chunk of payment-type aggregates as JSON, with the key before the client id in
        /// the URL format.
        /// </summary>
        private void SendPaymentTypeChunkSales(List<MetroMarsAggregatedPaymentTypeSaleEvent> paymentSales, Action<string> logger)
        {
            HttpResponseMessage response;
            string result;
            try
            {
                string salesUrl = string.Format(metroTenderAnalysisPath, _apiKey, _clientId);
                string path = $"{metroServer}{salesUrl}";

                var stringPayload = JsonConvert.SerializeObject(paymentSales);
                var httpContent = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                response = _httpClient.PostAsync(path, httpContent).Result;
                result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                throw new Exception("SendPaymentTypeChunkSales error: " + ex.Message, ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("SendPaymentTypeChunkSales error: " + response.ReasonPhrase + " - " + result);
            }

            logger?.Invoke($"Sikeres Payment Type küldés ({paymentSales.Count} tétel): {response.ReasonPhrase} - {result}");
        }

        /// <summary>
        /// Uses the same chunk and retry scheme as SendDailySales, applied to aggregated sale
        /// events.
        /// </summary>
        public void SendQuarterlySales(List<MetroMarsAggregatedSaleEvent> sales, Action<string> logger)
        {
            if (sales == null || sales.Count == 0) return;

            int chunkSize = 300;
            int chunkCount = (int)Math.Ceiling(sales.Count / (double)chunkSize);
            int retryCounter = 0;

            for (int i = 0; i < chunkCount; i++)
            {
                var chunkSales = sales.Skip(i * chunkSize).Take(chunkSize).ToList();
                try
                {
                    SendAggregatedChunkSales(chunkSales, logger);
                    retryCounter = 0;
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    if (++retryCounter > 10)
                    {
                        logger?.Invoke($"Aggregated Sales Hiba, {10} próbálkozás után feladás: {ex.Message}");
                        throw;
                    }
                    else
                    {
                        i--;
                        logger?.Invoke($"Aggregated Sales Hiba történt ({ex.Message}). Újrapróbálkozás {10000} ms múlva...");
                        System.Threading.Thread.Sleep(10000);
                    }
                }
            }
        }

        /// <summary>
        /// Posts one chunk of aggregated sales as JSON, with the key before the client id in the
        /// URL format.
        /// </summary>
        private void SendAggregatedChunkSales(List<MetroMarsAggregatedSaleEvent> sales, Action<string> logger)
        {
            HttpResponseMessage response;
            string result;
            try
            {
                string salesUrl = string.Format(metroMatAnalysisPath, _apiKey, _clientId);
                string path = $"{metroServer}{salesUrl}";

                var stringPayload = JsonConvert.SerializeObject(sales);
                var httpContent = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                response = _httpClient.PostAsync(path, httpContent).Result;
                result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                throw new Exception("SendAggregatedChunkSales error: " + ex.Message, ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("SendAggregatedChunkSales error: " + response.ReasonPhrase + " - " + result);
            }

            logger?.Invoke($"Sikeres Aggregated Sales küldés ({sales.Count} tétel): {response.ReasonPhrase} - {result}");
        }

        /// <summary>
        /// Posts the records as a JSON array. This path takes the client id first, then the key. A
        /// non-success status throws outside the try, and SendArticleBarcodeSuggestion catches and
        /// logs it.
        /// </summary>
        private void SendWaitingArticles(MetroMarsWaitingArticlePost[] registration, Action<string> logger)
        {
            HttpResponseMessage response;
            string result;
            try
            {
                string articleUrl = string.Format(metroArticlePath, _clientId, _apiKey);
                string path = $"{metroServer}{articleUrl}";

                var stringPayload = JsonConvert.SerializeObject(registration);
                var httpContent = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                response = _httpClient.PostAsync(path, httpContent).Result;
                result = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                throw new Exception("SendWaitingArticles error: " + ex.Message, ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("SendWaitingArticles error: " + response.ReasonPhrase + " - " + result);
            }

            logger?.Invoke($"Sikeres Waiting Articles küldés ({registration.Length} tétel): {response.ReasonPhrase} - {result}");
        }

        /// <summary>
        /// Releases the shared HttpClient. Any call made after this runs against a disposed client.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
