/*
 * Supplies the consignment-return specifics to the generic operation chooser dialog. It loads the
 * consignment returns that match the base filter and adds one extra searchable property. It also
 * provides the edit permission key, icons, translated titles and annul prompts. The preview pane's
 * visibility is read from and written back to an add-in configuration setting, so the user's
 * choice persists, and the preview itself is a consignment return preview widget.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

/// <summary>
/// The chooser is typed on ConsignmentReturn, and the base constructor receives the caller's
/// document choice type plus a fixed operation type.
/// </summary>
internal sealed class ConsignmentReturnChooser : Warehouse.Presentation.Dialogs.ChooseOperation<Warehouse.AdvancedOperations.Business.Operations.ConsignmentReturn>
{
	public ConsignmentReturnChooser(Warehouse.Presentation.DocumentChoiceType o) : base(o, Warehouse.Data.OperationType.ConsignmentInvoice)
	{
	}
	public override string EditPermissionKey
	{
		get
		{
			return "oper.consignmentReturn.edit";
		}
	}
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		this.dlgChoose.Title = Warehouse.Business.Translator.GetString("Consignment returns", null);
	}
	protected override void GetEntities()
	{
		// Assigns the list first, lets the base method run, then appends the counterpart issuance
		// number as an extra filter property on that same list.
		this.entities = Warehouse.AdvancedOperations.Business.Operations.ConsignmentReturn.GetAll(this.GetFilter(), false);
		base.GetEntities();
		this.entities.FilterProperties.Add(new string[]
		{
			"Source_CounterpartIssuanceNumber@numbers"
		});
	}
	protected override Gtk.Image GetSmallIcon()
	{
		return Warehouse.Presentation.FormHelper.LoadLocalImage("Resources.ConsignmentReturn.png");
	}
	protected override Gtk.Image GetIcon()
	{
		return Warehouse.Presentation.FormHelper.LoadLocalImage("Resources.ConsignmentReturn.png");
	}
	protected override string GetAnnulTitle()
	{
		return Warehouse.Business.Translator.GetString("Annul consignment return", null);
	}
	protected override string GetAnnulQuestion()
	{
		return Warehouse.Business.Translator.GetString("Do you really want to annul consignment return?", null);
	}
	protected override string GetAnnulMultipleTitle()
	{
		return Warehouse.Business.Translator.GetString("Annul consignment returns", null);
	}
	protected override string GetAnnulMultipleQuestion(int count)
	{
		// The count is formatted into the text after translation, so a translated string must keep
		// the {0} placeholder; a count of 3 gives "Do you really want to annul 3 consignment
		// returns?" in English.
		return string.Format(Warehouse.Business.Translator.GetString("Do you really want to annul {0} consignment returns?", null), count);
	}
	protected override bool GetPreviewVisible()
	{
		// The getter and setter use the same add-in setting, so a change made here is what the
		// next chooser reads.
		return Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowConsignmentReturnsPreview;
	}
	protected override void SetPreviewVisible(bool value)
	{
		Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowConsignmentReturnsPreview = value;
	}
	protected override Warehouse.Presentation.Preview.PreviewOperation GetPreviewWidget()
	{
		return new ConsignmentReturnPreviewOperation();
	}
}
