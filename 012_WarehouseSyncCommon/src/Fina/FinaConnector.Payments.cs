using System;
using System.Net.Http;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common.Fina.Models;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina
{
  /// <summary>The payments of the connector: the sale's payments, each
  /// posted against the sale document FINA gave its id to.</summary>
  public partial class FinaConnector
  {
    /// <summary>Posts each payment of the sale for the document; false at the first one refused.</summary>
    public bool SendPayments(Sale sale, int finaDocumentId)
    {
      string token = GetToken();
      if (string.IsNullOrEmpty(token))
        return false;

      _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
      int customerId = sale.PartnerId > 0 ? GetOrCreateCustomer(Partner.Cache.GetById(sale.PartnerId)) : 0;

      foreach (Payment payment in sale.Payments)
      {
        BasePaymentType baseType = PaymentType.Cache.GetById(payment.TypeId)?.BaseType ?? BasePaymentType.CashPayment;
        string requestData = JsonConvert.SerializeObject(new FinaPaymentRequest
        {
          Date = sale.Date,
          NumberPrefix = string.Empty,
          Number = sale.Id,
          Purpose = sale.Note ?? string.Empty,
          Amount = Convert.ToDecimal(payment.Quantity),
          Currency = "BGN",
          Rate = 1.0M,
          StoreId = GetStoreId(sale.LocationId),
          UserId = GetUserId(),
          CustomerId = customerId,
          PaymentType = GetFinaPaymentType(baseType),
          PaymentTypeId = GetPaymentTerminalId(payment.TypeId, baseType),
          ReferenceId = finaDocumentId,
          MakeEntry = true
        }, new JsonSerializerSettings() { DateFormatString = "dd.MM.yyyy", DateTimeZoneHandling = DateTimeZoneHandling.Utc });
        string url = _apiUrl + "/api/fina_connection/v1/payments";

        LogApiRequest("POST", url, requestData);

        var response = _httpClient.PostAsync(url, new StringContent(requestData, Encoding.UTF8, "application/json")).Result;
        FinaApiResponse result = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<FinaApiResponse>(response.Content.ReadAsStringAsync().Result) : null;
        if (result == null || !string.IsNullOrEmpty(result.Error))
        {
          ErrorHandling.LogApplicationLogAndError($"Sync payment failed - HTTP {response.StatusCode} \r\nRequest data: {requestData}\r\n{result?.Error}", ErrorSeverity.Standard);
          return false;
        }
      }

      return true;
    }
  }
}
