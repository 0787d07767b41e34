/*
 * Fits the generic operation chooser to warranty cards. It supplies the help topic, edit
 * permission key, window title, icons, annul prompts and preview widget. It loads warranty cards
 * with the chooser's filter and adds one resolved property to the term filter fields. Preview
 * visibility is kept in an add-in setting, and OK is ignored while no item is selected.
 */
using System;
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

sealed class WarrantyCardChooseDialog : ChooseOperation<WarrantyCard>
{
	#region Конструктор
	public WarrantyCardChooseDialog(DocumentChoiceType documentChoiceType)
		: base(documentChoiceType, OperationType.WarrantyCard)
	{
	}
	#endregion

	#region Переопределенные методы
	public override string HelpFile
	{
		get { return "Warranty_card_document_sale"; }
	}
	
	public override string EditPermissionKey => StringResolver.ResolveString(-1290946241);

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChoose.Title = Translator.GetString("Warranty card docs");
	}

	protected override void GetEntities()
	{
		// entities is assigned before the base step is called; one resolved property is then added
		// to the fields that the term filter searches.
		entities = WarrantyCard.GetAll(GetFilter());
		base.GetEntities();

		entities.FilterProperties.Add(StringResolver.ResolveString(-1290956436));
	}

	protected override void AddPartnerColumn(ColumnController column)
	{
		// The same resolved name is passed for the column's property arguments as is added to the
		// filter fields in GetEntities; the column keeps a minimum width of 70.
		column.Add(new Column(Translator.GetString("Partner"), StringResolver.ResolveString(-1290956436), 0.2, StringResolver.ResolveString(-1290956436)) { MinWidth = 70 });
	}

	protected override Gtk.Image GetSmallIcon()
	{
		return FormHelper.LoadLocalImage("warranty-32");
	}

	protected override Gtk.Image GetIcon()
	{
		return FormHelper.LoadLocalImage("warranty-small");
	}

	protected override void btnOK_Clicked(object sender, EventArgs args)
	{
		// With nothing selected, the click returns early and the base handler never runs.
		if (SelectedItem == null)
			return;
		
		base.btnOK_Clicked(sender, args);
	}

	protected override string GetAnnulTitle()
	{
		return Translator.GetString("Annul warranty card");
	}

	protected override string GetAnnulQuestion()
	{
		return Translator.GetString("Are you sure you want to annul this warranty card?");
	}

	protected override string GetAnnulMultipleTitle()
	{
		return Translator.GetString("Annul warranty cards(s)");
	}

	protected override string GetAnnulMultipleQuestion(int count)
	{
		// The number of selected cards is substituted into the {0} placeholder of the translated
		// question.
		return string.Format(Translator.GetString("Are you sure you want to annul {0} selected warranty card(s)?"), count);
	}

	protected override bool GetPreviewVisible()
	{
		// Both the getter and the setter use Addin.ShowWarrantyCardsPreview, so toggling the
		// preview changes that one setting.
		return Addin.ShowWarrantyCardsPreview;
	}

	protected override void SetPreviewVisible(bool value)
	{
		Addin.ShowWarrantyCardsPreview = value;
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new WarrantyCardPreview();
	}
	#endregion
}
