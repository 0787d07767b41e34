/*
 * Lets the user pick a received invoice to annul, print or otherwise handle, building on the base
 * document choice dialog. The title and edit permission key follow the choice type, the list is
 * loaded through the current filter, and previews use the purchase preview operation.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

internal sealed class InvoiceChoiceDialog2 : DocumentChoiceDialog
{
	/// <summary>
	/// Annul choices use their own permission key, and every other choice type shares the second
	/// one.
	/// </summary>
	public override string EditPermissionKey
	{
		get
		{
			if (choiceType == DocumentChoiceType.Annul)
			{
				return StringResolver.ResolveString(-1290948015);
			}
			return StringResolver.ResolveString(-1290947706);
		}
	}

	public InvoiceChoiceDialog2(DocumentChoiceType o) : base(o)
	{
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		DocumentChoiceType o = choiceType;
		// There are three title cases: Annul, Print, and a shared title for all other choice
		// types.
		if (o != DocumentChoiceType.Annul)
		{
			if (o == DocumentChoiceType.Print)
			{
				dlgChoose.Title = Translator.GetString(StringResolver.ResolveString(-1290947616));
			}
			else
			{
				dlgChoose.Title = Translator.GetString(StringResolver.ResolveString(-1290952276));
			}
		}
		else
		{
			dlgChoose.Title = Translator.GetString(StringResolver.ResolveString(-1290947626));
		}
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new PurchasePreviewOperation();
	}

	protected override void GetEntities()
	{
		DataQuery o = GetFilter();
		// The second argument is passed as false, and the list is then sorted in descending order
		// by the first filter property.
		entities = Invoice.GetAllReceived(o, false);
		((IFilterable)entities).FilterProperties.Add(new string[3]
		{
			StringResolver.ResolveString(-1290953828),
			StringResolver.ResolveString(-1290951726),
			StringResolver.ResolveString(-1290940784)
		});
		((ISortable)entities).Sort(StringResolver.ResolveString(-1290953828), SortDirection.Descending);
		// The filter is stored under queryStateKey only after the list has loaded.
		DocumentQueryState.SetByClass(queryStateKey, o);
	}

	protected override void AnnulOperation(Invoice o)
	{
		o.Annul();
		// The invoice is always annulled. Its source operation is annulled as well only when
		// invoices are auto-created on purchase and the user answers Yes. The null-conditional
		// call skips this step when no operation matches the type and number.
		if (BusinessDomain.AppConfiguration.AutoCreateInvoiceOnPurchase && Message.ShowDialog(Translator.GetString(StringResolver.ResolveString(-1290947836)), null, Translator.GetString(StringResolver.ResolveString(-1290947729)), StringResolver.ResolveString(-1290936915), MessageButtons.YesNo) == Gtk.ResponseType.Yes)
		{
			Operation.GetById(o.OperationType, o.OperationNumber)?.Annul();
		}
	}
}
