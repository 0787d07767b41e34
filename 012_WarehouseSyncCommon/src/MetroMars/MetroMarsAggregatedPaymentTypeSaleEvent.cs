/*
 * Carries one payment type's aggregated sales as JSON under the camelCase names set by
 * JsonProperty; the amount is a decimal, and the id and sale date are unparsed strings.
 */
using Newtonsoft.Json;
using Warehouse.Data;

namespace Warehouse.Sync.Common.MetroMars
{
	public class MetroMarsAggregatedPaymentTypeSaleEvent
	{
		private string _paymentId;
		private decimal _paymentValueGsp;
		private string _saleDate;

		[JsonProperty("paymentId")]
		public string PaymentId
		{
			get => _paymentId;
			set => _paymentId = value;
		}

		[JsonProperty("paymentValueGsp")]
		public decimal PaymentValueGsp
		{
			get => _paymentValueGsp;
			set => _paymentValueGsp = value;
		}

		[JsonProperty("saleDate")]
		public string SaleDate
		{
			get => _saleDate;
			set => _saleDate = value;
		}
	}
}
