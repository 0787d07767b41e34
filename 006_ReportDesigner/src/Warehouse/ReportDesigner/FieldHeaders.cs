/*
 * Holds a custom on-screen caption and a custom export caption for a report column. Each getter
 * returns the supplied default when its caption is null, empty or whitespace.
 */
namespace Warehouse.ReportDesigner
{
	public class FieldHeaders
	{
		private string customHeaderCaption;
		private string customExportHeaderCaption;

		public FieldHeaders()
		{
		}

		public string CustomHeaderCaption
		{
			get { return customHeaderCaption; }
			set { customHeaderCaption = value; }
		}

		public string CustomExportHeaderCaption
		{
			get { return customExportHeaderCaption; }
			set { customExportHeaderCaption = value; }
		}

		public string GetHeaderCaption(string defaultValue)
		{
			// For example, a caption of "  " with the default "Qty" returns "Qty".
			if (string.IsNullOrWhiteSpace(CustomHeaderCaption))
				return defaultValue;

			return CustomHeaderCaption;
		}

		public string GetExportHeaderCaption(string defaultValue)
		{
			if (string.IsNullOrWhiteSpace(CustomExportHeaderCaption))
				return defaultValue;

			return CustomExportHeaderCaption;
		}
	}
}
