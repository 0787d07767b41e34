using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Search;
using Document = Warehouse.Business.Documents.Document;

internal sealed class PrintMultipleProformaInvoices : PrintMultipleDocuments
{
	public PrintMultipleProformaInvoices(params Document[] documents) : base(documents)
	{
	}

	protected override Gtk.Image GetDialogIcon() => FormHelper.LoadLocalImage("Proforma24");

	protected override void SetDialogTitle() => DialogControl.Title = Translator.GetString(40430);

	protected override long GetDefaultCurrencyId() => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultCurrencyId;

	protected override void SetDefaultCurrencyId(long value) => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultCurrencyId = value;

	protected override string GetDefaultLocaleId() => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultLocaleId;

	protected override void SetDefaultLocaleId(string value) => Warehouse.AdvancedOperations.Business.Configuration.Addin.PrintMultipleProformaInvoicesDefaultLocaleId = value;

	protected override string GetErrorWhileGeneratingMessage() => Translator.GetString(40442);
}
