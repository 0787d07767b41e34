/*
 * Imports a supplier invoice from the MetroMars connector into an operation as an array of
 * OperationImportDescription rows. Import checks the license and takes the invoice either by the
 * given id or from a selection dialog. It then resolves or creates the supplier partner, may move
 * the operation date, maps the invoice lines, and stores the invoice id on the operation. When the
 * sender is a WbpOperationBase, Import also subscribes once to its save event. After the save,
 * ConfirmInvoice runs in the background. It confirms the invoice remotely, marks the stored
 * property and sends barcode suggestions for items whose barcode differs from the source.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Business.Operations;
using Warehouse.Business.Exchange;
using Warehouse.Licensing;
using Warehouse.Business.BarcodeGenerators;
using Warehouse.Sync.Common.MetroMars;

[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
sealed class MetroMarsInvoiceImporter : IDataImporter, IDataExchanger
{
	#region Properties

	public string ExchangeId => "1F4785C4-3271-4643-90A5-2F64B8C578E1";

	public string ExchangeType => Translator.GetString("METROMARS");

	public string[] FileMasks => new string[0];

	public string DefaultFileExtension => string.Empty;

	public string DefaultFileName => null;

	/// <summary>
	/// Offered only when a replica id exists and at least one MetroMars location is configured
	/// locally.
	/// </summary>
	public bool IsAvailable => SharedDocumentExchange2.HasReplicaId() && MetroMarsConnectorSettings.GetAllLocationFromLocalConfig().Any();

	public bool UsesFile => false;

	public bool AllowExportedFileOpen => false;

	public bool AllowFileFormat => false;

	public bool UsesFolder => false;

	public bool UsesEmail => false;

	public bool UsesEmailMessage => false;

	public string Separator => null;

	#endregion

	#region Methods

	public object GetCustomWidget(DataExchangeSet dataExchangeSettings) => null;

	public bool SupportsType(Type type) => typeof(OperationImportDescription).IsAssignableFrom(type);

	public bool UsesPropertyMap => false;

	public bool UsesEncoding => false;

	public string[] GetDataHeaders(ImportSettings importSettings) => null;

	public void ImportWithPropertyMap(ImportSettings importSettings, out string[][] propertyValues)
	{
		throw new NotSupportedException();
	}
	
	public void Import(ImportSettings importSettings, out object[] propertyValues)
	{
		// Requires a Professional license; without one, the import fails with a localized
		// limitation message.
		if (new LicenseChecker().GetProfessional(false) == null)
			throw new LicenseLimitationException(string.Format(Translator.GetString("METROMARS_LIMITATION"), DataHelper.ProductName) + Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());

		// Assigned before any early return, so cancelled or empty imports hand back an empty
		// array.
		propertyValues = new object[0];

		var op = importSettings.Container as Operation;
		if (op == null)
			return;

		// The connector is null for a location without MetroMars settings. The later "?." calls
		// then leave the invoice null and the import ends.
		var connector = MetroMarsConnectorSettings.GetFromLocalConfig(op.LocationId)?.CreateConnector();
		MetroMarsInvoice invoice;
		
		var idStr = importSettings.ImportEntityId?.ToString();
		
		// An explicit entity id skips the dialog entirely.
		if (!string.IsNullOrWhiteSpace(idStr))
			invoice = connector?.GetInvoiceById(idStr);
		else
		{
			using (var form = new MetroMarsInvoiceDialog(op))
			{
				// Each selection change fills the connector's article cache in the background
				// without waiting for it.
				form.AddSelectionChanged(delegate { DataHelper.FireAndForget(() => connector?.EnsureArticlesCache()); });

				if (form.Run() != Gtk.ResponseType.Ok)
					return;

				invoice = AsyncPreviewOperation<Purchase, PurchaseDetail>.LoadInvoiceDetails(form.SelectedItem, op.LocationId, true);
			}
		}

		if (invoice == null)
			return;

		BusinessDomain.FeedbackProvider.TrackEvent("Metro+Mars", "Import", null);

		var transferOperation = importSettings.Sender as WbpOperationBase;

		Partner partner = null;
		
		// The partner is searched by tax number first, then by name. A new partner is committed
		// only when both the tax number and the name are present.
		if (!string.IsNullOrWhiteSpace(invoice.SupplierTaxNumber))
			partner = Partner.GetByBulstat(invoice.SupplierTaxNumber);

		if (partner == null && !string.IsNullOrWhiteSpace(invoice.SupplierName))
			partner = Partner.GetByName(invoice.SupplierName);

		if (partner == null && !string.IsNullOrWhiteSpace(invoice.SupplierTaxNumber) && !string.IsNullOrWhiteSpace(invoice.SupplierName))
			partner = new Partner { Name = invoice.SupplierName, Bulstat = invoice.SupplierTaxNumber }.CommitChanges();

		if (partner != null)
			transferOperation?.SetPartner(partner);
		
		// Offered only when the invoice date is earlier than the operation date and the sender is
		// a transfer operation. The date moves back only on a Yes answer.
		if (invoice.Date.Date < op.Date && transferOperation != null && Message.ShowQuestionDialog(
			Translator.GetString("VALIDITY"),
			string.Format(Translator.GetString("INVOICE_FOR_DATE_0_IS_RECEIVED_IN_THE_CUR, Date"), BusinessDomain.GetFormattedDate(invoice.Date), BusinessDomain.GetFormattedDate(op.Date)),
			string.Empty) == Gtk.ResponseType.Yes)
			transferOperation.SetDate(invoice.Date.Date);

		var details = invoice.Details.Select(d =>
		{
			MetroMarsArticleLibraryItem articleLibraryItem = null;
			// The EAN comes from the connector's lookup by item code. Codes missing from the
			// lookup, or a null connector, give an empty barcode.
			connector?.SubsysLookup.TryGetValue(d.ItemCode, out articleLibraryItem);
			
			return new OperationImportDescription
			{
				Code = d.ItemCode,
				ItemName = d.ItemName,
				Barcode = articleLibraryItem?.Ean ?? string.Empty,
				Price = (double) d.UnitPrice,
				Quantity = (double) d.Quantity,
				MUnit = d.MeasureUnit,
				Lot = string.Empty
			};
		}).ToArray();

		propertyValues = details;

		// ConfirmInvoice later reads this property from the saved operation to find which remote
		// invoice to confirm.
		op.SetPropertyValue(OperationProperty.CONNECTOR_INVOICE_ID, invoice.Id, true);

		if (transferOperation != null)
		{
			// Declared null first so the lambda can unsubscribe itself, which makes confirmation
			// run at most once per import.
			EventHandler<OperationSavedEventArgs> onOperationSaved = null;
			onOperationSaved = (sender, eventArgs) =>
			{
				transferOperation.OperationSaved -= onOperationSaved;
				DataHelper.FireAndForget(() => ConfirmInvoice(eventArgs));
			};
			transferOperation.OperationSaved += onOperationSaved;
		}
	}

	private static void ConfirmInvoice(OperationSavedEventArgs eventArgs)
	{
		// Rebuilds a connector from the saved operation's location, since it runs after Import has
		// returned.
		var connector = MetroMarsConnectorSettings.GetFromLocalConfig(eventArgs.Operation.LocationId)?.CreateConnector();

		if (connector == null)
			return;

		var connectorInvoiceIdProperty = eventArgs.Operation.Properties.FirstOrDefault(property => property.Key == OperationProperty.CONNECTOR_INVOICE_ID);

		if (connectorInvoiceIdProperty == null)
			return;

		var connectorInvoiceId = connectorInvoiceIdProperty.StringValue;
		if (string.IsNullOrWhiteSpace(connectorInvoiceId))
			return;

		connector.SetInvoiceConfirmed(connectorInvoiceId);
		
		// IntValue 1 marks the stored invoice id as confirmed.
		connectorInvoiceIdProperty.IntValue = 1;
		connectorInvoiceIdProperty.CommitChanges();

		var itemCodesToRequests = new HashSet<string>();
		foreach (var detail in eventArgs.Operation.DetailsBase)
		{
			var imported = detail.Item;

			var barCode = imported?.BarCode;
			// Suggestions are sent only for lines whose item has a valid global barcode that
			// differs from the barcode recorded at import.
			if (!BarcodeGenerator.IsValidGlobalBarcode(barCode)) 
				continue;
			
			if (detail.ImportInfo == null || detail.ImportInfo.SourceItemBarcode == barCode) 
				continue;

			var code = detail.ImportInfo.SourceItemCode;
			// Deduplicates by source code, so two lines with the same code send one suggestion.
			if (itemCodesToRequests.Contains(code))
				continue;
			
			itemCodesToRequests.Add(code);
			connector.SendArticleBarcodeSuggestion(code, detail.Item, null);
		}

		connector.InvalidateWaitingSubsysCache();
	}

	#endregion
}
