/*
 * Lets the user pick the operation type that one or more source operations are transformed into.
 * The chosen type is passed to OperationPageFactory.OpenOperationPage, and the dialog closes with
 * Ok only if that call succeeds. The constructor records the sources and whether any is a
 * ComplexProduction. The form setup shows the date, price and annul options only for saved sources
 * and builds a filterable, single-selection list of operation types. Focusing a row decides which
 * ingredient or product radio buttons appear and which is active; OK turns that choice into source
 * and target detail types and stores the last used settings. The filter entry and the list's
 * auto-filter mirror each other, and a shared flag stops their change events from echoing.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class ChooseTargetOperationDialog : DialogBase
{
	/// <summary>
	/// The operations given to the constructor, passed unchanged to OpenOperationPage on OK.
	/// </summary>
	private readonly IEnumerable<Operation> sourceOperations;
	/// <summary>
	/// True when any source is a ComplexProduction. Combined with whether the target is Production,
	/// it decides which radio buttons show and which detail types are used.
	/// </summary>
	private readonly bool containsComplexOperations;

	private ListView listView;
	/// <summary>
	/// Re-entrancy guard shared by txtFilter_OnChanged and ListView_OnAutoFilterChanged. Each
	/// handler sets it while writing to the other control, so the change event this triggers
	/// returns at once instead of bouncing back.
	/// </summary>
	private bool isFilterChanging;
	/// <summary>
	/// Pairs of operation type and display name behind the list; GetSelectedOperationType reads the
	/// Key of the focused row from here.
	/// </summary>
	private IManageableListModel<KeyValuePair<OperationType, string>> model;

	[Glade.Widget]
	private Dialog dlgChooseTargetOperation;
	[Glade.Widget]
	private Label lblFilter;
	[Glade.Widget]
	private Entry txtFilter;
	[Glade.Widget]
	private Button btnClear;
	[Glade.Widget]
	private Button btnOK;
	[Glade.Widget]
	private Button btnCancel;
	[Glade.Widget]
	private Label lblSource;
	[Glade.Widget]
	private RadioButton rbnUseIngredients;
	[Glade.Widget]
	private RadioButton rbnUseProducts;
	[Glade.Widget]
	private RadioButton rbnUseEverything;
	[Glade.Widget]
	private Alignment algDialogIcon;
	[Glade.Widget]
	private ScrolledWindow scwGrid;
	[Glade.Widget]
	private CheckButton chkUseSourceDate;
	[Glade.Widget]
	private CheckButton chkUseSourcePrices;
	[Glade.Widget]
	private CheckButton chkAnnulSource;
	[Glade.Widget]
	private Label lblHelp;

	public ChooseTargetOperationDialog(params Operation[] operations)
	{
		sourceOperations = operations;
		// With no operations the source list is empty and this flag is false.
		containsComplexOperations = operations.OfType<ComplexProduction>().Any();

		Initialize();
	}

	public override string HelpFile => Addin.HelpFile;

	public override Dialog DialogControl => dlgChooseTargetOperation;

	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, Addin.OperationTransformationGladeFile, nameof(dlgChooseTargetOperation));

		btnOK.SetChildImage(FormHelper.LoadImage("choose_target.png"), null);
		btnCancel.SetChildImage(FormHelper.LoadImage("stop.png"), null);

		txtFilter.Changed += txtFilter_OnChanged;
		// Enter in the filter box activates the current row, which ListView_OnRowActivated handles
		// exactly like OK.
		txtFilter.Activated += (o, a) => listView.ActivateRow();
		// Clear resets the list's auto-filter rather than the entry text; the entry is kept in
		// step by ListView_OnAutoFilterChanged.
		btnClear.Clicked += (o, a) => listView.SetAutoFilter(string.Empty, true);

		var image = FormHelper.LoadLocalImage("operation_transformation.png");
		dlgChooseTargetOperation.Icon = image.Pixbuf;

		image = FormHelper.LoadLocalImage("transformation_target.png");
		image.Show();
		algDialogIcon.Add(image);

		dlgChooseTargetOperation.HeightRequest = 350;
		dlgChooseTargetOperation.WidthRequest = 500;

		btnOK.Clicked += OnOkClicked;
		btnCancel.Clicked += OnCancelClicked;

		// Date, price and annul options appear only when at least one source is saved.
		var containsAllowedForAnnulment = sourceOperations.Any(o => o.State == SaveState.Saved);
		// These check states restore the values OnOkClicked saved the last time the dialog was
		// confirmed.
		chkUseSourceDate.Active = BusinessDomain.AppConfiguration.LastUseSourceDocumentDate;
		chkUseSourceDate.Visible = containsAllowedForAnnulment;
		chkAnnulSource.Visible = containsAllowedForAnnulment;
		chkUseSourcePrices.Active = BusinessDomain.AppConfiguration.LastUseSourcePrices;
		chkUseSourcePrices.Visible = containsAllowedForAnnulment;

		base.InitializeForm();
		InitializeFormStrings();
		BuildOperationGrid();
	}

	protected override void InitializeFormStrings()
	{
		dlgChooseTargetOperation.Title = Translator.GetString("Select the target operation type");

		lblFilter.SetText(Translator.GetString("Filter"));

		btnClear.SetChildLabelText(Translator.GetString("Clear"));

		btnOK.SetChildLabelText(Translator.GetString("Transform"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));

		rbnUseIngredients.Label = Translator.GetString("Create _produce operation with all ingredients");
		rbnUseProducts.Label = Translator.GetString("Create _ingredients operation with all products");
		rbnUseEverything.Label = Translator.GetString("Create _ingredients and _produce operations with all ingredients and all products");
		chkAnnulSource.Label = Translator.GetString("_Annul exact operation");
		chkUseSourceDate.Label = Translator.GetString("Use operation _date");
		chkUseSourcePrices.Label = Translator.GetString("Use operation _prices");
		lblHelp.SetText(Translator.GetString("You can find the annuled operation in the source operation's properties"));

		base.InitializeFormStrings();
	}

	public OperationType GetSelectedOperationType()
	{
		var listModel = model;
		// Returns Unknown when no row is focused, for example after a filter leaves the list
		// empty. OnOkClicked treats Unknown as nothing to do.
		if (listView.FocusedRow < 0 || listView.FocusedRow >= listModel.Count)
		{
			return OperationType.Unknown;
		}

		// The Key cell is read by property name from the model's current sorted and filtered view,
		// which is what FocusedRow indexes.
		return (OperationType)listModel[listView.FocusedRow, nameof(KeyValuePair<OperationType, string>.Key)];
	}

	protected void BuildOperationGrid()
	{
		// The list is created in code and placed inside the scrolled window loaded from Glade.
		var w1 = new global::Warehouse.Component.ListView.ListView();
		w1.Name = "";
		listView = w1;
		scwGrid.Add(listView);

		listView.Show();
		listView.AllowSelect = true;
		listView.AllowMultipleSelect = false;
		listView.CellsFucusable = false;
		listView.RulesHint = true;
		listView.SortColumnsHint = true;
		listView.RowActivated += ListView_OnRowActivated;
		listView.EnableAutoFilter = true;
		listView.AutoFilterChanged += ListView_OnAutoFilterChanged;
		listView.AutoFilterApplied += ListView_OnAutoFilterApplied;
		// The initial selection is applied when the list is realized, not during construction.
		listView.Realized += (o, a) => SelectOperation();
		listView.CellFocusIn += ListView_OnFocusIn;
		listView.GrabFocus();

		listView.ColumnController = new ColumnController
		{
			new Column(Translator.GetString("Target operation"), nameof(KeyValuePair<OperationType, string>.Value), 0.2, nameof(KeyValuePair<OperationType, string>.Value)) { MinWidth = 70 }
		};

		// Only the display name is filterable, and rows are sorted by that name in descending
		// order.
		model = new BindingListModel<KeyValuePair<OperationType, string>>(OperationPageFactory.GetOperationTypes(), true);
		model.FilterProperties.Add(nameof(KeyValuePair<OperationType, string>.Value));
		model.Sort(nameof(KeyValuePair<OperationType, string>.Value), SortDirection.Descending);
		listView.Model = model;
	}

	/// <summary>
	/// Preselects the target used last time, which OnOkClicked stored in Addin. If that type is not
	/// in the list, row 0 is used instead; an empty model leaves nothing selected.
	/// </summary>
	private void SelectOperation()
	{
		listView.Selection.Clear();

		if (listView.Model.Count <= 0)
		{
			return;
		}

		var lastTargetOperationType = Addin.LastTransformationTargetOperationType;
		var index = model.IndexOf(o => o.Key == lastTargetOperationType);
		if (index < 0)
		{
			index = 0;
		};
		listView.Selection.Select(index);
		listView.FocusRow(index, scrollToRow: true);
	}

	private void ListView_OnFocusIn(object sender, CellEventArgs args)
	{
		var isProductionTarget = GetSelectedOperationType() == OperationType.Production;
		// True when exactly one of the two flags holds. Complex sources with a non-Production
		// target give true and the label "Use my products". Plain sources with a Production target
		// give true and "Use my ingredients". Complex sources with a Production target show only
		// rbnUseEverything, and plain sources with another target show no options.
		var isExplicitProductionTarget = containsComplexOperations != isProductionTarget;

		if (isExplicitProductionTarget)
		{
			lblSource.SetText(containsComplexOperations ?
				Translator.GetString("Use my _products:") :
				Translator.GetString("Use my _ingredients:"));
		}

		lblSource.Visible = isExplicitProductionTarget;
		rbnUseIngredients.Visible = isExplicitProductionTarget;
		rbnUseProducts.Visible = isExplicitProductionTarget;
		rbnUseEverything.Visible = containsComplexOperations && isProductionTarget;

		// The active option is picked from the visible ones in the order everything, products,
		// ingredients. Because the products and ingredients buttons are shown together, products
		// becomes the default whenever that pair appears.
		if (rbnUseEverything.Visible)
		{
			rbnUseEverything.Active = true;
			return;
		}

		if (rbnUseProducts.Visible)
		{
			rbnUseProducts.Active = true;
			return;
		}

		if (rbnUseIngredients.Visible)
		{
			rbnUseIngredients.Active = true;
			return;
		}
	}

	private void txtFilter_OnChanged(object sender, EventArgs args)
	{
		if (isFilterChanging)
		{
			return;
		}

		isFilterChanging = true;

		listView.AutoFilterValue = txtFilter.Text;

		isFilterChanging = false;
	}

	private void ListView_OnAutoFilterChanged(object sender, EventArgs args)
	{
		if (isFilterChanging)
		{
			return;
		}

		isFilterChanging = true;

		txtFilter.Text = listView.AutoFilterValue;

		isFilterChanging = false;
	}

	/// <summary>
	/// Runs after each filter pass. It focuses the first remaining row and enables OK; if nothing
	/// matches, it clears the focused cell and disables OK.
	/// </summary>
	private void FocusFirstSelected()
	{
		listView.Selection.Clear();

		if (listView.Model.Count > 0)
		{
			listView.Selection.Select(0);
			listView.FocusRow(0, true);

			btnOK.Sensitive = true;
		}
		else
		{
			listView.FocusedCell = CellPosition.Empty;

			btnOK.Sensitive = false;
		}
	}

	protected void OnOkClicked(object o, EventArgs args)
	{
		var targetOperationType = GetSelectedOperationType();
		if (targetOperationType == OperationType.Unknown)
		{
			return;
		}

		// Annulling needs confirmation; any answer other than Yes aborts before any setting is
		// saved.
		if (chkAnnulSource.Active &&
			Message.ShowDialog(
				Translator.GetString("You are about to complete the current operation and create a new one."),
				string.Empty,
				Translator.GetString("Annul current operation and create a new one"),
				null, MessageButtons.YesNo) != ResponseType.Yes)
		{
			return;
		}

		BusinessDomain.FeedbackProvider.TrackEvent("UI", "Used transform operations dialog:", null);

		var targetIsProduction = (targetOperationType == OperationType.Production);
		// Both detail types start as Source. Choosing everything, or sending complex sources to
		// Production, switches both to All. With the products option, complex sources switch the
		// source side to Products, otherwise the target side. Example: one plain operation to
		// Production with products active gives Source and Products.
		var sourceDetailsType = OperationDetailsType.Source;
		var targetDetailsType = OperationDetailsType.Source;
		if (rbnUseEverything.Visible && rbnUseEverything.Active
			|| (containsComplexOperations && targetIsProduction))
		{
			sourceDetailsType = OperationDetailsType.All;
			targetDetailsType = OperationDetailsType.All;
		}
		else if (rbnUseProducts.Visible && rbnUseProducts.Active)
		{
			if (containsComplexOperations)
			{
				sourceDetailsType = OperationDetailsType.Products;
			}
			else
			{
				targetDetailsType = OperationDetailsType.Products;
			}
		}

		// The options are saved before the page is opened, so they persist even when
		// OpenOperationPage returns false and the dialog stays open.
		BusinessDomain.AppConfiguration.LastUseSourceDocumentDate = chkUseSourceDate.Active;
		BusinessDomain.AppConfiguration.LastUseSourcePrices = chkUseSourcePrices.Active;
		Addin.LastTransformationTargetOperationType = targetOperationType;
		if (OperationPageFactory.OpenOperationPage(sourceOperations, targetOperationType, sourceDetailsType, targetDetailsType, chkAnnulSource.Active, chkUseSourceDate.Active, chkUseSourcePrices.Active, true))
		{
			dlgChooseTargetOperation.Respond(ResponseType.Ok);
		}
	}

	protected void OnCancelClicked(object o, EventArgs args)
	{
		dlgChooseTargetOperation.Respond(ResponseType.Cancel);
	}

	private void ListView_OnRowActivated(object sender, Warehouse.Data.RowActivatedArgs args)
	{
		// Row activation acts as OK; OnOkClicked does not read its sender or arguments, so nulls
		// are passed.
		OnOkClicked(null, null);
	}

	private void ListView_OnAutoFilterApplied(object sender, EventArgs args)
	{
		FocusFirstSelected();
	}
}
