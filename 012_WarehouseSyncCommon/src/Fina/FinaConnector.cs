/*
 * Pushes local sales to the FINA HTTP API as sale documents. SendSale gets a bearer token through
 * GetToken, resolves the FINA customer, product, store, user and payment-type ids, posts the
 * document, stores the returned id and a status on the sale, then calls SendPayments. The lookup
 * helpers call LoadDeviceDependentData, which refills shared id caches from the server at most
 * once an hour. A failed login makes GetToken return null for the next five minutes. All requests
 * share one HttpClient, whose Authorization header is set before each batch of calls, and every
 * call blocks on .Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common.Fina.Models;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina
{
  /// <summary>
  /// FINA Extensions API Connector
  /// </summary>
  public partial class FinaConnector : IDisposable
  {
    private readonly string _apiUrl;
    private readonly string _username;
    private readonly string _password;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Token reuse window: GetToken returns this token until _cachedTokenExpiry, which is set 35
    /// hours after a successful login.
    /// </summary>
    private string _cachedToken;
    private DateTime _cachedTokenExpiry;
    /// <summary>
    /// After a failed login, GetToken returns null until this time passes; a success resets it to
    /// MinValue.
    /// </summary>
    private DateTime _authRetryAfter;
    /// <summary>
    /// Maps FINA customer code to FINA customer id. Each refresh fills it from the full customer
    /// list, and GetOrCreateCustomer adds each customer it creates.
    /// </summary>
    private Dictionary<string, int> _customerCodeCache;
    private Dictionary<string, int> _productCodeCache;
    /// <summary>
    /// Only key 1 is ever written. It holds the id of the first user the server returns.
    /// </summary>
    private Dictionary<long, int> _userCache;
    /// <summary>
    /// Keys are local Location ids, matched to FINA stores by exact store name through
    /// Location.Cache.GetByName.
    /// </summary>
    private Dictionary<long, int> _locationCache;
    /// <summary>
    /// FINA POS terminal id and name pairs. The names are searched for local payment processor
    /// terminal ids.
    /// </summary>
    private List<KeyValuePair<int, string>> _terminalIds;
    /// <summary>
    /// Maps local payment type id to a FINA terminal id, or to a cash id for cash payment types.
    /// </summary>
    Dictionary<long, int> _paymentCache;
    /// <summary>
    /// FINA cash id and name pairs. The names are searched for the fiscal device serial.
    /// </summary>
    List<KeyValuePair<int, string>> _cashIds;
    /// <summary>
    /// Earliest time LoadDeviceDependentData may refresh the caches again. MinValue forces a load
    /// on first use.
    /// </summary>
    DateTime _deviceTabsRetryAfter;

    /// <summary>
    /// Makes no network call; it only prepares the shared client and empty caches.
    /// </summary>
    public FinaConnector(string apiUrl, string username, string password)
    {
      // Removing a trailing slash lets every endpoint path, which starts with "/", be appended
      // without doubling the slash.
      _apiUrl = apiUrl?.TrimEnd('/');
      _username = username;
      _password = password;
      _httpClient = new HttpClient();
      // Every request sent through the shared client asks for JSON responses.
      _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
      _httpClient.DefaultRequestHeaders.Add("User-Agent", DataHelper.ProductName + "/FinaConnector");

      _customerCodeCache = [];
      _productCodeCache = [];
      _userCache = [];
      _locationCache = [];
      _terminalIds = [];

      _paymentCache = [];
      _cashIds = [];
      _deviceTabsRetryAfter = DateTime.MinValue;
      _cachedTokenExpiry = DateTime.MinValue;
    }

    #region Connection methods
    private void LogApiRequest(string requestMethod, string url, string requestContent)
    {

    }

    /// <summary>
    /// Values written to the sale's "Status" property: SaleSent once the document is accepted, Sent
    /// once SendPayments also succeeds.
    /// </summary>
    public const string PENDING_STATUS = "Pending";
    public const string SALE_SENT_STATUS = "SaleSent";
    public const string SENT_STATUS = "Sent";
    public const string ERROR_STATUS = "Error";

    /// <summary>
    /// Returns the cached token while it is valid, returns null during the retry window, and
    /// otherwise logs in. Every failure returns null, and callers treat a null or empty token as a
    /// reason to stop.
    /// </summary>
    private string GetToken()
    {
      if (!string.IsNullOrEmpty(_cachedToken) && DateTime.UtcNow < _cachedTokenExpiry)
        return _cachedToken;

      // Example: if a login fails at 10:00, every call until 10:05 returns null without contacting
      // the server.
      if (DateTime.UtcNow < _authRetryAfter)
        return null;

      string url = _apiUrl + "/api/fina_connection/v1/authentication";
      string loginData = JsonConvert.SerializeObject(new FinaAuthenticationRequest()
      {
        Login = _username,
        Password = _password
      });

      HttpContent content = new StringContent(loginData, Encoding.UTF8, "application/json");

      try
      {
        LogApiRequest("POST", url, loginData);

        // Blocks the calling thread until the response arrives.
        HttpResponseMessage response = _httpClient.PostAsync(url, content).Result;

        if (!response.IsSuccessStatusCode)
        {
          string errorContent = response.Content.ReadAsStringAsync().Result;
          ApplicationLogEntry.AddNew($"FINA authentication failed: HTTP {response.StatusCode} - {errorContent}");

          ErrorHandling.LogError($"FINA Authentication: HTTP {response.StatusCode} - {errorContent}", ErrorSeverity.Standard);

          // Opens the five-minute retry window after an HTTP error status.
          _authRetryAfter = DateTime.UtcNow.AddMinutes(5);
          return null;
        }

        var tokenResponse = JsonConvert.DeserializeObject<FinaTokenResponse>(response.Content.ReadAsStringAsync().Result);

        if (!string.IsNullOrEmpty(tokenResponse.Error))
        {
          ApplicationLogEntry.AddNew("FINA authentication failed: " + tokenResponse.Error);

          _authRetryAfter = DateTime.UtcNow.AddMinutes(5);
          return null;
        }

        _cachedToken = tokenResponse.Token;
        // The 35-hour lifetime is fixed here and is not read from the response.
        _cachedTokenExpiry = DateTime.UtcNow.AddHours(35);
        _authRetryAfter = DateTime.MinValue;

        return _cachedToken;
      }
      catch (Exception exception)
      {
        // Network and parsing exceptions are logged and open the same five-minute retry window
        // instead of reaching the caller.
        ErrorHandling.LogException(exception);
        _authRetryAfter = DateTime.UtcNow.AddMinutes(5);
        return null;
      }
    }

    /// <summary>
    /// Refills every lookup cache from the server, at most once per hour. Each cache is cleared
    /// just before its request, so a failed HTTP status leaves that cache empty until the next
    /// refresh. Returning early for lack of a token leaves the refresh time unset, so the next call
    /// tries again.
    /// </summary>
    private void LoadDeviceDependentData()
    {
      if (DateTime.UtcNow < _deviceTabsRetryAfter)
      {
        return;
      }

      string token = GetToken();

      if (string.IsNullOrEmpty(token))
      {
        return;
      }

      // Set on the shared client's default headers, so every later request carries this token.
      _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

      // Load cache - Customers
      _customerCodeCache.Clear();

      string urlCustomers = _apiUrl + "/api/fina_connection/v1/customers";
      LogApiRequest("GET", urlCustomers, null);
      {
        var responseCustomers = _httpClient.GetAsync(urlCustomers).Result;

        if (responseCustomers.IsSuccessStatusCode)
        {
          FinaCustomersResponse customersResponse = JsonConvert.DeserializeObject<FinaCustomersResponse>(responseCustomers.Content.ReadAsStringAsync().Result);

          if (customersResponse?.Customers != null)
          {
            foreach (FinaCustomer customer in customersResponse.Customers)
            {
              // Customers without a code are skipped; with duplicate codes, the last one wins.
              if (!string.IsNullOrEmpty(customer.Code))
                _customerCodeCache[customer.Code] = customer.Id;
            }
          }
        }
      }

      // Load cache - Products
      _productCodeCache.Clear();

      string urlProducts = _apiUrl + "/api/fina_connection/v1/products";
      LogApiRequest("GET", urlProducts, null);

      {
        var responseProducts = _httpClient.GetAsync(urlProducts).Result;

        if (responseProducts.IsSuccessStatusCode)
        {
          var productsResponse = JsonConvert.DeserializeObject<FinaProductsResponse>(responseProducts.Content.ReadAsStringAsync().Result);

          if (productsResponse?.Products != null)
          {
            foreach (FinaProduct product in productsResponse.Products)
            {
              if (!string.IsNullOrEmpty(product.Code))
                _productCodeCache[product.Code] = product.Id;
            }
          }
        }
      }

      // Load cache - users and locations
      _userCache.Clear();

      string urlUsers = _apiUrl + "/api/fina_connection/v1/users";
      LogApiRequest("GET", urlUsers, null);

      {
        var responseUsers = _httpClient.GetAsync(urlUsers).Result;

        if (responseUsers.IsSuccessStatusCode)
        {
          var usersResponse = JsonConvert.DeserializeObject<FinaUsersResponse>(responseUsers.Content.ReadAsStringAsync().Result);

          if (usersResponse?.Users != null && usersResponse.Users.Length > 0)
          {
            // Default user index 0
            _userCache[1] = usersResponse.Users[0].Id;
          }
        }

        _locationCache.Clear();

        string urlStores = _apiUrl + "/api/fina_connection/v1/stores";
        LogApiRequest("GET", urlStores, null);

        {
          var responseStores = _httpClient.GetAsync(urlStores).Result;

          if (responseStores.IsSuccessStatusCode)
          {
            var storesResponse = JsonConvert.DeserializeObject<FinaStoresResponse>(responseStores.Content.ReadAsStringAsync().Result);

            if (storesResponse?.Stores != null)
            {
              foreach (FinaStore store in storesResponse.Stores)
              {
                // Stores with no local location of the same name are ignored, and GetStoreId falls
                // back to 1 for those locations.
                Location location = Location.Cache.GetByName(store.Name) as Location;
                if (location != null)
                  _locationCache[location.Id] = store.Id;
              }
            }
          }
        }

        // Load cache - Cashes and Payments
        _terminalIds.Clear();

        string urlTerminals = _apiUrl + "/api/fina_connection/v1/pos_terminals";
        LogApiRequest("GET", urlTerminals, null);

        {
          var responseTerminals = _httpClient.GetAsync(urlTerminals).Result;

          if (responseTerminals.IsSuccessStatusCode)
          {
            var tResponse = JsonConvert.DeserializeObject<FinaTerminalsResponse>(responseTerminals.Content.ReadAsStringAsync().Result);

            if (tResponse?.Terminals != null)
            {
              foreach (FinaTerminal terminal in tResponse.Terminals)
              {
                _terminalIds.Add(new KeyValuePair<int, string>(terminal.Id, terminal.Name));
              }
            }
          }

          _paymentCache.Clear();

          // Links each local payment type to the first FINA terminal whose name contains the
          // processor's TerminalId, ignoring case. Example: TerminalId "T01" matches a terminal
          // named "POS t01". With no match, the default pair has key 0 and the processor is
          // skipped. When two processors share a payment type, the first one wins.
          foreach (PaymentProcessor paymentProcessor in PaymentProcessor.GetAll().Where(a => !String.IsNullOrWhiteSpace(a.TerminalId)))
          {
            string terminalId = paymentProcessor.TerminalId;

            var pair = _terminalIds.FirstOrDefault(a => a.Value.IndexOf(terminalId, StringComparison.OrdinalIgnoreCase) >= 0);
            int finaTerminalId = pair.Key;

            if (finaTerminalId != 0)
            {
              foreach (long paymentTypeId in paymentProcessor.PaymentTypeIds)
              {
                if (!_paymentCache.ContainsKey(paymentTypeId))
                  _paymentCache[paymentTypeId] = finaTerminalId;
              }
            }
          }

          _cashIds.Clear();

          string urlCashes = _apiUrl + "/api/fina_connection/v1/cashes";
          LogApiRequest("GET", urlCashes, null);

          {
            var responseCashes = _httpClient.GetAsync(urlCashes).Result;

            if (responseCashes.IsSuccessStatusCode)
            {
              var cResponse = JsonConvert.DeserializeObject<FinaCashesResponse>(responseCashes.Content.ReadAsStringAsync().Result);

              if (cResponse?.Cashes != null)
              {
                foreach (FinaCash cash in cResponse.Cashes)
                {
                  _cashIds.Add(new KeyValuePair<int, string>(cash.Id, cash.Name));
                }
              }
            }

            DeviceManagerBase currentDomain = BusinessDomain.DeviceManager;
            // Waits until basic hardware initialization is signaled, so the refresh can block
            // here.
            currentDomain.BasicHardwareInitialized.WaitOne();
            string fiscalDeviceSerial = null;
            string fiscalDeviceId = null;
            HardwareErrorException hardwareError = null;

            // The fiscal serial is read from the sales data controller when it is a receipt
            // printer; otherwise, or if that gives no serial, it is read from the cash receipt
            // printer driver.
            var printerDriver = currentDomain.SalesDataControllerDriver as Warehouse.Business.Devices.ICashReceiptPrinterController;
            if (printerDriver != null)
            {
              currentDomain.GetFiscalDeviceIds(printerDriver, ref fiscalDeviceId, ref fiscalDeviceSerial, ref hardwareError);
            }

            if (string.IsNullOrWhiteSpace(fiscalDeviceSerial)
              && currentDomain.CashReceiptPrinterDriver != null)
            {
              currentDomain.GetFiscalDeviceIds(currentDomain.CashReceiptPrinterDriver, ref fiscalDeviceId, ref fiscalDeviceSerial, ref hardwareError);
            }

            int defaultCashId = 0;

            if (!String.IsNullOrWhiteSpace(fiscalDeviceSerial))
            {
              // Picks the first cash whose name contains the fiscal serial. Without a match, the
              // first cash in the list is used.
              var pair = _cashIds.FirstOrDefault((a) => a.Value.IndexOf(fiscalDeviceSerial, StringComparison.OrdinalIgnoreCase) >= 0);
              defaultCashId = pair.Key;
            }

            if (defaultCashId == 0 && _cashIds.Count > 0 && _cashIds.Count > 0)
            {
              var pair = _cashIds[0];
              defaultCashId = pair.Key;
            }

            if (defaultCashId != 0)
            {
              foreach (PaymentType paymentType in PaymentType.GetAll())
              {
                // Cash payment types get the default cash id, replacing any terminal mapped in the
                // step above. With no cashes, they keep their earlier mapping.
                if (paymentType.BaseType == BasePaymentType.CashPayment)
                  _paymentCache[paymentType.Id] = defaultCashId;
              }
            }
          }
        }

        // Set only after every request has finished without an exception. HTTP error statuses
        // still count as loaded for the next hour.
        _deviceTabsRetryAfter = DateTime.UtcNow.AddHours(1.0);

      }
    }

    // <summary>
    // Get FINA customer ID by DB Partner
    // </summary>
    private int GetOrCreateCustomer(Partner partner)
    {
      if (partner == null)
        return 0;

      // Runs before the cache lookup so the check uses the freshly reloaded customer list.
      LoadDeviceDependentData();

      // Check cache by code
      string customerCode = partner.Code;
      if (string.IsNullOrEmpty(customerCode))
        customerCode = partner.Bulstat;
      if (string.IsNullOrEmpty(customerCode))
        customerCode = partner.Id.ToString();

      if (_customerCodeCache.TryGetValue(customerCode, out int cachedId))
        return cachedId;

      string token = GetToken();
      if (string.IsNullOrEmpty(token))
        return 0;

      _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

      string customerData = JsonConvert.SerializeObject(new FinaCustomerRequest()
      {
        Id = 0,
        Code = customerCode,
        Name = partner.Name,
        GroupId = 5,
        Address = partner.Address ?? string.Empty,
        Phone = partner.Telephone ?? string.Empty,
        Email = partner.Email ?? string.Empty,
        VatType = 1,
        IsResident = true,
        IsCompany = !string.IsNullOrEmpty(partner.Bulstat),
        ConsignmentPeriod = 0,
        BirthDate = new DateTime(2000, 1, 1)
      });

      HttpContent content = new StringContent(customerData, Encoding.UTF8, "application/json");

      string url = _apiUrl + "/api/fina_connection/v1/customers";

      LogApiRequest("POST", url, customerData);

      var response = _httpClient.PostAsync(url, content).Result;

      if (!response.IsSuccessStatusCode)
      {
        string errorContent = response.Content.ReadAsStringAsync().Result;
        ApplicationLogEntry.AddNew("Sync customer failed: " + partner.Name + "\r\nData: " + customerData + "\r\n" + errorContent);

        ErrorHandling.LogError($"Sync customer {partner.Name} - HTTP {response.StatusCode} - Data: {customerData} - {errorContent}", ErrorSeverity.Standard);

        return 0;
      }

      FinaApiResponse result = JsonConvert.DeserializeObject<FinaApiResponse>(response.Content.ReadAsStringAsync().Result);

      if (!String.IsNullOrEmpty(result?.Error))
      {
        ApplicationLogEntry.AddNew("Sync customer failed: " + partner.Name + "\r\nData: " + customerData + "\r\n" + result.Error);

        ErrorHandling.LogError("Sync customer " + partner.Name + "\r\nData: " + customerData + "\r\n" + result.Error, ErrorSeverity.Standard);

        return 0;
      }

      // Add to cache
      _customerCodeCache[customerCode] = result.Id;

      return result.Id;
    }

    // <summary>
    // Get FINA product ID by DB Item
    // </summary>
    private int GetOrCreateProduct(Item item)
    {
      // Returns 0 for a null item. SendSale drops any line whose product resolves to 0.
      if (item == null)
        return 0;

      LoadDeviceDependentData();

      string code;
      code = item.Code;
      if (string.IsNullOrEmpty(code))
        code = item.Id.ToString();

      // Check cache by code
      if (_productCodeCache.TryGetValue(code, out int cachedId))
        return cachedId;

      string token = GetToken();
      if (string.IsNullOrEmpty(token))
        return 0;

      _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

      string productData = JsonConvert.SerializeObject(new FinaProductRequest()
      {
        Id = 0,
        Code = code,
        Name = item.Name,
        GroupId = 11,
        Vat = 1, // 20%
        Unit = 1,
        Prices = {
          new FinaPriceEntry
          {
            Id = 3,
            Value = item.RetailPrice
          }}
      });

      HttpContent content = new StringContent(productData, Encoding.UTF8, "application/json");
      string url = _apiUrl + "/api/fina_connection/v1/products";

      LogApiRequest("POST", url, productData);

      var response = _httpClient.PostAsync(url, content).Result;

      if (!response.IsSuccessStatusCode)
      {
        string errorContent = response.Content.ReadAsStringAsync().Result;

        ApplicationLogEntry.AddNew("Sync product failed: " + item.Name + "\r\nData: " + productData + "\r\n" + errorContent);

        ErrorHandling.LogError($"Sync product {item.Name} - HTTP {response.StatusCode} - Data: {productData} - {errorContent}", ErrorSeverity.Standard);

        return 0;
      }

      FinaApiResponse result = JsonConvert.DeserializeObject<FinaApiResponse>(response.Content.ReadAsStringAsync().Result);

      if (!String.IsNullOrEmpty(result.Error))
      {
        ApplicationLogEntry.AddNew("Sync product failed: " + item.Name + "\r\nData: " + productData + "\r\n" + result.Error);

        ErrorHandling.LogError("Sync product " + item.Name + "\r\nData: " + productData + "\r\n" + result.Error, ErrorSeverity.Standard);

        return 0;
      }

      // Add to cache
      _productCodeCache[code] = result.Id;

      return result.Id;
    }

    // <summary>
    // Get FINA default user ID
    // </summary>
    private int GetUserId()
    {
      LoadDeviceDependentData();

      // Falls back to user id 1 when no user could be loaded.
      if (_userCache.TryGetValue(1, out int finaUserId))
        return finaUserId;

      return 1;
    }

    // <summary>
    // Get FINA store ID by DB Location
    // </summary>
    private int GetStoreId(long locationId)
    {
      LoadDeviceDependentData();

      if (_locationCache.TryGetValue(locationId, out int finaStoreId))
        return finaStoreId;

      // Locations without a matching store go to store id 1.
      return 1;
    }

    // <summary>
    // Get FINA cash default ID
    // </summary>
    private int GetPaymentTerminalId(long paymentTypeId, BasePaymentType paymentBaseType)
    {
      // Cash and card types use the cached mapping, then the first terminal, then 1. Every other
      // payment type gets 5.
      LoadDeviceDependentData();

      if (paymentBaseType == BasePaymentType.CashPayment || paymentBaseType == BasePaymentType.CardPayment)
      {
        if (_paymentCache.TryGetValue(paymentTypeId, out int finaTerminalOrCashId))
          return finaTerminalOrCashId;

        if (_terminalIds.Count <= 0)
          return 1;

        return _terminalIds[0].Key;
      }
      else
      {
        return 5; // Other payment type id
      }
    }

    /// <summary>
    /// Judges the whole sale by its first payment only. Cash maps to 0, card to 1, gift card and
    /// other credit to 5, and loyalty voucher to 6. No payments, an unknown type or any other base
    /// type gives 0.
    /// </summary>
    private byte GetFinaPaymentTypeProcessor(Sale sale)
    {
      if (sale.Payments == null || sale.Payments.Count == 0)
      {
        return 0; // None - not payed
      }

      Payment basePayment = sale.Payments[0];
      PaymentType paymentType = PaymentType.Cache.GetById(basePayment.TypeId);

      if (paymentType == null)
      {
        return 0; // None - not payed
      }

      if (paymentType.BaseType == BasePaymentType.CashPayment) // A - Non Bank_Terminal or Cash
        return 0;
      else if (paymentType.BaseType == BasePaymentType.CardPayment) // B - Card
        return 1;
      else if (paymentType.BaseType.IsIn(BasePaymentType.GiftCardPayment, BasePaymentType.OtherCredit)) // D, E - other
        return 5;
      else if (paymentType.BaseType == BasePaymentType.LoyaltyVoucherPayment) // G - Voucher
        return 6;
      return 0;
    }

    /// <summary>
    /// Card payments map to 2 and every other base type maps to 1.
    /// </summary>
    private byte GetFinaPaymentType(BasePaymentType paymentBaseType)
    {
      if (paymentBaseType == BasePaymentType.CardPayment)
        return 2;
      return 1;
    }
    #endregion

    // <summary>
    // Send a fiscal sale to FINA
    // </summary>
    public bool SendSale(Sale sale)
    {
      string token = GetToken();
      if (string.IsNullOrEmpty(token))
        return false;

      _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

      // Resolve partner
      int finaCustomerid = 0;

      // A customer is resolved only for a positive PartnerId; otherwise the document goes out with
      // CustomerId 0.
      if (sale.PartnerId > 0)
      {
        Partner partner = Partner.Cache.GetById(sale.PartnerId);
        finaCustomerid = GetOrCreateCustomer(partner);
      }

      // Adds the sale's due payments to its in-memory payment list, so GetFinaPaymentTypeProcessor
      // has a first payment to read.
      if (sale.Payments.Count == 0) // Try to make one default cash payment
        sale.Payments.AddRange(Payment.GetForOperation(sale, PaymentMode.Due));

      FinaSaleDocument document = new FinaSaleDocument
      {
        Id = 0,
        Date = sale.Date,
        NumberPrefix = string.Empty,
        Number = sale.Id,
        Purpose = sale.Note ?? "INvoiceEBT",
        Amount = Convert.ToDecimal(sale.Total),
        Currency = "BGN",
        Rate = 1.0M,
        StoreId = GetStoreId(sale.LocationId),
        UserId = GetUserId(),
        StaffId = 0,
        CustomerId = finaCustomerid,
        IsVat = true,
        MakeEntry = true,
        PaymentType = GetFinaPaymentTypeProcessor(sale),
        WaybillType = 2,
        TransportType = 1,
        TransportCostPayer = 1
      };

      // Add details
      foreach (SaleDetail detail in sale.Details)
      {
        // Zero-quantity lines add nothing to the document.
        if (detail.Quantity == 0)
          continue;

        Item saleItem = Item.Cache.GetById(detail.ItemId);

        int finaProductId = GetOrCreateProduct(saleItem);

        // A line whose product could not be resolved is logged and dropped while the other lines
        // are still sent, so the document can list fewer lines than the sale.
        if (finaProductId == 0)
        {
          ErrorHandling.LogApplicationLogAndError("Unresolved product: " + (saleItem?.Name ?? detail.ItemName), ErrorSeverity.Error);
          continue;
        }

        var line = new FinaSaleDocumentLine
        {
          ProductId = finaProductId,
          SubCodeId = 0,
          Quantity = Convert.ToDecimal(Math.Abs(detail.Quantity)),
          Price = Convert.ToDecimal(Math.Abs(detail.PriceOut)),
        };

        document.Products.Add(line);
      }

      // A document with no lines is never posted.
      if (document.Products.Count == 0)
      {
        ErrorHandling.LogApplicationLogAndError("Sync sale failed - 0 line items", ErrorSeverity.Error);

        return false;
      }

      // Send POST
      string requestData = JsonConvert.SerializeObject(document, new JsonSerializerSettings() { DateFormatString = "dd.MM.yyyy", DateTimeZoneHandling = DateTimeZoneHandling.Utc });
      HttpContent content = new StringContent(requestData, Encoding.UTF8, "application/json");
      string url = _apiUrl + "/api/fina_connection/v1/sale_documents";

      LogApiRequest("POST", url, requestData);

      var response = _httpClient.PostAsync(url, content).Result;

      if (!response.IsSuccessStatusCode)
      {
        string errorContent = response.Content.ReadAsStringAsync().Result;

        ErrorHandling.LogApplicationLogAndError($"Sync sale failed - HTTP {response.StatusCode} \r\nRequest data: {requestData}\r\n+{errorContent}", ErrorSeverity.Standard);

        return false;
      }

      FinaApiResponse result = JsonConvert.DeserializeObject<FinaApiResponse>(response.Content.ReadAsStringAsync().Result);

      if (!String.IsNullOrEmpty(result?.Error))
      {
        ErrorHandling.LogApplicationLogAndError("Sync sale failed\r\nRequest data: " + requestData + "\r\n" + result.Error, ErrorSeverity.Standard);

        return false;
      }

      int finaDocumentId = result.Id;

      // The status and FinaDocId are saved before payments are sent. If SendPayments fails, the
      // sale stays at SaleSent with its document id recorded.
      sale.SetPropertyValue("Status", FinaConnector.SALE_SENT_STATUS, save: true);
      sale.SetPropertyValue("FinaDocId", (long?)finaDocumentId, save: true);

      if (SendPayments(sale, finaDocumentId))
      {
        sale.SetPropertyValue("Status", FinaConnector.SENT_STATUS, save: true);
      }

      return true;
    }

    /// <summary>
    /// Disposes the shared HttpClient, after which no request methods on this connector can be
    /// used.
    /// </summary>
    public void Dispose()
    {
      _httpClient?.Dispose();
      GC.SuppressFinalize(this);
    }
  }
}
