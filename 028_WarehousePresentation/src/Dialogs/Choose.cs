using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Reporting;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Base of the dialogs that list entities of one kind for the user to pick, filtered by a text
	/// and, where the entities are dated, by a date range; <see cref="choiceType"/> says what they
	/// are picked for. A derived dialog calls Initialize; the grid is loaded once it is shown.
	/// </summary>
	public abstract class Choose : DialogBase
	{
		protected Dialog dlgChoose;
		protected Alignment algDialogIcon;
		protected Table tableFilter;
		protected Label lblFilter;
		protected Entry txtFilter;
		protected Button btnClear;
		/// <summary>Empty labels beside the grid whose size requests set the grid's least size.</summary>
		protected Label lblGridWidth;
		protected Label lblGridHeight;
		protected ListView grid;
		protected VBox vbxAdditionalButtons;
		protected Alignment algAdditionalButtons;
		/// <summary>The pane beside the grid where a chooser shows a preview of the focused entity (hidden at first), and the box the preview goes in.</summary>
		protected Alignment algPreview;
		protected Alignment algPreviewWidget;
		protected bool disposed;
		protected Button btnOK;
		protected Button btnCancel;
		protected ReportFilterDateRange reportFilterDateRange;

		protected readonly DocumentChoiceType choiceType;
		/// <summary>The name the chooser's last query is kept under (DocumentQueryState).</summary>
		protected string queryStateKey;
		protected bool readOnlyView;

		public override Dialog DialogControl => dlgChoose;

		/// <summary>Whether what was picked is to be opened only for viewing.</summary>
		public bool ReadOnlyView => readOnlyView;

		/// <summary>Where other parts add their buttons for the listed entities.</summary>
		public Box AdditionalButtons => vbxAdditionalButtons;

		/// <summary>The restriction that editing the listed entities needs; null for none.</summary>
		public virtual string EditPermissionKey => null;

		/// <summary>Tells (ChooseOperation.Exported) that the operations of these partners were exported.</summary>
		public void OnExported (IEnumerable<long> partnerIds)
		{
			ChooseOperation.OnExported (this, partnerIds);
		}

		public abstract IList<object> SelectedObjects { get; }

		public abstract IList<object> AllVisibleObjects { get; }

		protected Choose (DocumentChoiceType choiceType)
		{
			this.choiceType = choiceType;
		}

		protected override void InitializeForm ()
		{
			dlgChoose = new Dialog { Name = "dlgChoose", BorderWidth = 6 };
			algDialogIcon = new Alignment (0.5f, 0.5f, 0, 0) { Name = "algDialogIcon" };
			lblFilter = new Label { Name = "lblFilter", Xalign = 0 };
			txtFilter = new Entry { Name = "txtFilter" };
			txtFilter.Changed += txtFilter_Changed;
			btnClear = AddButton (null, "btnClear", btnClear_Clicked);
			tableFilter = new Table (3, 3, false) { Name = "tableFilter", ColumnSpacing = 6, RowSpacing = 4 };
			tableFilter.Attach (lblFilter, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tableFilter.Attach (txtFilter, 1, 2, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tableFilter.Attach (btnClear, 2, 3, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			queryStateKey = GetQueryStateKey (choiceType) ?? GetType ().FullName + choiceType;
			CreateFilters ();
			var hboTop = new HBox (false, 6);
			hboTop.PackStart (algDialogIcon, false, false, 0);
			hboTop.PackStart (tableFilter, true, true, 0);

			grid = new ListView { Name = "grid", AllowMultipleSelect = true };
			grid.CellButtonPressEvent += grid_CellButtonPressEvent;
			grid.Realized += GridOnRealized;
			lblGridWidth = new Label ();
			lblGridHeight = new Label ();
			var tblGrid = new Table (2, 2, false);
			tblGrid.Attach (lblGridWidth, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tblGrid.Attach (lblGridHeight, 0, 1, 1, 2, AttachOptions.Shrink, AttachOptions.Fill, 0, 0);
			tblGrid.Attach (grid, 1, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 0);
			vbxAdditionalButtons = new VBox (false, 4);
			algAdditionalButtons = new Alignment (0, 0, 1, 1) { vbxAdditionalButtons };
			algPreviewWidget = new Alignment (0, 0, 1, 1);
			algPreview = new Alignment (0, 0, 1, 1) { algPreviewWidget };
			var hboGrid = new HBox (false, 6);
			hboGrid.PackStart (tblGrid, true, true, 0);
			hboGrid.PackStart (algPreview, true, true, 0);
			hboGrid.PackStart (algAdditionalButtons, false, false, 0);

			dlgChoose.VBox.Spacing = 6;
			dlgChoose.VBox.PackStart (hboTop, false, true, 0);
			dlgChoose.VBox.PackStart (hboGrid, true, true, 0);
			dlgChoose.VBox.ShowAll ();
			algPreview.Hide ();
			btnCancel = AddButton (dlgChoose.ActionArea, "btnCancel", btnCancel_Clicked);
			btnOK = AddButton (dlgChoose.ActionArea, "btnOK", btnOK_Clicked);
			dlgChoose.ActionArea.ShowAll ();
			base.InitializeForm ();
		}

		protected static Button AddButton (Box box, string name, EventHandler clicked)
		{
			var button = new Button { Name = name };
			button.Add (new Label ());
			button.Clicked += clicked;
			box?.PackStart (button, false, false, 0);
			return button;
		}

		/// <summary>The name the chooser's last query is kept under for the choice type; null for the chooser's class and the type.</summary>
		protected virtual string GetQueryStateKey (DocumentChoiceType choiceType)
		{
			return null;
		}

		/// <summary>Puts the date range filter under the text filter, set as the chooser's last query left it.</summary>
		protected virtual void CreateFilters ()
		{
			reportFilterDateRange = GetDateRangeFilter ();
			if (reportFilterDateRange == null)
				return;

			if (DocumentQueryState.TryGetByClass (queryStateKey, out DataQuery last) && last.Filters.Count > 0)
				reportFilterDateRange.SetDataFilter (last.Filters [0]);
			else if (GetDefaultDateRangeFilter () is DataFilter byDefault)
				reportFilterDateRange.SetDataFilter (byDefault);
			tableFilter.Attach (reportFilterDateRange.Label, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tableFilter.Attach (reportFilterDateRange.EntryWidget, 1, 3, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			reportFilterDateRange.FilterChanged += OnReportFilterDateRangeOnFilterChanged;
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			lblFilter.SetText (Translator.GetString ("Filter:"));
			btnClear.SetChildLabelText (Translator.GetString ("Clear"));
			btnOK.SetChildLabelText (Translator.GetString ("OK"));
			btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
		}

		/// <summary>The date range a chooser starts with when no last query is kept; null for none.</summary>
		protected virtual DataFilter GetDefaultDateRangeFilter ()
		{
			return null;
		}

		/// <summary>The filter of the entities' dates; null where they are not dated.</summary>
		protected virtual ReportFilterDateRange GetDateRangeFilter ()
		{
			return new ReportFilterDateRange (true, true, DataFilterLabel.Date, DataField.OperationDate);
		}

		/// <summary>The query the entities are read with: the date range chosen, if any.</summary>
		protected virtual DataQuery GetFilter ()
		{
			var query = new DataQuery ();
			if (reportFilterDateRange != null)
				query.Filters.Add (reportFilterDateRange.GetDataFilter ());
			return query;
		}

		/// <summary>Sets the grid's columns.</summary>
		protected virtual void InitializeGrid ()
		{
		}

		/// <summary>Loads the grid once it is on the screen, so that a slow read shows over the dialog.</summary>
		protected virtual void GridOnRealized (object sender, EventArgs e)
		{
			RefreshEntities ();
		}

		protected void OnReportFilterDateRangeOnFilterChanged (object sender, EventArgs e)
		{
			if (grid.IsRealized)
				RefreshEntities ();
		}

		/// <summary>Reads the entities again and shows them.</summary>
		protected abstract void RefreshEntities ();

		protected abstract void txtFilter_Changed (object sender, EventArgs e);

		void grid_CellButtonPressEvent (object sender, CellButtonPressEventArgs args)
		{
			if (args.EventButton.Type == Gdk.EventType.TwoButtonPress)
				btnOK_Clicked (sender, args);
		}

		/// <summary>Empties the text filter and the date range.</summary>
		protected virtual void btnClear_Clicked (object sender, EventArgs e)
		{
			txtFilter.Text = string.Empty;
			reportFilterDateRange?.ClearFilter ();
		}

		protected virtual void btnCancel_Clicked (object sender, EventArgs e)
		{
			dlgChoose.Respond (ResponseType.Cancel);
		}

		protected virtual void btnOK_Clicked (object sender, EventArgs e)
		{
			if (SelectedObjects.Count > 0)
				dlgChoose.Respond (ResponseType.Ok);
		}

		public override void Dispose ()
		{
			disposed = true;
			base.Dispose ();
		}

		/// <summary>Closes the dialog as cancelled; false, so that it runs once from a timeout.</summary>
		protected bool CancelDialog ()
		{
			dlgChoose.Respond (ResponseType.Cancel);
			return false;
		}
	}

	/// <summary>A <see cref="Choose"/> dialog of the entities of type T in <see cref="entities"/>, which GetEntities fills.</summary>
	public abstract class Choose<T> : Choose
	{
		protected IManageableListModel<T> entities;

		protected Choose (DocumentChoiceType choiceType) : base (choiceType)
		{
		}

		/// <summary>The selected rows' entities, or the focused row's when none is selected.</summary>
		public T [] SelectedItems
		{
			get
			{
				if (entities == null || grid == null)
					return new T [0];
				int [] rows = grid.Selection.Count > 0 ? grid.Selection.OrderBy (row => row).ToArray () :
					grid.FocusedRow >= 0 ? new [] { grid.FocusedRow } : new int [0];
				return rows.Where (row => row < entities.Count).Select (row => entities [row]).ToArray ();
			}
		}

		/// <summary>The focused row's entity, or the first selected one.</summary>
		public T SelectedItem
		{
			get
			{
				if (entities != null && grid != null && grid.FocusedRow >= 0 && grid.FocusedRow < entities.Count)
					return entities [grid.FocusedRow];
				return SelectedItems.FirstOrDefault ();
			}
		}

		public override IList<object> SelectedObjects => SelectedItems.Cast<object> ().ToList ();

		public override IList<object> AllVisibleObjects => entities == null ? new List<object> () : entities.Cast<object> ().ToList ();

		/// <summary>Filters what a derived dialog read into <see cref="entities"/> by the text typed.</summary>
		protected virtual void GetEntities ()
		{
			entities?.SetFilter (txtFilter.Text);
		}

		protected override void RefreshEntities ()
		{
			GetEntities ();
			DocumentQueryState.SetByClass (queryStateKey, GetFilter ());
			grid.Model = entities;
			SelectFirstRow ();
		}

		protected override void txtFilter_Changed (object sender, EventArgs e)
		{
			if (entities == null)
				return;
			entities.SetFilter (txtFilter.Text);
			grid.Model = entities;
			SelectFirstRow ();
		}

		/// <summary>The texts AnnulPicked asks with; the choosers of each kind of document override them.</summary>
		protected virtual string GetAnnulTitle ()
		{
			return Translator.GetString ("Annul");
		}

		protected virtual string GetAnnulQuestion ()
		{
			return Translator.GetString ("Do you want to annul the selected document?");
		}

		protected virtual string GetAnnulMultipleTitle ()
		{
			return GetAnnulTitle ();
		}

		protected virtual string GetAnnulMultipleQuestion (int count)
		{
			return string.Format (Translator.GetString ("Do you want to annul the {0} selected documents?"), count);
		}

		/// <summary>Asks whether the picked entities are to be annulled (one question for one, another for several), annuls each and lists the rest.</summary>
		protected void AnnulPicked (string title, string question, string multipleTitle, Func<int, string> multipleQuestion, Action<T> annul, Func<T, string> name)
		{
			T [] selected = SelectedItems;
			if (selected.Length == 0)
				return;

			ResponseType answer = selected.Length == 1
				? Message.ShowQuestionDialog (title, question)
				: Message.ShowQuestionDialog (multipleTitle, multipleQuestion (selected.Length));
			if (answer != ResponseType.Yes)
				return;

			foreach (T entity in selected)
				try {
					annul (entity);
				} catch (Exception ex) {
					MessageError.ShowDialog (string.Format (Translator.GetString ("The document {0} could not be annulled."), name (entity)), ErrorSeverity.Error, ex);
				}
			RefreshEntities ();
		}

		protected virtual void SelectFirstRow ()
		{
			grid.Selection.Clear ();
			if (entities == null || entities.Count == 0)
				return;
			grid.Selection.Select (0);
			grid.FocusRow (0);
		}
	}
}
