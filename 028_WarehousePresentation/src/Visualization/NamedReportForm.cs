using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Documenting;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// The standard report form, rendered under its own name so a different template can be
	/// assigned to it.
	/// </summary>
	public class NamedReportForm : CustomFormProvider
	{
		private readonly string formName;

		private NamedReportForm(string formName)
		{
			this.formName = formName;
		}

		/// <summary>
		/// Registers a form whose name has no registered form yet.
		/// </summary>
		public static void Register(string formName)
		{
			// An existing entry is never replaced, so a form registered under this name by other
			// code keeps its own provider.
			if(string.IsNullOrEmpty(formName) || ComponentHelper.AddonForms.ContainsKey(formName)) return;
			ComponentHelper.AddonForms[formName] = new NamedReportForm(formName);
		}

		protected override DocumentBase CreateSampleDocument()
		{
			return new NamedFormReport(this.formName);
		}

		public override XElement GetFormRoot()
		{
			var root = BusinessHelper.LoadXML(typeof(Form).Assembly, "Warehouse.Component.Printing.Report.xml")?.Root;
			// Stamps the name on the template root so the template is tied to this named form, not
			// the standard report.
			root?.SetAttributeValue("formName", this.formName);
			return root;
		}
	}

	/// <summary>
	/// A report document exposing a name that its template is assigned to
	/// </summary>
	public class NamedFormReport: Report
	{
		private readonly string formName;

		public NamedFormReport(string formName)
		{
			this.formName = formName;
		}

		public override string FormName
		{
			get { return this.formName; }
		}

		public static NamedFormReport From(Report report, string formName)
		{
			var result = new NamedFormReport(formName)
			{ ReportDetails = report.ReportDetails, ReportHasFooter = report.ReportHasFooter, ReportDate = report.ReportDate, ReportName = report.ReportName };
			// The name is copied through SetName, as it is not part of the initializer.
			result.SetName(report.Name);

			return result;
		}
	}
}
