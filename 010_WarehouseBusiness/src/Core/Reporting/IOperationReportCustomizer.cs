using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// An add-in that gives the reports of an operation type one more filter (none where it has
	/// nothing for the type); read with the filters in <see cref="ReportQueryBase.OperTypeAddonFilters"/>.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Business/OperationReport/Customizer")]
	public interface IOperationReportCustomizer
	{
		/// <summary>The place of the customizer's filter among the others'.</summary>
		int Order { get; }

		FilterBase GetFilter (OperationType type);
	}
}
