/*
 * Builds the print form layout for chart reports and registers it as an add-on form. The layout
 * has a page header with the report date and name, the chart picture, the "reportDetails" table,
 * and a footer with the product id and page numbers. Register adds one instance per form name to
 * the shared add-on form registry. The sample document is a ChartReport whose custom name stays
 * null for the default name, so its FormName resolves back to the form it was made for.
 */
using System.Xml.Linq;
using Warehouse.Business.Documenting;
using Warehouse.Component.Documenting;

namespace Warehouse.Presentation.Visualization
{
	public class ChartReportForm : CustomFormProvider
	{
		private readonly string formName;

		public const string DefaultFormName = ChartReport.DefaultFormName;
		/// <summary>
		/// Fixed height of the picture element, appended to its style string.
		/// </summary>
		public const int PictureHeight = 360;
		public const double PictureRatio = 1.7416666666666667;
		
		/// <summary>
		/// Private, so instances come only from Register, one for each form name.
		/// </summary>
		private ChartReportForm (string formName)
		{
			this.formName = formName;
		}

		public static void Register (string formName = DefaultFormName)
		{
			// The first registration of a name wins, so repeated calls with the same name do
			// nothing.
			if (Component.ComponentHelper.AddonForms.ContainsKey (formName))
				return;
			Component.ComponentHelper.AddonForms[formName] = new ChartReportForm (formName);
		}

		protected override DocumentBase CreateSampleDocument ()
		{
			// Only non-default names are kept as custom names; a null custom name already makes
			// FormName return DefaultFormName.
			return new ChartReport { CustomFormName = formName == DefaultFormName ? null : formName };
		}

		public override XElement GetFormRoot ()
		{
			// The Picture element's fileName is ChartReport.PictureKey, the same key that
			// GetFormAttachments gives the chart image, so the image bytes are found by that
			// shared key.
			var document = new XElement ("Form", new XAttribute ("formName", formName),
			                             
				new XElement ("Section", new XAttribute ("type", "PageHeader"),
					new XElement ("HBox", new XAttribute ("style", "width:100%;height:50"),
						new XElement ("TextBox", new XAttribute ("sourceFormat", "dateFormat"),
						              new XAttribute ("sourceField", "reportDate"),
						              new XAttribute ("font", "size:10"),
						              new XAttribute ("style", "valign:center;height:100%;hfill:true")),
						new XElement ("TextBox", new XAttribute ("sourceField", "reportName"),
						              new XAttribute ("font", "size:14"),
						              new XAttribute ("style", "valign:center;halign:center;width:100%;height:100%")),
						new XElement ("HBox", new XAttribute ("style", "width:80"))
					)),

				new XElement ("Section", new XAttribute ("style", "vpadding:10"),
					new XElement ("Picture", new XAttribute ("fileName", ChartReport.PictureKey),
					              new XAttribute ("sizeMode", "Stretch"),
					              new XAttribute ("style", "width:100%;height:" + PictureHeight))),
				
				new XElement ("Section",
					new XElement ("Table", new XAttribute ("sourceTable", "reportDetails"),
					              new XAttribute ("style", "width:100%"))),

				new XElement ("Section", new XAttribute ("type", "PageFooter"),
					new XElement ("HBox", new XAttribute ("style", "width:100%;height:50"),
						new XElement ("TextBox", new XAttribute ("sourceField", "productId"),
						              new XAttribute ("font", "size:8;italic:true"),
						              new XAttribute ("style", "valign:center;halign:left;width:100%;height:100%")),
						new XElement ("HBox", new XAttribute ("style", "valign:center;hpadding:10;hfill:true;height:100%;halign:right"),
							new XElement ("TextBox", new XAttribute ("sourceFormat", "currentPageFormat"),
							              new XAttribute ("sourceField", "%CurrentPage%"),
							              new XAttribute ("font", "size:8")),
							new XElement ("TextBox", new XAttribute ("sourceFormat", "totalPagesFormat"),
							              new XAttribute ("sourceField", "%TotalPages%"),
							              new XAttribute ("font", "size:8"),
							              new XAttribute ("style", "hpadding:2"))
						))));
			return document;
		}
	}
}
