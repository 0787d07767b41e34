/*
 * Lists debit notes in a chooser dialog built on ChooseOperation<DebitNote>. GetEntities loads the
 * notes with the current filter, makes them searchable by number and partner, sorts them by number
 * from highest to lowest, and saves the query under queryStateKey. Each choice type gets its own
 * saved query key. OK does nothing while no row is selected. The number and partner columns,
 * icons, help file, annul prompts and preview toggle are set here, and whether the preview pane
 * shows is kept in Addin.ShowDebitNotesPreview.
 */
using System;

using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;

using Operation = Warehouse.AdvancedOperations.Business.Operations.DebitNote;

namespace Warehouse.AdvancedOperations
{
	internal sealed class DebitNoteChooser : ChooseOperation<Operation>
	{
		
        public DebitNoteChooser(DocumentChoiceType o): base(o, OperationType.DebitNote)
		{
            
        }

        public override string HelpFile => "operations_-_debitnote";

        public override string EditPermissionKey => Restrictions.DebitNotes.Edit;

        protected override string GetQueryStateKey(DocumentChoiceType o)
        {
            // The enum name is appended, so Filter gives "DebitNotes_Filter" and None gives
            // "DebitNotes_None", and each mode keeps its own query.
            return "DebitNotes_" + o;
        }

        protected override Gtk.Image GetSmallIcon()
		{
			return FormHelper.LoadLocalImage("DebitNotes_16.png");
        }

        protected override Gtk.Image GetIcon()
        {
            return FormHelper.LoadLocalImage("Metal_debit_24.png");
        }

        protected override void InitializeFormStrings()
        {
            base.InitializeFormStrings();

            dlgChoose.Title = Translator.GetString("Debit note");
        }

        protected override void GetEntities()
        {
            // The query is kept in a local so the same object both loads the list and is saved
            // afterwards.
            DataQuery o = GetFilter();
            entities = Operation.GetAll(o);

			// Users can filter the list by number, partner or partner name.
			entities.FilterProperties.Add("Number", "Partner", "PartnerName");
			((ISortable)entities).Sort("Number", SortDirection.Desc);

			// Saving the query under queryStateKey lets the same filter be restored for this
			// choice type.
			DocumentQueryState.SetByClass(queryStateKey, o);
        }

		protected override void AddNumberColumn(Component.ListView.ColumnController @as)
		{
			// The number cell reads the Number property.
			@as.Add(new Component.ListView.Column(Translator.GetString("Number"),
				new Component.ListView.CellTextDocumentNumber("Number"), 0.1, "Number") { MinWidth = 90 });
        }

        protected override void AddPartnerColumn(Component.ListView.ColumnController @as)
        {
            @as.Add(new Component.ListView.Column(Translator.GetString("Partner"), "Partner", 0.2, "Partner")
            {
                MinWidth = 70
            });
        }

        protected override void btnOK_Clicked(object sender, EventArgs e)
        {
            // Without a selection the click is ignored, so the base handler never sees a null
            // item.
            if (SelectedItem == null)
            {
                return;
            }

            base.btnOK_Clicked(sender, e);
        }

        protected override string GetAnnulTitle()
        {
            return Translator.GetString("Annul adjustment");
        }

        protected override string GetAnnulQuestion()
        {
            return Translator.GetString("Do you want to annul selected adjustment?");
        }

        protected override string GetAnnulMultipleTitle()
        {
            return Translator.GetString("Annul adjustments");
        }

        protected override string GetAnnulMultipleQuestion(int a)
        {
            return string.Format(Translator.GetString("Do you want to annul {0} selected adjustments?"), a);
        }

        protected override bool GetPreviewVisible()
        {
            return Addin.ShowDebitNotesPreview;
        }

        protected override void SetPreviewVisible(bool o)
        {
            Addin.ShowDebitNotesPreview = o;
        }

        protected override PreviewOperation GetPreviewWidget()
        {
            return new DebitNotePreviewOperation();
        }
    }
}
