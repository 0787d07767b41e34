using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Preview;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>What other parts hear of the operation choosers.</summary>
	public static class ChooseOperation
	{
		/// <summary>Raised by each operation chooser once its dialog is made; the sender is the chooser (a <see cref="Choose"/>).</summary>
		public static event EventHandler ChooseOperationOpened;

		/// <summary>Raised when the user asks to export the operations of a chooser.</summary>
		public static event EventHandler<OperationsExportingEventArgs> ChooseOperationExporting;

		/// <summary>Raised once for each partner of the operations picked to be exported.</summary>
		public static event EventHandler<EntityActionEventArgs<Business.Entities.Partner>> Exported;

		internal static void OnOpened (Choose chooser)
		{
			ChooseOperationOpened?.Invoke (chooser, EventArgs.Empty);
		}

		/// <summary>Tells that the chooser's operations of these partners were exported.</summary>
		internal static void OnExported (Choose chooser, IEnumerable<long> partnerIds)
		{
			if (Exported != null)
				foreach (long partnerId in partnerIds)
					Exported (chooser, new EntityActionEventArgs<Business.Entities.Partner> (Business.Entities.Partner.GetById (partnerId)));
		}

		internal static void OnExporting (Choose chooser)
		{
			ChooseOperationExporting?.Invoke (chooser, new OperationsExportingEventArgs (chooser.AllVisibleObjects, chooser.SelectedObjects));
			if (Exported != null)
				foreach (long partnerId in chooser.SelectedObjects.OfType<Operation> ().Select (o => o.PartnerId).Distinct ())
					Exported (chooser, new EntityActionEventArgs<Business.Entities.Partner> (Business.Entities.Partner.GetById (partnerId)));
		}
	}

	/// <summary>
	/// Lists the saved operations of one type in a date range for the user to pick (to edit, print,
	/// annul or make another document from), with a preview of the focused one the user can show
	/// or hide. A derived chooser reads its operations in GetEntities and names its strings.
	/// </summary>
	public abstract class ChooseOperation<T> : Choose<T> where T : Operation
	{
		protected readonly OperationType operationType;
		readonly bool readOnlyAllowed;
		protected Button btnAnnul;
		protected Button btnExport;
		protected ToggleButton btnPreview;
		protected Alignment algPreview;
		protected PreviewOperation preview;
		/// <summary>The add-ins that add their filters and columns to the chooser (/Warehouse/Presentation/OperationChoose/Customizer), by Order.</summary>
		readonly IOperationChooseCustomizer [] customizers = (Mono.Addins.AddinManager.IsInitialized ?
			PresentationDomain.GetAddins<IOperationChooseCustomizer> ("/Warehouse/Presentation/OperationChoose/Customizer") : new IOperationChooseCustomizer [0]).OrderBy (c => c.Order).ToArray ();

		protected ChooseOperation (DocumentChoiceType choiceType, OperationType operationType)
			: this (false, choiceType, operationType, true)
		{
		}

		/// <param name="readOnlyAllowed">Whether a user who may not edit the operations opens them for viewing instead of being refused.</param>
		/// <param name="annulAllowed">Whether the operations can be annulled from the chooser.</param>
		protected ChooseOperation (bool readOnlyAllowed, DocumentChoiceType choiceType, OperationType operationType, bool annulAllowed)
			: base (choiceType)
		{
			this.readOnlyAllowed = readOnlyAllowed;
			this.operationType = operationType;
			Initialize ();
			btnAnnul.Visible = annulAllowed && choiceType.IsIn (DocumentChoiceType.None, DocumentChoiceType.DoNotDisplay, DocumentChoiceType.Edit, DocumentChoiceType.Annul, DocumentChoiceType.AnnulMultiple);
		}

		public long SelectedItemId => SelectedItem?.Id ?? -1;

		public List<long> SelectedItemIds => SelectedItems.Select (o => o.Id).ToList ();

		protected override void InitializeForm ()
		{
			base.InitializeForm ();
			Image icon = GetIcon ();
			if (icon != null) {
				algDialogIcon.Add (icon);
				icon.Show ();
			}
			Image smallIcon = GetSmallIcon ();
			if (smallIcon?.Pixbuf != null)
				dlgChoose.Icon = smallIcon.Pixbuf;
			lblGridWidth.WidthRequest = 600;
			lblGridHeight.HeightRequest = 300;

			btnAnnul = AddButton (vbxAdditionalButtons, "btnAnnul", btnAnnul_Clicked);
			btnExport = AddButton (vbxAdditionalButtons, "btnExport", (o, args) => ChooseOperation.OnExporting (this));
			btnPreview = new ToggleButton { Name = "btnPreview" };
			btnPreview.Add (new Label ());
			btnPreview.Toggled += btnPreview_Toggled;
			vbxAdditionalButtons.PackStart (btnPreview, false, false, 0);
			vbxAdditionalButtons.ShowAll ();
			preview = GetPreviewWidget ();
			algPreview = new Alignment (0, 0, 1, 1) { Name = "algPreview", NoShowAll = true };
			if (preview != null) {
				algPreview.Add (preview);
				preview.ShowAll ();
			}
			btnPreview.Visible = preview != null;
			dlgChoose.VBox.PackStart (algPreview, true, true, 0);
			grid.CellFocusIn += (o, args) => LoadPreview ();
			foreach (IOperationChooseCustomizer customizer in customizers)
				PresentationDomain.RunAddin (() => customizer.CustomizeFilter (txtFilter, queryStateKey, RefreshEntities));

			InitializeFormStrings ();
			InitializeGrid ();
			btnPreview.Active = preview != null && GetPreviewVisible ();
			ChooseOperation.OnOpened (this);
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			btnAnnul.SetChildLabelText (Translator.GetString ("Annul"));
			btnExport.SetChildLabelText (Translator.GetString ("Export"));
			btnPreview.SetChildLabelText (Translator.GetString ("Preview"));
		}

		protected override void InitializeGrid ()
		{
			base.InitializeGrid ();
			var columns = new ColumnController ();
			AddNumberColumn (columns);
			AddDateColumn (columns);
			AddPartnerColumn (columns);
			AddLocationColumn (columns);
			AddTotalColumn (columns);
			foreach (IOperationChooseCustomizer customizer in customizers)
				PresentationDomain.RunAddin (() => customizer.AddAddonColumns (columns));
			grid.ColumnController = columns;
		}

		protected virtual void AddNumberColumn (ColumnController columnController)
		{
			columnController.Add (new Column (Translator.GetString ("Number"), new CellTextDocumentNumber ("Id"), 0.1, "Id") { MinWidth = 70 });
		}

		protected virtual void AddDateColumn (ColumnController columnController)
		{
			columnController.Add (new Column (Translator.GetString ("Date"), new CellTextDate ("Date"), 0.1, "Date") { MinWidth = 80 });
		}

		protected virtual void AddPartnerColumn (ColumnController columnController)
		{
			columnController.Add (new Column (Translator.GetString ("Partner"), "PartnerName", 0.2, "PartnerName") { MinWidth = 70 });
		}

		protected virtual void AddLocationColumn (ColumnController columnController)
		{
			columnController.Add (new Column (Translator.GetString ("Location"), "Location", 0.2, "Location") { MinWidth = 70 });
		}

		protected virtual void AddTotalColumn (ColumnController columnController)
		{
			columnController.Add (new Column (Translator.GetString ("Amount"), new CellTextCurrency ("Total"), 0.1, "Total") { MinWidth = 70 });
		}

		/// <summary>The query the operations are read with: the date range and the customizers' filters.</summary>
		protected override DataQuery GetFilter ()
		{
			DataQuery query = base.GetFilter ();
			foreach (IOperationChooseCustomizer customizer in customizers)
				PresentationDomain.RunAddin (() => customizer.GetFilter (query));
			return query;
		}

		/// <summary>The properties the filter text is looked for in.</summary>
		protected virtual string [] GetFilterProperties ()
		{
			return new [] { "Id", "PartnerName", "Location" };
		}

		/// <summary>Filters what the derived chooser read by the text typed, in the properties of GetFilterProperties.</summary>
		protected override void GetEntities ()
		{
			if (entities != null)
				foreach (string property in GetFilterProperties ())
					entities.FilterProperties.Add (property);
			base.GetEntities ();
		}

		protected virtual Image GetSmallIcon ()
		{
			return null;
		}

		protected virtual Image GetIcon ()
		{
			return null;
		}

		protected virtual bool GetPreviewVisible ()
		{
			return false;
		}

		protected virtual void SetPreviewVisible (bool visible)
		{
		}

		/// <summary>The preview of the focused operation; null for none.</summary>
		protected virtual PreviewOperation GetPreviewWidget ()
		{
			return null;
		}

		void btnPreview_Toggled (object sender, EventArgs e)
		{
			algPreview.Visible = btnPreview.Active;
			if (btnPreview.Active)
				LoadPreview ();
			SetPreviewVisible (btnPreview.Active);
		}

		void LoadPreview ()
		{
			if (preview != null && btnPreview.Active && SelectedItem != null)
				preview.LoadOperation (SelectedItem);
		}

		/// <summary>
		/// Answers with the operations picked; where the user may not edit them, they are opened
		/// for viewing if the chooser allows that, and refused otherwise.
		/// </summary>
		protected override void btnOK_Clicked (object sender, EventArgs e)
		{
			if (SelectedItems.Length == 0)
				return;

			if (!readOnlyView && choiceType.IsIn (DocumentChoiceType.Edit, DocumentChoiceType.DoNotDisplay) &&
				EditPermissionKey != null && !BusinessDomain.RestrictionTree.HasAccess (EditPermissionKey)) {
				if (!readOnlyAllowed) {
					MessageError.ShowDialog (Translator.GetString ("You do not have permission to edit the selected documents."), ErrorSeverity.Warning);
					return;
				}
				readOnlyView = true;
			}
			base.btnOK_Clicked (sender, e);
		}

		/// <summary>Asks whether the picked operations are to be annulled, annuls them and lists the rest.</summary>
		protected virtual void btnAnnul_Clicked (object sender, EventArgs e)
		{
			AnnulPicked (GetAnnulTitle (), GetAnnulQuestion (), GetAnnulMultipleTitle (), GetAnnulMultipleQuestion, operation => operation.Annul (), operation => operation.FormattedOperationNumber);
		}
	}
}
