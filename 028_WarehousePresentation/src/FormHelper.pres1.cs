using System.Data;
using System.IO;
using System.Linq;
using Mono.Addins;
using Warehouse.Business.Exchange;

namespace Warehouse.Presentation
{
	public static partial class FormHelper
	{
		/// <summary>
		/// Writes the table of <typeparamref name="T"/> entities, titled, to a file the user chooses,
		/// through the first available exchanger that exports that type.
		/// </summary>
		public static void ExportData<T> (string title, DataTable table, string fileName, bool hasFooter)
		{
			IDataExporter exporter = AddinManager.GetExtensionObjects<IDataExchanger> ("/Warehouse/Business/Exchange")
				.OfType<IDataExporter> ().FirstOrDefault (e => e.IsAvailable && e.UsesFile && e.SupportsType (typeof (T)));
			string file;
			if (exporter == null || !PresentationDomain.OSIntegration.ChooseFileForSave (title, null,
				Path.ChangeExtension (fileName, exporter.DefaultFileExtension), out file))
				return;

			exporter.Export (new ExportSettings { FileName = file }, new DataExchangeSet (title, table, hasFooter));
		}
	}
}
