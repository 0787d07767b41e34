namespace Warehouse.Business
{
	/// <summary>Texts that several exchangers show.</summary>
	public static class CoreTranslations
	{
		/// <summary>The warning after an unlicensed export wrote its limited count; {0} is the product's name.</summary>
		public static string LicenseLimitationWarning => Translator.GetString ("Data exchanger has exported a limited number of entities from the requested set.\r\n\r\nYou are working with the limited, trial version of {0}.");
	}
}
