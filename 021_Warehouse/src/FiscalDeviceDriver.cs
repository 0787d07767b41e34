/*
 * Registers a fiscal device driver that signs sales, returns and credit notes by sending JSON
 * receipts to a REST service over HTTP with Basic authentication. Connect builds the base URL and
 * credentials, checks that the interface language is Bulgarian, loads the license and probes the
 * service's time endpoint; only then may the signing methods run. Before a sale is signed, each
 * sold item is created in or updated on the service's item catalogue, and the returned item code
 * is stored in the item's Catalog3 field. Signing posts a receipt and copies the service's reply
 * into the operation's signature. Every HTTP call blocks on its task, and most failures surface as
 * HardwareErrorException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;
using Warehouse.Hardware;
using Item = Warehouse.Business.Entities.Item;

/// <summary>
/// Mono.Addins finds this class through the extension path, so the host can load it as a driver
/// without referencing it directly.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class FiscalDeviceDriver : DriverBase<EmptyDeviceConnector>, IAddinDriver, ISalesDataController, IConnectableDevice, IDisposable, ILicenseConsumer
{
    /// <summary>
    /// Scheme, host and port with no trailing slash, set by Connect; every endpoint path such as
    /// "/api/receipts" is appended to it.
    /// </summary>
    private string _apiUrl;
    /// <summary>
    /// Base64 of "username:password" in ASCII, sent as the Basic credential on every request;
    /// Disconnect clears it, so requests need a fresh Connect.
    /// </summary>
    private string _authHeader;
    /// <summary>
    /// Each driver instance has its own client; Disconnect disposes it and sets it to null, and
    /// Connect creates a new one when it finds null.
    /// </summary>
    private HttpClient _client = new HttpClient();

    /// <summary>
    /// Null means no active license was found; signing is then refused for totals of 10 or more,
    /// and Status reports Invalid.
    /// </summary>
    private License _license;
    /// <summary>
    /// Built on first read and then reused, so every call returns the same set instance.
    /// </summary>
    private HashSet<DeviceCommands> _supportedCommands;

    public FiscalDeviceDriver() : base()
    {
    }

    /// <summary>
    /// Команди, които поддържа драйвера
    /// </summary>
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (_supportedCommands == null)
            {
                _supportedCommands = new HashSet<DeviceCommands>()
                {
                    DeviceCommands.SignSale,
                    DeviceCommands.SignReturn,
                    DeviceCommands.SignCreditNote,
                };
            }

            return _supportedCommands;
        }
    }

    /// <summary>
    /// Връща масив от пообдържани устройства
    /// </summary>
    public override DeviceInfo[] GetSupportedDevices()
    {
        // Manufacturer and model identifiers are produced by formatting integer constants as
        // uppercase hexadecimal text.
        return new DeviceInfo[] {
            new DeviceInfo($"{0x1A6B0001:X}",     //произвoдител  Obrarix
                $"{0x1A6B0078:X}")                //Fiscal Cash Register
        };
    }

    /// <summary>
    /// Атрибути по подразбиране за новопосочени конекции
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        // A new dictionary is built on each call, so a caller can change the defaults it gets
        // without touching later calls; every key is hexadecimal text formatted from a constant.
        SerializableDictionary<string, object> attributes = new SerializableDictionary<string, object>();
        attributes.Add($"{0x1A6B0018:X}", true);               //Подава фискален идентификатор за продажба
        attributes.Add($"{0x1A6B0009:X}", true);               //Подава фискален идентификатор за сторно
        attributes.Add($"{0x1A6B0007:X}", 8888);               //Порт за свързване с устройството
        attributes.Add($"{0x1A6B0001:X}", true);               //Индикатор дали може да бъде изключвано
        attributes.Add($"{0x1A6B0036:X}", $"{0x1A6B0058:X}");  //Използва се за конкретно API
        attributes.Add($"{0x1A6B002C:X}", $"{0x1A6B0026:X}");  //Потребителско име за достъп
        attributes.Add($"{0x1A6B0050:X}", true);               //Подава фискален идентификатор за сторно (кредитно известие)
        attributes.Add($"{0x1A6B0027:X}", $"{0x1A6B0036:X}");  //Парола за достъп
        attributes.Add($"{0x1A6B0034:X}", true);               //Изключването е задължително при край на действния бизнес ден
        attributes.Add($"{0x1A6B0068:X}", true);               //Разрешава подаване на артикулна група
        attributes.Add($"{0x1A6B0069:X}", true);               //Разрешава подаване на EAN код на артикула
        return attributes;
    }

    /// <summary>
    /// Провежда връзката с хардуерното устройство в базата данни.
    /// </summary>
    /// <param name="connectionParams">параметрите за свързване с устройството</param>
    public override void Connect(ConnectParametersCollection connectionParams)
    {
        // After Disconnect the client is null, so a reconnect needs a new instance before any
        // request is sent.
        if (_client == null)
        {
            _client = new HttpClient();
        }

        string baseUrl = (string)connectionParams[ConnectParameters.NetworkAddress];
        if (!baseUrl.StartsWith("http://") && !baseUrl.StartsWith("https://"))
        {
            baseUrl = "https://" + baseUrl;
        }

        if (baseUrl.EndsWith("/"))
        {
            baseUrl = baseUrl.TrimEnd('/');
        }

        // The unbox cast throws InvalidCastException unless the stored value is a boxed int.
        int port = (int)connectionParams[ConnectParameters.Port];
        _apiUrl = $"{baseUrl}:{port}";

        string username = (string)connectionParams[ConnectParameters.Username];
        string password = (string)connectionParams[ConnectParameters.Password];
        // If a credential is null, interpolation gives an empty string, so a null username with
        // password "p" encodes ":p".
        _authHeader = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($"{username}:{password}"));

        // Order matters here: Initialize rejects a non-Bulgarian interface before any network
        // call, the time probe needs _apiUrl and _authHeader already set, and the base connect
        // step runs only if both succeed.
        this.Initialize();
        this.FiscalPrinterDateTime();

        base.Connect(connectionParams);
    }

    /// <summary> Извършва необходимите действия за инициализация при успешно свързване</summary>
    public override void Initialize()
    {
        // Comparison is exact and case-sensitive, so a code such as "bg-BG" is rejected too.
        if (BusinessDomain.WorkflowManager.LocalizationCode != "bg")
        {
            throw new HardwareErrorException(new ErrorState("Работата с този драйвер е разрешена при потребителски интерфейс на български език и докладване в НАП", HardwareErrorSeverity.Error), null);
        }

        // Loads the license before registering, so Status is already correct when the consumer is
        // registered.
        this.Reinit();
        BusinessDomain.RegisterLicenseConsumer(this);
    }

    /// <summary>
    /// Probes the service with GET /time; only the status code is checked, and a successful body is
    /// never read.
    /// </summary>
    private void FiscalPrinterDateTime()
    {
        try
        {
            HttpRequestMessage request = CreateHttpRequest(HttpMethod.Get, _apiUrl + "/time");
            Task<HttpResponseMessage> responseTask = _client.SendAsync(request);
            // Wait blocks the caller; a network failure reaches the general catch as an
            // AggregateException and is logged and wrapped there.
            responseTask.Wait();

            HttpResponseMessage response = responseTask.Result;
            if (!response.IsSuccessStatusCode)
            {
                string errorJson = response.Content.ReadAsStringAsync().Result;
                ErrorHandling.LogError($"Проблем при проверка на времето на фискалното устройство: {response.StatusCode}, {errorJson}", ErrorSeverity.Error);
                throw new HardwareErrorException("Проблем с драйвера на фискалното устройство. Моля, обърнете се към фирмата, която поддържа програмата.", HardwareErrorSeverity.Error, null);
            }
        }
        catch (HardwareErrorException)
        {
            // Lets the error raised for a bad status pass through as it is, so it is not logged a
            // second time.
            throw;
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, "Проблем във връзката с фискалното устройство.", ErrorSeverity.Error);
            throw new HardwareErrorException("Проблем с драйвера на фискалното устройство. Моля, обърнете се към фирмата, която поддържа програмата.", HardwareErrorSeverity.Error, null);
        }
    }

    public string Name => "ObrarixRest";

    public string Description => Translator.GetString("Obrarix Rest API");

    public string LicenseType => Translator.GetString("Г) За драйвера <Obrarix Rest API>", "License");

    /// <summary>
    /// Valid only when Reinit has found a license; no other condition is checked.
    /// </summary>
    public LicenseConsumerStatus Status
    {
        get
        {
            if (_license != null)
            {
                return LicenseConsumerStatus.Valid;
            }
            else
            {
                return LicenseConsumerStatus.Invalid;
            }
        }
    }

    public void Reinit()
    {
        _license = new LicenseManager ().FindActiveLicense (false);
    }

    /// <summary>
    /// Catalog3 is where AddUnifiedItem stores the code returned by the service; only a value
    /// starting with "CAT" counts as such a code, so anything else makes the item be created again
    /// on the next sale.
    /// </summary>
    private static string GetCatalog(Item item)
    {
        if (item != null && !string.IsNullOrWhiteSpace(item.Catalog3) && item.Catalog3.StartsWith("CAT"))
        {
            return item.Catalog3;
        }
        return null;
    }

    /// <summary>
    /// Finds the item class code: first CommodityCode, then Catalog, Catalog2 and Catalog3 in that
    /// order, with the first match winning and "I" as the fallback.
    /// </summary>
    private static string GetDepCode(Item item)
    {
        System.Text.RegularExpressions.Regex depRegexp = new System.Text.RegularExpressions.Regex(@"DEP:(?'depCode'[a-zA-Z\d-]+)");
        // When CommodityCode matches anywhere, the whole trimmed field is returned with every
        // "DEP:" removed, so " DEP:12 " gives "12".
        if (!string.IsNullOrWhiteSpace(item.CommodityCode) && depRegexp.IsMatch(item.CommodityCode))
        {
            return item.CommodityCode.Trim().Replace("DEP:", string.Empty);
        }

        System.Text.RegularExpressions.Match match = null;
        if (!string.IsNullOrWhiteSpace(item.Catalog))
        {
            match = depRegexp.Match(item.Catalog);
        }
        // A field is tried only if no earlier one matched; blank fields leave the previous result,
        // which may still be null.
        if (match?.Success != true && !string.IsNullOrWhiteSpace(item.Catalog2))
        {
            match = depRegexp.Match(item.Catalog2);
        }
        if (match?.Success != true && !string.IsNullOrWhiteSpace(item.Catalog3))
        {
            match = depRegexp.Match(item.Catalog3);
        }
        // Group 1 is the named depCode group, which holds only letters, digits and hyphens, so "x
        // DEP:A-7 y" gives "A-7".
        if (match?.Success == true)
        {
            return match.Groups[1].Value.Replace("DEP:", string.Empty);
        }
        return "I";
    }

    /// <summary>
    /// Syncs the sold items with the service catalogue, posts a SALE receipt and stores the reply
    /// as the sale's signature; any failure ends as HardwareErrorException.
    /// </summary>
    public void SignSale(Sale sale, BindList<Payment> payments)
    {
        if (sale == null)
        {
            throw new ArgumentNullException("Не е подадена операция за фискализиране.");
        }

        // Without a license only totals below 10 can be signed, so 9.99 passes and 10.00 is
        // refused.
        if (this._license == null && sale.TotalPlusVAT >= 10)
        {
            throw new HardwareErrorException(new ErrorState("Кажите име и лиценз за драйвер", HardwareErrorSeverity.Error), null);
        }

        try
        {
            // Runs first so that items created on the service already have their code in Catalog3
            // when the receipt lines read it; a failed creation leaves that line's item code
            // empty.
            this.UpdateUnifiedItems(sale);

            Partner partner = Partner.Cache.GetById(sale.PartnerId);

            string paymentType = GetPaymentType(payments);

            // An unsaved sale (Id of zero or less) gets a newly created fiscal id; otherwise the
            // sale id is used, so sale 1543 is sent as "SALE1543".
            long fiscalId = sale.Id > 0 ? sale.Id : Operation.CreateNewFiscalSaleId("Operation");
            // CustomerPin falls back to an empty string and is always sent; CustomerName is set
            // only when the Bulstat is blank, and is otherwise null and left out of the JSON.
            SalesReceipt saleData = new SalesReceipt
            {
                TraderInvoiceNumber = "SALE" + fiscalId.ToString(CultureInfo.InvariantCulture),
                TotalAmount = sale.TotalPlusVAT,
                PaymentType = paymentType,
                SalesTypeCode = "01",
                ReceiptTypeCode = "SALE",
                SalesStatusCode = "Ok",
                SalesDate = sale.Date.ToString("yyyy-MM-dd"),
                Currency = "BGN",
                ExchangeRate = 1.00,
                CustomerPin = partner?.Bulstat ?? string.Empty,
                CustomerName = string.IsNullOrWhiteSpace(partner?.Bulstat) ? partner?.Name2 ?? string.Empty : null,
                SalesItems = sale.Details.Select(detail =>
                {
                    // An item missing from the cache still produces a line, with an empty item
                    // code.
                    var item = Item.Cache.GetById(detail.ItemId);
                    return new SalesItem
                    {
                        ItemCode = GetCatalog(item) ?? string.Empty,
                        Quantity = detail.Quantity,
                        PackageQuantity = 0,
                        UnitPrice = detail.OriginalPriceOutPlusVAT,
                        Amount = detail.TotalPlusVAT,
                        DiscountAmount = detail.DiscountValue,
                    };
                }).ToList(),
            };

            // Throws HardwareErrorException when the service refuses the receipt or sends no data,
            // so no signature is set in that case.
            Receipt response = this.SaveReceipt(saleData);
            // FiscalNumber keeps the fiscal id with no prefix; a later credit note prefixes it
            // with "SALE" again to refer back to this receipt. The verification code stays null
            // when the reply has no receipt number.
            sale.Signature = new SaleSignature
            {
                ReceiptId = sale.Id,
                FiscalDateTime = DateTime.Now,
                FiscalNumber = fiscalId.ToString(CultureInfo.InvariantCulture),
                FiscalTotal = sale.TotalPlusVAT,
                DeviceId = response.DeviceId,
                InternalInfo = response.InternalData,
                ReceiptInfo = response.Signature,
                ReceiptVerificationCode = response.ReceiptNumber?.ToString(CultureInfo.InvariantCulture),
                ReceiptVerificationQRCode = response.VerificationUrl,
            };
        }
        catch (HardwareErrorException)
        {
            // SaveReceipt's errors already carry their own message and logging, so only other
            // exceptions are wrapped below.
            throw;
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, "Проблем във връзката с фискалното устройство.", ErrorSeverity.Error);
            throw new HardwareErrorException("Проблем с драйвера на фискалното устройство. Моля, обърнете се към фирмата, която поддържа програмата.", HardwareErrorSeverity.Error, null);
        }
    }

    /// <summary>
    /// Returns and credit notes both go through the private overload, which sends the same REFUND
    /// receipt.
    /// </summary>
    public void SignReturn(Operation operation, Sale referenceSale, BindList<Payment> payments)
    {
        this.SignCreditNote(operation, referenceSale, payments, "CheckO");
    }

    public void SignCreditNote(Operation operation, Sale referenceSale, BindList<Payment> payments)
    {
        this.SignCreditNote(operation, referenceSale, payments, "CREDIT NOTE");
    }

    /// <summary>
    /// Posts a REFUND receipt for the operation, linked to the original sale's receipt number when
    /// a reference sale is given.
    /// </summary>
    private void SignCreditNote(Operation operation, Sale referenceSale, BindList<Payment> payments, string creditNoteType)
    {
        if (operation == null)
        {
            throw new ArgumentNullException("creditNote");
        }

        // Same license limit as SignSale: without a license only totals below 10 are signed.
        if (this._license == null && operation.TotalPlusVAT >= 10)
        {
            throw new HardwareErrorException(new ErrorState("Кажите име и лиценз за драйвер", HardwareErrorSeverity.Error), null);
        }

        try
        {
            // Details are loaded here because the receipt lines below are read from DetailsBase.
            operation.LoadDetails(false);

            // Stays an empty string when there is no reference sale; since it is not null,
            // traderOrgInvoiceNo is still sent, as "".
            string orgReceipt = string.Empty;
            if (referenceSale != null)
            {
                if (referenceSale.Signature != null)
                {
                    // Reuses the fiscal number from the original signature when there is one,
                    // falling back to the sale id, so both give the "SALE1543" form used by
                    // SignSale.
                    orgReceipt = "SALE" + (referenceSale.Signature.FiscalNumber ?? referenceSale.Id.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // За случаите, когато няма данни за оригиналната продажба
                    orgReceipt = "SALE" + referenceSale.Id.ToString(CultureInfo.InvariantCulture);
                }
            }

            Partner partner = Partner.Cache.GetById(operation.PartnerId);
            string paymentType = GetPaymentType(payments);

            // Unlike SignSale, no catalogue sync runs here, so each line's item code is whatever
            // Catalog3 already holds.
            long fiscalId = operation.Id > 0 ? operation.Id : Operation.CreateNewFiscalSaleId("Operation");
            SalesReceipt receiptData = new SalesReceipt
            {
                TraderInvoiceNumber = "REFUND" + fiscalId.ToString(CultureInfo.InvariantCulture),
                TraderOrgInvoiceNumber = orgReceipt,
                TotalAmount = operation.TotalPlusVAT,
                PaymentType = paymentType,
                SalesTypeCode = "01",
                ReceiptTypeCode = "REFUND",
                SalesStatusCode = "Ok",
                SalesDate = operation.Date.ToString("yyyy-MM-dd"),
                Currency = "BGN",
                ExchangeRate = 1.00,
                CustomerPin = partner?.Bulstat ?? string.Empty,
                CustomerName = string.IsNullOrWhiteSpace(partner?.Bulstat) ? partner?.Name2 ?? string.Empty : null,
                SalesItems = operation.DetailsBase.Select(detail =>
                {
                    var item = Item.Cache.GetById(detail.ItemId);
                    return new SalesItem
                    {
                        ItemCode = GetCatalog(item) ?? string.Empty,
                        Quantity = detail.Quantity,
                        PackageQuantity = 0,
                        UnitPrice = detail.OriginalPriceOutPlusVAT,
                        Amount = detail.TotalPlusVAT,
                        DiscountAmount = detail.DiscountValue,
                    };
                }).ToList(),
            };

            Receipt response = this.SaveReceipt(receiptData);

            // The receipt is sent in every case, but a signature is recorded only on operations
            // that implement ISignedOperation.
            if (operation is ISignedOperation signedOper)
            {
                signedOper.Signature = new SaleSignature()
                {
                    ReceiptId = operation.Id,
                    FiscalDateTime = DateTime.Now,
                    FiscalNumber = fiscalId.ToString(CultureInfo.InvariantCulture),
                    FiscalTotal = operation.TotalPlusVAT,
                    DeviceId = response.DeviceId,
                    InternalInfo = response.InternalData,
                    ReceiptInfo = response.Signature,
                    ReceiptVerificationCode = response.ReceiptNumber?.ToString(CultureInfo.InvariantCulture),
                    ReceiptVerificationQRCode = response.VerificationUrl,
                };
            }
        }
        catch (HardwareErrorException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, "Проблем във връзката с фискалното устройство.", ErrorSeverity.Error);
            throw new HardwareErrorException("Проблем с драйвера на фискалното устройство. Моля, обърнете се към фирмата, която поддържа програмата.", HardwareErrorSeverity.Error, null);
        }
    }

    public void SetHeaderLines(string line1, string line2, string line3)
    {
    }

    /// <summary>
    /// Always reports three empty lines.
    /// </summary>
    public void GetHeaderLines(out string line1, out string line2, out string line3)
    {
        line1 = string.Empty;
        line2 = string.Empty;
        line3 = string.Empty;
    }

    /// <summary>
    /// Pushes each sold item to the service catalogue, updating it when it already has a code and
    /// creating it otherwise; items missing from the cache are skipped.
    /// </summary>
    private void UpdateUnifiedItems(Sale sale)
    {
        // Only an Active sale adds its quantity to the stock sent: with availability 3 and
        // quantity 2 it sends 5, and in any other state it sends 3.
        bool useDiff = sale.State == OperationState.Active;
        foreach (SaleDetail d in sale.Details)
        {
            var item = Item.Cache.GetById(d.ItemId);
            if (item != null)
            {
                var catalog = GetCatalog(item);
                var diff = useDiff ? d.Quantity : 0.0d;
                if (catalog != null)
                {
                    this.UpdateUnifiedItem(catalog, d.ItemId, sale.LocationId, diff);
                }
                else
                {
                    this.AddUnifiedItem(item, sale.LocationId, diff);
                }
            }
        }
    }

    /// <summary>
    /// Creates the item on the service and, on success, stores the returned code in Catalog3 and
    /// commits it; every failure is logged and swallowed, so the sale goes on.
    /// </summary>
    private void AddUnifiedItem(Item item, long locationId, double diff)
    {
        // international tax groups
        const string vgIntsC = "C";
        const string vgIntsF = "F";
        const string vgIntsD = "D";
        const string vgIntsG = "G";
        const string vgIntsE = "E";
        // Keeps the item's VAT group code only if it is C, F, D, G or E; any other code, or a
        // missing group, is sent as F.
        string vatGroup = vgIntsF;
        var vg = VATGroup.Cache.GetById(item.VatGroupId);
        if (vg != null)
        {
            var vgc = vg.Code;
            if (vgc == vgIntsC || vgc == vgIntsF || vgc == vgIntsD || vgc == vgIntsG || vgc == vgIntsE)
            {
                vatGroup = vg.Code;
            }
        }
        // Stock never goes below zero: availability -4 with a quantity of 2 is sent as 0.
        var newItem = new ItemCreateRequest
        {
            Name2 = item.Name2,
            OrgCountryCode = "CAT",
            UnitPrice = item.RetailPrice,
            ItemTypeCode = "SERVICE",
            TaxCode = vatGroup,
            QtyUnitCode = GetItemUnitCode(item.MUnit),
            PkgUnitCode = "KG",
            ItemClassCode = GetDepCode(item),
            InitialStock = Math.Max(0d, Item.GetAvailability(item.Id, locationId) + diff),
        };

        try
        {
            var stringContent = new StringContent(JsonConvert.SerializeObject(newItem), System.Text.Encoding.UTF8, "application/json");
            var request = this.CreateHttpRequest(HttpMethod.Post, _apiUrl + "/api/unifieditems");
            request.Content = stringContent;
            Task<HttpResponseMessage> responseTask = _client.SendAsync(request);
            responseTask.Wait();

            HttpResponseMessage response = responseTask.Result;
            string contentString = response.Content.ReadAsStringAsync().Result;

            // A refused request is logged and the item keeps its old Catalog3, so the next sale
            // tries to create it again.
            if (!response.IsSuccessStatusCode)
            {
                ErrorHandling.LogError($"Проблем при обновяване на каталог {item.Name2}: {response.StatusCode}, {contentString}", ErrorSeverity.Error);
                return;
            }

            var unifiedResponse = JsonConvert.DeserializeObject<ItemCodeResponse>(contentString);

            // An empty or missing code in the reply leaves the item unchanged.
            if (string.IsNullOrEmpty(unifiedResponse?.Data?.ItemCode))
            {
                return;
            }

            // Записваме CAT
            item.Catalog3 = unifiedResponse.Data.ItemCode;
            item.CommitChanges();
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, $"Проблем при обновяване на каталог {item.Name2}", ErrorSeverity.Error);
        }
    }

    /// <summary>
    /// Sends the current name, price, tax group, unit, class and stock to the existing code with
    /// PUT; failures are logged only as warnings and never stop the sale.
    /// </summary>
    private void UpdateUnifiedItem(string itemCode, long itemId, long locationId, double diff)
    {
        try
        {
            // The item is fetched again by id; if it has left the cache, nothing is sent.
            Item item = Item.Cache.GetById(itemId);

            if (item == null)
            {
                return;
            }

            double stock = Math.Max(0d, Item.GetAvailability(itemId, locationId) + diff);

            // international tax groups
            const string vgIntsC = "C";
            const string vgIntsF = "F";
            const string vgIntsD = "D";
            const string vgIntsG = "G";
            const string vgIntsE = "E";
            string vatGroup = vgIntsF;
            var vg = VATGroup.Cache.GetById(item.VatGroupId);
            // A null group or code makes the comparison false, so F is kept as in AddUnifiedItem.
            if (vg?.Code?.IsIn(vgIntsC, vgIntsF, vgIntsD, vgIntsG, vgIntsE) == true)
            {
                vatGroup = vg.Code;
            }

            var newItem = new ItemUpdateRequest
            {
                Name3 = item.Name2,
                OrgCountryCode = "CAT",
                UnitPrice = item.RetailPrice,
                ItemTypeCode = "SERVICE",
                TaxCode = vatGroup,
                QtyUnitCode = GetItemUnitCode(item.MUnit),
                PkgUnitCode = "KG",
                ItemClassCode = GetDepCode(item),
                Stock = stock,
            };

            var stringContent = new StringContent(JsonConvert.SerializeObject(newItem), System.Text.Encoding.UTF8, "application/json");
            var request = this.CreateHttpRequest(HttpMethod.Put, _apiUrl + "/api/unifieditems/" + itemCode);
            request.Content = stringContent;
            Task<HttpResponseMessage> responseTask = _client.SendAsync(request);
            responseTask.Wait();

            HttpResponseMessage response = responseTask.Result;

            if (!response.IsSuccessStatusCode)
            {
                string contentString = response.Content.ReadAsStringAsync().Result;
                ErrorHandling.LogError($"Проблем при обновяване на каталог {itemCode}: {response.StatusCode}, {contentString}", ErrorSeverity.Warning);
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, $"Проблем при обновяване на каталог {itemCode}", ErrorSeverity.Warning);
        }
    }

    /// <summary>
    /// Maps a free-text unit of measure to a service unit code by its Cyrillic prefix, with GEN for
    /// blanks and unknown units.
    /// </summary>
    private static string GetItemUnitCode(string unit)
    {
        if (string.IsNullOrWhiteSpace(unit))
        {
            return "GEN";
        }

        // Trimmed and lowercased, so "Бр. " matches the "бр" prefix and gives PCS.
        string cmpUnit = unit.Trim().ToLowerInvariant();

        if (cmpUnit.StartsWith("бр") || cmpUnit.StartsWith("дет"))
        {
            return "PCS";
        }
        // "кл" must match exactly, while the other units match by prefix.
        if (cmpUnit.StartsWith("кг") || cmpUnit.StartsWith("кгр") || cmpUnit.StartsWith("кила") || cmpUnit == "кл")
        {
            return "KG";
        }
        // Words starting with "метрин" are excluded, so they fall through to GEN rather than MT.
        if (cmpUnit.StartsWith("метр") && !cmpUnit.StartsWith("метрин"))
        {
            return "MT";
        }
        if (cmpUnit.StartsWith("ампе") || cmpUnit.StartsWith("амп") || cmpUnit.StartsWith("цев"))
        {
            return "AMP";
        }
        return "GEN";
    }

    /// <summary>
    /// The receipt gets a single payment type, taken from the payment with the largest amount.
    /// </summary>
    private string GetPaymentType(BindList<Payment> payments)
    {
        if (payments == null || payments.Count == 0)
        {
            return "Cash";
        }

        // OrderByDescending is stable, so when amounts tie the first payment in the list wins;
        // cash 30 and card 70 give "Card".
        Payment topPayment = payments.OrderByDescending(payment => payment.Quantity).First();

        switch (topPayment.Type.BaseType)
        {
            case BasePaymentType.Cash:
                return "Cash";
            case BasePaymentType.Card:
                return "Card";
            case BasePaymentType.Check:
                return "CheckO";
            case BasePaymentType.Voucher:
                return "Voucher";
            case BasePaymentType.Transfer:
                return "Ok";
            default:
                return "Cash";
        }
    }

    /// <summary>
    /// Posts the receipt and returns the data part of the reply; every failure, whether a refused
    /// status or a reply with no data, becomes HardwareErrorException, which the signing methods
    /// rethrow unchanged.
    /// </summary>
    private Receipt SaveReceipt(SalesReceipt saleData)
    {
        var stringContent = new StringContent(JsonConvert.SerializeObject(saleData), System.Text.Encoding.UTF8, "application/json");

        HttpRequestMessage request = CreateHttpRequest(HttpMethod.Post, _apiUrl + "/api/receipts");
        request.Content = stringContent;
        Task<HttpResponseMessage> responseTask = _client.SendAsync(request);
        responseTask.Wait();

        HttpResponseMessage response = responseTask.Result;
        // The body is read before the status check because both the error path and the success
        // path need it.
        string contentString = response.Content.ReadAsStringAsync().Result;

        if (!response.IsSuccessStatusCode)
        {
            var messageText = contentString;
            try
            {
                // Uses the service's message when the error body parses and has one; a body that
                // does not parse is ignored, and the raw text is used instead.
                var responseFail = JsonConvert.DeserializeObject<ReceiptResponse>(contentString);
                if (!string.IsNullOrEmpty(responseFail?.Message))
                {
                    messageText = responseFail.Message;
                }
            }
            catch
            {
            }
            ErrorHandling.LogError($"Проблем при записване на документ: {response.StatusCode}, {contentString}", ErrorSeverity.Error);
            throw new HardwareErrorException(new ErrorState("Данните не са препоръчани. Обърнете се към разработчика.", HardwareErrorSeverity.Error), new Exception(messageText));
        }

        var responseSuccess = JsonConvert.DeserializeObject<ReceiptResponse>(contentString);
        // A successful status with no data still counts as a failure, so the signing methods never
        // get a null Receipt.
        if (responseSuccess?.Data == null)
        {
            ErrorHandling.LogError("Неуспешна транзакция" + contentString, ErrorSeverity.Error);
            throw new HardwareErrorException(new ErrorState("Данните не са препоръчани. Обърнете се към разработчика.", HardwareErrorSeverity.Error), new Exception(responseSuccess?.Message ?? "Грешка от Драйвера за Obrarix"));
        }

        return responseSuccess.Data;
    }

    /// <summary>
    /// Adds the Basic header to each request instead of to the shared client, so a reconnect with
    /// new credentials applies to the next request.
    /// </summary>
    private HttpRequestMessage CreateHttpRequest(HttpMethod method, string url)
    {
        return new HttpRequestMessage(method, url)
        {
            Headers = { Authorization = new AuthenticationHeaderValue("Basic", _authHeader) }
        };
    }

    /// <summary>
    /// Disposes this instance's client; the next Connect creates a new one.
    /// </summary>
    public override void Disconnect()
    {
        // Both the client and the credentials are cleared, so no request can be sent until Connect
        // runs again.
        _client?.Dispose();
        _client = null;
        _authHeader = null;
    }

    /// <summary>
    /// JSON body for creating a catalogue item; the Name2 property is sent as "name".
    /// </summary>
    private sealed class ItemCreateRequest
    {
        [JsonProperty("name")]
        public string Name2 { get; set; }

        [JsonProperty("orgCountryCode")]
        public string OrgCountryCode { get; set; }

        [JsonProperty("unitPrice")]
        public double UnitPrice { get; set; }

        [JsonProperty("itemTypeCode")]
        public string ItemTypeCode { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("qtyUnitCode")]
        public string QtyUnitCode { get; set; }

        [JsonProperty("pkgUnitCode")]
        public string PkgUnitCode { get; set; }

        [JsonProperty("itemClassCode")]
        public string ItemClassCode { get; set; }

        [JsonProperty("initialStock")]
        public double InitialStock { get; set; }
    }

    /// <summary>
    /// One receipt line; the item code is empty when the item has no stored catalogue code.
    /// </summary>
    private sealed class SalesItem
    {
        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }

        [JsonProperty("qty")]
        public double Quantity { get; set; }

        [JsonProperty("pkg")]
        public double PackageQuantity { get; set; }

        [JsonProperty("unitPrice")]
        public double UnitPrice { get; set; }

        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("discountAmount")]
        public double DiscountAmount { get; set; }
    }

    private sealed class ItemCodeData
    {
        [JsonProperty("itemCode")]
        public string ItemCode { get; set; }
    }

    /// <summary>
    /// Reply envelope for receipts: status, message and data, where data is null when the service
    /// gives no receipt.
    /// </summary>
    private sealed class ReceiptResponse
    {
        [JsonProperty("status")]
        public int Status2 { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public Receipt Data { get; set; }
    }

    /// <summary>
    /// Reply envelope for item creation, whose data holds the new item code.
    /// </summary>
    private sealed class ItemCodeResponse
    {
        [JsonProperty("status")]
        public int Status3 { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public ItemCodeData Data { get; set; }
    }

    /// <summary>
    /// Receipt data returned by the service, copied field by field into a SaleSignature; the
    /// nullable numbers stay null when the service leaves them out.
    /// </summary>
    private sealed class Receipt
    {
        [JsonProperty("invoiceNo")]
        public long? InvoiceNumber { get; set; }

        [JsonProperty("traderInvoiceNo")]
        public string TraderInvoiceNumber { get; set; }

        [JsonProperty("totalAmount")]
        public double TotalAmount { get; set; }

        [JsonProperty("totalTaxableAmount")]
        public double TotalTaxableAmount { get; set; }

        [JsonProperty("totalTaxAmount")]
        public double TotalTaxAmount { get; set; }

        [JsonProperty("internalData")]
        public string InternalData { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        /// <summary>
        /// Mapped from the service's "scdcId" field and stored as the signature's DeviceId.
        /// </summary>
        [JsonProperty("scdcId")]
        public string DeviceId { get; set; }

        [JsonProperty("scuReceiptDate")]
        public string ReceiptDate { get; set; }

        [JsonProperty("scuReceiptNo")]
        public long? ReceiptNumber { get; set; }

        [JsonProperty("invoiceVerificationUrl")]
        public string VerificationUrl { get; set; }
    }

    /// <summary>
    /// JSON body for a sale or refund receipt; the three fields marked to ignore nulls are left out
    /// of the JSON when null.
    /// </summary>
    private sealed class SalesReceipt
    {
        [JsonProperty("traderInvoiceNo")]
        public string TraderInvoiceNumber { get; set; }

        /// <summary>
        /// Null on sales, so it is left out; refunds always set it, to an empty string when there
        /// is no original sale.
        /// </summary>
        [JsonProperty("traderOrgInvoiceNo", NullValueHandling = NullValueHandling.Ignore)]
        public string TraderOrgInvoiceNumber { get; set; }

        [JsonProperty("totalAmount")]
        public double TotalAmount { get; set; }

        [JsonProperty("paymentType")]
        public string PaymentType { get; set; }

        [JsonProperty("salesTypeCode")]
        public string SalesTypeCode { get; set; }

        [JsonProperty("receiptTypeCode")]
        public string ReceiptTypeCode { get; set; }

        [JsonProperty("salesStatusCode")]
        public string SalesStatusCode { get; set; }

        [JsonProperty("salesDate")]
        public string SalesDate { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("exchangeRate")]
        public double ExchangeRate { get; set; }

        [JsonProperty("salesItems")]
        public List<SalesItem> SalesItems { get; set; }

        /// <summary>
        /// Never null as set by the signing methods, so it is always sent, possibly as an empty
        /// string.
        /// </summary>
        [JsonProperty("customerPin", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerPin { get; set; }

        [JsonProperty("customerName", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerName { get; set; }
    }

    /// <summary>
    /// JSON body for updating a catalogue item; like the create body it sends the name as "name",
    /// and it sends current stock where the create body sends initial stock.
    /// </summary>
    private sealed class ItemUpdateRequest
    {
        [JsonProperty("name")]
        public string Name3 { get; set; }

        [JsonProperty("orgCountryCode")]
        public string OrgCountryCode { get; set; }

        [JsonProperty("unitPrice")]
        public double UnitPrice { get; set; }

        [JsonProperty("itemTypeCode")]
        public string ItemTypeCode { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("qtyUnitCode")]
        public string QtyUnitCode { get; set; }

        [JsonProperty("pkgUnitCode")]
        public string PkgUnitCode { get; set; }

        [JsonProperty("itemClassCode")]
        public string ItemClassCode { get; set; }

        [JsonProperty("stock")]
        public double Stock { get; set; }
    }
}
