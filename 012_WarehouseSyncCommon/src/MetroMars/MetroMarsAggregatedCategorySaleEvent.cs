/*
 * Carries one category's aggregated sales for Newtonsoft.Json, whose JsonProperty attributes fix
 * the camelCase names in the JSON whatever the C# property names are. The properties are plain and
 * unvalidated; the sale date and all ids travel as strings, and the amount as a decimal.
 */
using Newtonsoft.Json;
using Warehouse.Data;

namespace Warehouse.Sync.Common.MetroMars
{
	public class MetroMarsAggregatedCategorySaleEvent
	{
		private string _categoryName;
		private string _categoryCode;
		private decimal _categoryValue;
		private string _saleDate;
		private string _categoryId;
		private string _metroCategoryId;

		[JsonProperty("categoryName")]
		public string CategoryName
		{
			get => _categoryName;
			set => _categoryName = value;
		}

		[JsonProperty("categoryCode")]
		public string CategoryCode
		{
			get => _categoryCode;
			set => _categoryCode = value;
		}

		[JsonProperty("categoryValue")]
		public decimal CategoryValue
		{
			get => _categoryValue;
			set => _categoryValue = value;
		}

		[JsonProperty("saleDate")]
		public string SaleDate
		{
			get => _saleDate;
			set => _saleDate = value;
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
