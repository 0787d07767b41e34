/*
 * Provides the selection window for price change operations on top of the generic ChooseOperation
 * base. It fills in price change specifics: help page, edit permission, icons, titles, annul
 * prompts and a preview widget. Entities are loaded with the base filter and searched only by
 * document number. The partner, location and total column hooks are left empty, so those columns
 * are not added. Whether the preview is shown is read from and written to the add-in
 * configuration, so the choice persists across windows.
 */
using Gtk;
using GLib;

using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Component;
using WD = Warehouse.Data.Model;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.Preview;
using static Warehouse.AdvancedOperations.Business.Configuration;

internal sealed class PriceChangeChooser :ChooseOperation<PriceChange>
{
	public PriceChangeChooser(DocumentChoiceType numberChoiceType) :base (numberChoiceType, OperationType.PriceChange) {}
	
	public override string HelpFile
	{
		get { return "Advanced_Operations.Selecting_Price_Change_Operation_Window.htm"; }
	}
	
	public override string EditPermissionKey
	{
		get { return "AD_PriceChange_Edit"; }
	}

	protected override string GetQueryStateKey (DocumentChoiceType numberChoiceType)
	{
		// The choice type's name is formatted into the key, giving each document choice type its
		// own saved query state.
		return string.Format("PriceChangeOperations.{0}", numberChoiceType);
	}
	
	protected override Gtk.Image GetSmallIcon ()
	{
		return FormHelper.LoadLocalImage ("Warehouse.Images.jawe.png");
	}
	
	protected override Gtk.Image GetIcon ()
	{
		return FormHelper.LoadLocalImage ("Warehouse.Images.jaqd.png");
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		dlgChoose.Title = Translator.GetString("Price change operations");
	}

	protected override void GetEntities()
	{
		// The list must be assigned before calling the base, which then works on the loaded
		// entities.
		entities = PriceChange.GetAll(GetFilter());
		base.GetEntities();
	}

	protected override string[] GetFilterProperties()
	{
		// Only the Document property is used when the user filters the list.
		return new[] { "Document" };
	}

	protected override void AddPartnerColumn(ColumnController column)
	{
		//column disabled
	}

	protected override void AddLocationColumn(ColumnController column)
	{
		//column disabled
	}
	
	protected override void AddTotalColumn (ColumnController column)
	{
		//column disabled
	}

	protected override string GetAnnulTitle()
	{
		return Translator.GetString("Annul price change operation");
	}

	protected override string GetAnnulQuestion()
	{
		return Translator.GetString("Do you really want to annul selected price change operation?");
	}
	
	protected override string GetAnnulMultipleTitle()
	{
		return Translator.GetString("Annul multiple price change operations");
	}
	
	protected override string GetAnnulMultipleQuestion (int count)
	{
		// The selected count is placed into {0} of the translated question.
		return string.Format (Translator.GetString("Do you really want to annul selected {0} price change operations?"), count);
	}

	protected override bool GetPreviewVisible()
	{
		// Backed by the add-in configuration, so the preview visibility set here applies to later
		// windows too.
		return Addin.ShowPriceChangePreview;
	}

	protected override void SetPreviewVisible(bool value)
	{
		Addin.ShowPriceChangePreview = value;
	}

	protected override PreviewOperation GetPreviewWidget()
	{
		return new PriceChangePreview();
	}
}
