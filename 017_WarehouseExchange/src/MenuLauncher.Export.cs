using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Data.Model;
using Warehouse.Exchange.Exchangers;

namespace Warehouse.Exchange
{
	/// <summary>The import's half of the launcher: what a committed imported operation is handed on to.</summary>
	partial class MenuLauncher
	{
		/// <summary>
		/// Exports the imported operation's rows through each exporter of the operation exchange that
		/// uses no file (the items to the label scales), at the operation's location.
		/// </summary>
		static void ChooseOperation_OperationExport (Operation operation, StateHolder input)
		{
			var exporters = BusinessDomain.DataExporters.Where (e => !e.UsesFile && e.SupportsType (typeof (OperationExchangeDataModel)) && ExchangeHelper.IsAvailable (e)).ToList ();
			if (exporters.Count == 0)
				return;

			var rows = new BindingListModel<OperationExchangeDataModel> (OperationExchangeDataModel.Create (operation));
			var data = new DataExchangeSet (operation.ToString (), null, false, null, rows) { LocationId = operation.LocationId };
			// the import's progress window steps aside while an exporter asks its questions
			var progress = input?.MessageProgress as Warehouse.Presentation.Dialogs.MessageProgress;
			progress?.Hide ();
			try {
				foreach (IDataExporter exporter in exporters)
					exporter.Export (new ExportSettings (), data);
			} finally {
				progress?.Show ();
			}
		}
	}
}
