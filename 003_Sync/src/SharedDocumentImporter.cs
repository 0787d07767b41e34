/*
 * Imports the detail lines of a WarehouseCloud shared document into an operation as
 * OperationImportDescription items. It is registered as an add-in exchanger and uses no file,
 * folder, email, encoding or property map. Import is the only member that does any work. It checks
 * the license, requires an Operation container and a true result from
 * ClientSessionHelper.IsManagerBusy, then lets the user pick a document in SharedDocumentsDialog.
 * It fetches the chosen document's details, records a tracking event and maps each detail line
 * into one result.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;

[Extension("/Warehouse/Business/Exchange")]
internal sealed class SharedDocumentImporter : IDataImporter, IDataExchanger
{
	public string ExchangeId
	{
		get { return "WarehouseCloud"; }
	}
	
	public string ExchangeType
	{
		get { return Translator.GetString("WarehouseCloud"); }
	}
	
	public string[] FileMasks
	{
		get { return new string[0]; }
	}
	
	public string DefaultFileExtension
	{
		get { return string.Empty; }
	}
	
	public string DefaultFileName
	{
		get { return null; }
	}
	
	public bool IsAvailable
	{
		get { return true; }
	}
	
	public bool UsesFile
	{
		get { return false; }
	}
	
	public bool AllowExportedFileOpen
	{
		get { return false; }
	}
	
	public bool AllowFileFormat
	{
		get { return false; }
	}
	
	public bool UsesFolder
	{
		get { return false; }
	}
	
	public bool UsesEmail
	{
		get { return false; }
	}
	
	public bool UsesEmailMessage
	{
		get { return false; }
	}
	
	public string Separator
	{
		get { return null; }
	}
	
	public object GetCustomWidget(DataExchangeSet dataExchangeSet)
	{
		return null;
	}
	
	public bool SupportsType(Type dataType)
	{
		// OperationImportDescription and any type derived from it are accepted.
		return typeof(OperationImportDescription).IsAssignableFrom(dataType);
	}
	
	public bool UsesPropertyMap
	{
		get { return false; }
	}
	
	public bool UsesEncoding
	{
		get { return false; }
	}
	
	public string[] GetDataHeaders(ImportSettings settings)
	{
		return null;
	}
	
	public void ImportWithPropertyMap(ImportSettings settings, out string[][] results)
	{
		throw new NotSupportedException();
	}
	
	public void Import(ImportSettings settings, out object[] results)
	{
		// Without a license, the import stops with an exception whose message names the required
		// editions and adds the licensing warning text.
		if (WarehouseLicenseConsumer.GetInstance().Status == LicenseConsumerStatus.NoLicense)
		{
			throw new LicenseLimitationException(
				string.Format(Translator.GetString("{0} Professional, Analytics or Enterprise"),
					Warehouse.Data.DataHelper.ProductName) +
				Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());
		}
		
		// The results are set before the early returns, so a missing operation, a failed check or
		// a cancelled dialog all produce an empty array rather than null.
		results = new object[] { };
		var operation = settings.Container as Operation;
		if (operation == null)
		{
			return;
		}
		
		var connectionVerified = ClientSessionHelper.IsManagerBusy();
		if (!connectionVerified)
		{
			return;
		}
		
		SharedDocumentDescription sharedDoc;
		using (var p = new SharedDocumentsDialog(operation))
		{
			if (p.Run() != Gtk.ResponseType.Ok)
			{
				return;
			}
			
			// The details are fetched while the dialog is still alive, because SelectedItem is
			// read from it before disposal.
			sharedDoc = SharedDocumentPreview.FetchDocumentDetails(p.SelectedItem);
		}
		
		BusinessDomain.FeedbackProvider.TrackEvent("ClientImport", sharedDoc.Title, null);
		// The price follows the VAT setting: with VATIncluded, PriceWithTax 12 and PriceWithoutTax
		// 10, Price is 12, otherwise 10. A missing expiration date becomes DateTime.MinValue.
		results = sharedDoc.Details.Select(detail => new OperationImportDescription
			{
				ItemName = detail.ItemName,
				Barcode = detail.ItemBarcode,
				Price =
					BusinessDomain.AppConfiguration.VATIncluded ? detail.PriceWithTax : detail.PriceWithoutTax,
				Quantity = detail.Quantity,
				Discount = detail.Discount,
				Lot = detail.LotNumber,
				ExpirationDate = detail.ExpirationDate ?? DateTime.MinValue
			})
			.Cast<object>()
			.ToArray();
	}
}
