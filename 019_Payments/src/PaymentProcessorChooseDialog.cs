using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// The payment processors the user set up: new, edit and delete through
/// PaymentProcessorEditDialog; processors of a type the user cannot choose are not listed. A
/// change connects the processors again with their new settings.
/// </summary>
sealed class PaymentProcessorChooseDialog : ChooseEdit<PaymentProcessor, EmptyGroup>
{
	public override string [] SelectedEntitiesText => SelectedItems.Select (p => p.Name).ToArray ();

	public PaymentProcessorChooseDialog (bool pickMode)
	{
		this.pickMode = pickMode;
		Initialize ();
	}

	protected override void InitializeForm ()
	{
		base.InitializeForm ();
		btnGroups.Visible = false;
		btnImport.Visible = false;
		btnExport.Visible = false;
		dlgChooseEdit.HeightRequest = 440;
		dlgChooseEdit.WidthRequest = 610;
		InitializeFormStrings ();
		InitializeGrid ();
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		dlgChooseEdit.Title = Translator.GetString ("Payment processors");
	}

	protected override void InitializeGrid ()
	{
		base.InitializeGrid ();
		grid.ColumnController = new ColumnController {
			new Column (Translator.GetString ("Name"), "Name", 0.5, "Name") { MinWidth = 100 },
			new Column (Translator.GetString ("Type"), "DisplayTypeName", 0.5, "DisplayTypeName") { MinWidth = 100 }
		};
		btnGroups_Toggled (null, null);
	}

	protected override void GetAllEntities ()
	{
		entities = new BindingListModel<PaymentProcessor> (PaymentProcessor.GetAll ().Where (p => !p.Hidden));
		entities.FilterProperties.Add ("Name");
		entities.FilterProperties.Add ("DisplayTypeName");
	}

	protected override void btnNew_Clicked (object o, EventArgs args)
	{
		Edit (new PaymentProcessor { Enabled = true });
	}

	protected override void btnEdit_Clicked (object o, EventArgs args)
	{
		if (grid.FocusedRow >= 0)
			Edit (entities [grid.FocusedRow]);
	}

	void Edit (PaymentProcessor processor)
	{
		using (var dialog = new PaymentProcessorEditDialog (processor)) {
			if (dialog.Run () != ResponseType.Ok)
				return;
			selectedId = dialog.GetEditedProcessor ().Id;
		}
		BusinessDomain.ReinitializePaymentProcessors ();
		OnEntitiesChanged ();
	}

	protected override bool DeleteEntity (PaymentProcessor entity)
	{
		PaymentProcessor.Delete (entity.Id);
		BusinessDomain.ReinitializePaymentProcessors ();
		return true;
	}

	protected override bool AskDeleteSingleEntity (PaymentProcessor entity)
	{
		using (var message = new MessageOkCancel (Translator.GetString ("Delete payment processor"), null,
			string.Format (Translator.GetString ("Do you want to delete payment processor \"{0}\"?"), entity.Name), "Icons.Delete32.png"))
			return message.Run () == ResponseType.Ok;
	}

	protected override bool AskDeleteMultipleEntities (int count)
	{
		using (var message = new MessageOkCancel (Translator.GetString ("Delete payment processors"), null,
			string.Format (Translator.GetString ("Do you want to delete the selected {0} payment processors?"), count), "Icons.Delete32.png"))
			return message.Run () == ResponseType.Ok;
	}
}
