/*
 * Carries aggregated sales for one article over a period, serialized by Newtonsoft.Json under the
 * camelCase names fixed by each JsonProperty attribute, so renaming a C# property leaves the JSON
 * unchanged. The class only stores values: nothing checks that quantities are non-negative or that
 * the end date follows the start date.
 */
using Newtonsoft.Json;
using Warehouse.Data;

namespace Warehouse.Sync.Common.MetroMars
{
	public class MetroMarsAggregatedSaleEvent
	{
		private string _ean;
		private string _articleNumber;
		private string _articleDescription;
		private string _categoryName;
		/// <summary>
		/// Start and end dates stay strings; their format is whatever the code filling them
		/// produces, and nothing here parses them.
		/// </summary>
		private string _startDate;
		private string _endDate;
		/// <summary>
		/// Quantity and amounts are doubles, unlike the decimal amounts of the category and
		/// payment-type events, so fractional values may carry binary rounding.
		/// </summary>
		private double _totalQuantity;
		private double _totalValue;
		private double _totalDiscountValue;
		private string _sourceProductId;
		private string _metroCategoryName;
		private string _categoryId;
		private string _metroCategoryId;

		[JsonProperty("ean")]
		public string Ean
		{
			get => _ean;
			set => _ean = value;
		}

		[JsonProperty("articleNumber")]
		public string ArticleNumber
		{
			get => _articleNumber;
			set => _articleNumber = value;
		}

		[JsonProperty("articleDescription")]
		public string ArticleDescription
		{
			get => _articleDescription;
			set => _articleDescription = value;
		}

		[JsonProperty("categoryName")]
		public string CategoryName
		{
			get => _categoryName;
			set => _categoryName = value;
		}

		[JsonProperty("startDate")]
		public string StartDate
		{
			get => _startDate;
			set => _startDate = value;
		}

		[JsonProperty("endDate")]
		public string EndDate
		{
			get => _endDate;
			set => _endDate = value;
		}

		[JsonProperty("totalQuantity")]
		public double TotalQuantity
		{
			get => _totalQuantity;
			set => _totalQuantity = value;
		}

		[JsonProperty("totalValue")]
		public double TotalValue
		{
			get => _totalValue;
			set => _totalValue = value;
		}

		[JsonProperty("totalDiscountValue")]
		public double TotalDiscountValue
		{
			get => _totalDiscountValue;
			set => _totalDiscountValue = value;
		}

		[JsonProperty("sourceProductId")]
		public string SourceProductId
		{
			get => _sourceProductId;
			set => _sourceProductId = value;
		}

		[JsonProperty("metroCategoryName")]
		public string MetroCategoryName
		{
			get => _metroCategoryName;
			set => _metroCategoryName = value;
		}

		[JsonProperty("categoryId")]
		public string CategoryId
		{
			get => _categoryId;
			set => _categoryId = value;
		}

		[JsonProperty("metroCategoryId")]
		public string MetroCategoryId
		{
			get => _metroCategoryId;
			set => _metroCategoryId = value;
		}
	}
}
