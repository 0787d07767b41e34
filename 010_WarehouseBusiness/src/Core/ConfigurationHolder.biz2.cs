namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		/// <summary>The address of the revenue service's waybill web service.</summary>
		[ConfigurationMember ("https://services.rs.ge/WayBillService/WayBillService.asmx")]
		public string RsGeServiceUrl { get; set; }

		[ConfigurationMember ("", DbKey = "RetailPriceGroupName")]
		public string RetailPriceGroupName { get; set; }

		[ConfigurationMember ("", DbKey = "WholesalePriceGroupName")]
		public string WholesalePriceGroupName { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup1Name")]
		public string PriceGroup1Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup2Name")]
		public string PriceGroup2Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup3Name")]
		public string PriceGroup3Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup4Name")]
		public string PriceGroup4Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup5Name")]
		public string PriceGroup5Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup6Name")]
		public string PriceGroup6Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup7Name")]
		public string PriceGroup7Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup8Name")]
		public string PriceGroup8Name { get; set; }
	}
}
