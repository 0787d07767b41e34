using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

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
using Warehouse.Hardware.Drivers;

//fiscal signing service
[Extension("/Warehouse/Business/Drivers")]
internal sealed class OnlineFiscalDriver : DriverBase<EmptyDeviceConnector>, IAddinDriver, ISalesDataController, ILicenseConsumer
{
	private string ip;
	private int port;

	private License license = null;

	private HashSet<DeviceCommands> supportedCommands;

	/// <summary>
	/// Each instance of this driver has its own client. Disconnect disposes it and sets it to null,
	/// and Connect creates a new one.
	/// </summary>
	private HttpClient httpClient = new HttpClient();
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if(this.supportedCommands == null) {
				this.supportedCommands = new HashSet<DeviceCommands> {
					DeviceCommands.SetFDMSData
				};
			}

			return this.supportedCommands;
		}
	}

	public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] { new DeviceInfo("USB", TranslationKeys.DEVICE_OBRARIX_NAME) };
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var res = new SerializableDictionary<string, object>();
		res.Add(ConnectParameters.IPAddress, true);
		res.Add(ConnectParameters.Port, TranslationKeys.DEVICE_OBRARIX_NAME);
		res.Add(ConnectParameters.CheckCommection, true);
		res.Add(ConnectParameters.NetworkConnectionTimeout, 8084);
		res.Add(ConnectParameters.FiscalPrintLogo, true);
		res.Add(ConnectParameters.FiscalOpenNonFiscalReceiptAfterFiscal, true);

		return res;
	}

	public override void Initialize()
	{
		Reinit();
		BusinessDomain.RegisterLicenseConsumer(this);
		PingToTestConnection();
	}

	public string Name
	{
		get { return TranslationKeys.DEVICE_OBRARIX_NAME; }
	}

	public string Description
	{
		get { return Translator.GetString(TranslationKeys.DEVICE_OBRARIX_DESCRIPTION); }
	}

	public string LicenseType
	{
		get { return Translator.GetString(TranslationKeys.DEVEVICE_OBRARIX_FDMS_LICENSE_DESCRIPTION, TranslationKeys.DEVEVICE_OBRARIX_FDMS_LICENSE_FORMATED_DESCRIPTION); }
	}

	public LicenseConsumerStatus Status
	{
		// The status follows whether Reinit found a device licence.
		get
		{
			if(license != null)
				return LicenseConsumerStatus.Valid;
			else
				return LicenseConsumerStatus.Invalid;
		}
	}

	public void Reinit()
	{
		license = new LicenseManager ().FindActiveLicense (false);
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if(httpClient == null)
			httpClient = new HttpClient();

		ip = (string)parameters[ConnectParameters.IPAddress];

		// An address given without a scheme gets "http:" in front, and a trailing slash is
		// trimmed. The URLs below append ":port/..." straight after it.
		if(!ip.StartsWith("https:") && !ip.StartsWith("http:"))
			ip = "http:" + ip;

		if(ip.EndsWith("/"))
			ip = ip.TrimEnd('/');

		port = (int)parameters[ConnectParameters.Port];

		// Connect calls Initialize, which reloads the licence and pings the service. A failed ping
		// throws before base.Connect is reached, so the driver does not count as connected.
		Initialize();
		base.Connect(parameters);
	}

	private void PingToTestConnection()
	{
		// Every failure, including a non-success status, ends as the same cannot-connect error;
		// the details go to the log only.
		try {
			var task = httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, string.Format("{0}:{1}/vdfc/api/v1/ping", ip, port)));
			task.Wait();
			HttpResponseMessage response = task.Result;

			if(!response.IsSuccessStatusCode) {
				var resString = response.Content.ReadAsStringAsync().Result;
				ErrorHandling.LogError(string.Format("Ping Obrarix device failed with error code {0} and error message {1}", response.StatusCode, resString), ErrorSeverity.Error);
				throw new HardwareErrorException(TranslationKeys.ERROR_CANNOT_CONNECT_TO_DEVICE, HardwareErrorSeverity.Error);
			}
		} catch(Exception ex) {
			ErrorHandling.LogException(ex, "Cannot connect to Obrarix device", ErrorSeverity.Error);
			throw new HardwareErrorException(TranslationKeys.ERROR_CANNOT_CONNECT_TO_DEVICE, HardwareErrorSeverity.Error);
		}
	}

	#region ISaleSignController

	public void SignSale(Sale sale, BindList<Payment> payments)
	{
		if(sale == null) {
			throw new ArgumentNullException("sale");
		}

		// Sales below 10, VAT included, can be signed without a licence; from 10 upward a licence
		// must have been loaded by Reinit.
		if(license == null && sale.TotalPlusVAT >= 10) {
			throw new HardwareErrorException(new ErrorState(TranslationKeys.ERROR_OBRARIX_FDMS_REQURES_LICENSE, HardwareErrorSeverity.Error), null);
		}

		try {
			Regex regex = new Regex("\\b\\d{8}\\b");
			// A sale not yet saved (Id 0 or less) gets a fresh fiscal id, so the request always
			// carries an invoice number.
			var operationID = sale.Id > 0 ? sale.Id : Operation.CreateNewFiscalSaleId("FDMS");
			InvoiceRequest data = new InvoiceRequest {
				InvoiceDate = sale.Date.ToString("yyyy-MM-dd HH:mm:ss"),
				InvoiceNumber = operationID.ToString(CultureInfo.InvariantCulture),
				InvoicePin = CompanyRecord.Default.Bulstat,
				CustomerPin = Partner.Cache.GetById(sale.PartnerId)?.Bulstat ?? string.Empty,
				GrandTotal = sale.TotalPlusVAT.ToString("0.000", CultureInfo.InvariantCulture),
				NetSubtotal = (sale.TotalPlusVAT - sale.VAT).ToString("0.000", CultureInfo.InvariantCulture),
				TaxTotal = sale.VAT.ToString("0.000", CultureInfo.InvariantCulture),
				NetDiscountTotal = "0.000",
				Currency = "BGN",
				Items = sale.Details.Select(x =>
				{
					var item = Item.Cache.GetById(x.ItemId);
					string hscode = string.Empty;
					// A commodity code is used only if it contains a whole 8-digit number.
					// Otherwise the three catalog fields are searched in order, and the first
					// match is kept.
					if(!string.IsNullOrWhiteSpace(item?.CommodityCode) && regex.IsMatch(item.CommodityCode)) {
						hscode = item.CommodityCode.Trim();
					} else {
						Match match = null;
						if(!string.IsNullOrWhiteSpace(item?.Catalog))
							match = regex.Match(item.Catalog);
						if(match?.Success != true) { if(!string.IsNullOrWhiteSpace(item?.Catalog2)) match = regex.Match(item.Catalog2); }
						if(match?.Success != true) { if(!string.IsNullOrWhiteSpace(item?.Catalog3)) match = regex.Match(item.Catalog3); }

						if(match?.Success == true) {
							hscode = match.Value;
						}
					}

					return new InvoiceItem {
						ItemName = x.ItemName,
						HsCode = hscode,
						NetPrice = x.PriceOutWithoutVAT.ToString("0.000", CultureInfo.InvariantCulture),
						GrossPrice = x.PriceOutPlusVAT.ToString("0.000", CultureInfo.InvariantCulture),
						Quantity = x.Quantity.ToString("0.0000", CultureInfo.InvariantCulture)
					};
				}).ToList()
			};

			var rr = CallApi(data);

			sale.Signature = new OperationSignature {
				ReceiptId = sale.Id,
				FiscalDateTime = DateTime.Now,
				FiscalNumber = rr.InvoiceNumber,
				FiscalTotal = sale.TotalPlusVAT,
				DeviceId = rr.DeviceSerialNumber,
				ReceiptVerificationCode = rr.DeviceInvoiceNumber,
				ReceiptVerificationQRCode = rr.VerifyUrl
			};

		} catch(HardwareErrorException) {
			throw;
		} catch(Exception ex) {
			ErrorHandling.LogException(ex, "Cannot connect to Obrarix device", ErrorSeverity.Error);
			throw new HardwareErrorException(TranslationKeys.ERROR_CANNOT_CONNECT_TO_DEVICE, HardwareErrorSeverity.Error);
		}

	}

	/// <summary>
	/// Returns, credit notes and header lines are not sent to this service, so these members do
	/// nothing.
	/// </summary>
	public void SignReturn(Operation devOperation, Sale invoice, BindList<Payment> payments) { return; }

	public void SignCreditNote(Operation devOperation, Sale invoice, BindList<Payment> payments) { return; }

	public void SetHeaderLines(string header1, string header2, string header3) { return; }

	public void GetHeaderLines(out string headerLine1, out string headerLine2, out string headerLine3)
	{
		headerLine1 = string.Empty;
		headerLine2 = string.Empty;
		headerLine3 = string.Empty;
	}
	#endregion ISaleSignController

	#region Obrarix Communication
	private sealed class InvoiceItem
	{
		[JsonProperty("name")]
		public string ItemName { set; get; }
		[JsonProperty("hscode")]
		public String HsCode { set; get; }
		[JsonProperty("net_price")]
		public String NetPrice { set; get; }
		[JsonProperty("brut_price")]
		public String GrossPrice { set; get; }
		[JsonProperty("quantity")]
		public String Quantity { set; get; }
	}

	private sealed class InvoiceRequest
	{
		[JsonProperty("invoice_date")]
		public string InvoiceDate { set; get; }
		[JsonProperty("invoice_number")]
		public string InvoiceNumber { set; get; }
		[JsonProperty("invoice_pin")]
		public string InvoicePin { set; get; }
		[JsonProperty("customer_pin")]
		public string CustomerPin { set; get; }
		[JsonProperty("customer_exid")]
		public string CustomerExternalId { set; get; }
		[JsonProperty("grand_total")]
		public string GrandTotal { set; get; }
		[JsonProperty("net_subtotal")]
		public string NetSubtotal { set; get; }
		[JsonProperty("tax_total")]
		public string TaxTotal { set; get; }
		[JsonProperty("net_discount_total")]
		public string NetDiscountTotal { set; get; }
		[JsonProperty("sel_currency")]
		public string Currency { set; get; }
		[JsonProperty("rel_doc_number")]
		public string RelatedDocumentNumber { set; get; }
		[JsonProperty("items_array")]
		public List<InvoiceItem> Items { set; get; }
	}

	private sealed class SignatureResponse
	{
		[JsonProperty("invoice_number")]
		public string InvoiceNumber { set; get; }
		[JsonProperty("cu_serial_number")]
		public string DeviceSerialNumber { set; get; }
		[JsonProperty("cu_invoice_number")]
		public string DeviceInvoiceNumber { set; get; }
		[JsonProperty("verify_url")]
		public string VerifyUrl { set; get; }
		[JsonProperty("description")]
		public string Description2 { set; get; }
	}
	private sealed class ErrorResponse
	{
		[JsonProperty("error_status")]
		public string ErrorStatus { set; get; }
	}

	private SignatureResponse CallApi(InvoiceRequest payload)
	{
		StringContent content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

		// Which endpoint is called depends on the VATIncluded setting, so the same request body is
		// sent to pin-on or pin-off.
		var serviceUrl = BusinessDomain.AppConfiguration.VATIncluded ?
			string.Format("{0}:{1}/vdfc/api/v1/sale-rcp/pin-on", this.ip, this.port) :
			string.Format("{0}:{1}/vdfc/api/v1/sale-rcp/pin-off", this.ip, this.port);

		HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, serviceUrl);

		// With sync mode the signed result comes back in this same response, and the code below
		// reads the receipt numbers from it directly.
		message.Headers.Add("X-Submit-Mode", "sync");
		message.Content = content;

		// The call blocks until the HTTP reply arrives; both Wait and Result rethrow transport
		// failures, and SignSale wraps those.
		var task = httpClient.SendAsync(message);
		task.Wait();
		HttpResponseMessage response = task.Result;
		var resString = response.Content.ReadAsStringAsync().Result;

		if(!response.IsSuccessStatusCode) {
			var error = JsonConvert.DeserializeObject<ErrorResponse>(resString);
			if(error != null) {
				ErrorHandling.LogError(string.Format("Calling a Obrarix api failed with error code {0} and error message {1}", response.StatusCode, error.ErrorStatus), ErrorSeverity.Error);
			}

			// When the service sends an error_status, that text becomes the exception message.
			// Without one, the generic connection error is used instead.
			throw new HardwareErrorException(error?.ErrorStatus ?? TranslationKeys.ERROR_CANNOT_CONNECT_TO_DEVICE, HardwareErrorSeverity.Error);
		}

		return JsonConvert.DeserializeObject<SignatureResponse>(resString);
	}
	#endregion Obrarix Communication

	public override void Disconnect()
	{
		httpClient?.Dispose();
		httpClient = null;
	}
}
