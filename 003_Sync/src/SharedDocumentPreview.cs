using System.Collections.Generic;
using Newtonsoft.Json;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Preview;
using Warehouse.Sync.Common.Exchange;

/// <summary>
/// The preview of a document another site shared, beside the shared documents' chooser: its lines
/// are read from the cloud off the UI thread and shown as a <see cref="SharedDocumentOperation"/>
/// (the supplier, its number and address, the lines and the total).
/// </summary>
internal sealed class SharedDocumentPreview : PreviewOperation<SharedDocumentOperation, SharedDocumentPriceOutDetail>
{
	public SharedDocumentPreview()
	{
		algLoading.Add(FormHelper.LoadAnimation("preview.invoice"));
	}

	public override void LoadOperation(object document)
	{
		algTop.Visible = false;
		vboDetails.Visible = false;
		algLoading.ShowAll();
		DataHelper.FireAndForget(() =>
		{
			SharedDocumentDescription loaded = FetchDocumentDetails((SharedDocumentDescription) document);
			GLib.Timeout.Add(0, () =>
			{
				operation = loaded == null ? null : new SharedDocumentOperation(loaded);
				SetPartner();
				SetLocation();
				SetUser();
				SetOperationTotalAndEditMode();
				InitializeGrid();
				BindGrid();
				algTop.Visible = true;
				vboDetails.Visible = true;
				algLoading.Visible = false;
				return false;
			});
		});
	}

	protected override void InitializePurchasePriceColumn(ColumnController columns)
	{
	}

	/// <summary>
	/// The document with its lines: those it holds already, else those the cloud's GetSharedDocument
	/// gives for its id; a document the cloud gives no lines for is handed back as it is.
	/// </summary>
	public static SharedDocumentDescription FetchDocumentDetails(SharedDocumentDescription document)
	{
		if (document == null || document.Details != null)
			return document;

		var response = new ServiceResponse();
		response.Execute(response.CreateClient().GetSharedDocument, new Dictionary<string, string> { { "documentId", document.Id.ToString() } }, true);
		string text = response.GetResult() == null || response.HasFailed() ? null : response.GetText();
		if (!string.IsNullOrWhiteSpace(text))
			document.Details = JsonConvert.DeserializeObject<SharedDocumentDescription>(text)?.Details;
		return document;
	}
}
