/*
 * A report that can carry chart image bytes and a custom form name, and uses the default chart
 * form name when no custom name is set. When picture bytes are present, it exposes them as a
 * single PNG attachment under PictureKey, the file name that the chart form's Picture element
 * reads.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Component.Documenting;
using Warehouse.Data;

namespace Warehouse.Presentation.Visualization
{
	public class ChartReport : Report, IFormAttachmentsSource
	{
		public const string DefaultFormName = "ChartReport";
		public const string PictureKey = "chart.png";

		public string CustomFormName { get; set; }
		public byte[] PictureData { get; set; }

		public override string FormName {
			get {
				if (!string.IsNullOrEmpty (CustomFormName))
					return CustomFormName;
				return DefaultFormName;
			}
		}

		public IEnumerable<FormAttachment> GetFormAttachments ()
		{
			// Null or empty picture data yields no attachments at all.
			if (PictureData != null && PictureData.Length > 0)
				yield return new FormAttachment { Key = PictureKey, Data = PictureData, Format = "png" };
		}
	}
}
