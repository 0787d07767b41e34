/*
 * Adds a "Last operations" tab to the partner editor that shows a summary table of the partner's
 * recent operations. The constructor builds the widgets from a Glade file and wires the check box,
 * operation type button and count combo to the application configuration. The query runs lazily
 * the first time the page is mapped, after Load has supplied a partner; changing the count or the
 * operation types reruns it with force. The query filters by partner, and by location when one
 * location can be chosen for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;
using Warehouse.Business.Entities;

[Extension ("/Warehouse/Presentation/EditNewPartnerPage")]
sealed class PartnerLastOperationsPage : EventBox, Warehouse.Presentation.Widgets.IEditNewPartnerPage
{
	[Widget] Alignment algRoot;
	[Widget] Label lblLastOperations;
	[Widget] Button btnOperationTypes;
	[Widget] Label lblLastOperationsCount;
	[Widget] ComboBox cboLastOperationsCount;
	[Widget] Alignment algLastOperations;

	readonly CheckButton _chkShowReport;
	readonly TableVisualizer _opsSummary;

	Partner _partner;
	DataQueryResult _forceReload;
	int _index;
	bool _isModelLoaded;

	public PartnerLastOperationsPage ()
	{
		// Fills the [Widget] fields from the embedded Glade resource, so every widget field is
		// used only after this call.
		ComponentHelper.LoadLocalGlade (this, ".LoginDialogs.Glade.AOX_TabPartnerOperations.glade", StringResolver.ResolveString (-1290964136));

		Add (algRoot);

		_chkShowReport = new CheckButton (Translator.GetString ("Show operations summary"));
		_chkShowReport.Show ();
		// The check box is handed to the host through VisibilityWidget and starts from the stored
		// setting.
		_chkShowReport.Active = BusinessDomain.AppConfiguration.ShowInPartnerLastOperations;
		_chkShowReport.Toggled += ChkShowReport_Toggled;

		lblLastOperations.SetText (Translator.GetString ("Last operations"));
		btnOperationTypes.Clicked += BtnChooseOperationTypes_Clicked;
		_adjustOperationTypesButtonLabel ();

		KeyValuePair<int, string>[] operationsCountValues = new[] {
			new KeyValuePair<int, string> (5, "5"),
			new KeyValuePair<int, string> (10, "10"),
			new KeyValuePair<int, string> (20, "20"),
			new KeyValuePair<int, string> (30, "30")
		};
		lblLastOperationsCount.SetText (Translator.GetString ("Show", StringResolver.ResolveString (-1290961241)));
		// Preselects the entry whose key equals the stored maximum count, from the choices 5, 10,
		// 20 and 30.
		cboLastOperationsCount.Load (operationsCountValues, "Key", "Value",
			BusinessDomain.AppConfiguration.LastOperationsMaxCount);
		cboLastOperationsCount.Changed += (o, as_) => {
			// The chosen count is stored before the requery, because the report reads the maximum
			// count from the configuration.
			BusinessDomain.AppConfiguration.LastOperationsMaxCount = (int)cboLastOperationsCount.GetSelectedValue ();
			_queryPartnerOperations (true);
		};

		// Summary of operations
		_opsSummary = new TableVisualizer ();
		_opsSummary.Show ();
		algLastOperations.Add (_opsSummary);

		// The page starts hidden when the stored setting says so; the check box handler keeps the
		// two in step.
		Visible = BusinessDomain.AppConfiguration.ShowInPartnerLastOperations;
	}

	public Widget PageLabel {
		get { return new Label (Translator.GetString ("Last operations")); }
	}

	public Widget VisibilityWidget {
		get {
			return _chkShowReport;
		}
	}

	public int Priority {
		get {
			return 4;
		}
	}

	public int Index {
		get {
			return _index;
		}
		set {
			_index = value;
		}
	}

	private void ChkShowReport_Toggled (object sender, EventArgs e)
	{
		// Persists the choice and shows or hides the page at once.
		BusinessDomain.AppConfiguration.ShowInPartnerLastOperations = _chkShowReport.Active;
		Visible = _chkShowReport.Active;
	}

	public void Load (Partner partner)
	{
		// Only stores the partner; no query runs until the page is mapped.
		_partner = partner;
	}

	public bool Validate ()
	{
		return true;
	}

	protected override void OnMapped ()
	{
		base.OnMapped ();
		// Loads data the first time the page is shown; later mappings do nothing because
		// _isModelLoaded is already set.
		_queryPartnerOperations (false);
	}

	private void _queryPartnerOperations (bool force)
	{
		if (_isModelLoaded && !force)
			return;

		// Returns without setting _isModelLoaded, so a later mapping after Load tries again.
		if (_partner == null)
			return;

		DataQuery query = _getDataQuery ();

		OperationType[] selectedOperations = _getSelectedOperationTypes ();
		if (selectedOperations.Length == 0)
		{
			_opsSummary.Initialize (new DataQueryResult (query), new VisualizerSettingsCollection (), true);
			_isModelLoaded = true;
			return;
		}

		// The report result is kept in _forceReload and reused on calls that are not forced;
		// forced calls always fetch again with the current count and types.
		if (_forceReload == null || force)
			_forceReload = BusinessDomain.DataAccessProvider.ReportOperationsSummary (query,
				BusinessDomain.AppConfiguration.LastOperationsMaxCount, selectedOperations);
		_opsSummary.Initialize (_forceReload, new VisualizerSettingsCollection (), true);
		_isModelLoaded = true;
	}

	private DataQuery _getDataQuery ()
	{
		DataQuery query = ReportProvider.CreateDataQuery (new DataFilter[0]);

		// Limits rows to documents whose partner id equals the loaded partner's id.
		query.Filters.Add (new DataFilter (new Warehouse.Data.DbField[] { Warehouse.Business.Entities.Document.Fields.PartnerId }) {
			Logic = DataFilterLogic.Equals,
			Values = new object[] { _partner.Id }
		});
		query.Filters.Add (new DataFilter (Warehouse.Business.Operations.Operation.Fields.PaymentDate) {
			ShowColumns = false
		});

		long currentLocationId = 0;
		// A user locked to a location uses it; otherwise a location is chosen only when exactly
		// one exists, for example three locations leave currentLocationId at 0 and no location
		// filter is added.
		if (BusinessDomain.LoggedInUser.LockedLocationId > 0)
			currentLocationId = BusinessDomain.LoggedInUser.LockedLocationId;
		else
		{
			Warehouse.Data.Model.IManageableListModel<Location> locations = Location.GetAll (null, null);
			if (locations.Count == 1)
				currentLocationId = locations [0].Id;
		}

		if (currentLocationId > 0)
		{
			query.Filters.Add (new DataFilter (Warehouse.Business.Operations.Operation.Fields.LocationId) {
				Values = new object[] { currentLocationId }
			});
			query.Filters.Add (new DataFilter (Warehouse.Business.Operations.Operation.Fields.UserId) {
				ShowColumns = false
			});
		}

		// Added with its column hidden only when both percent and value discounts are disabled.
		if (!BusinessDomain.AppConfiguration.EnablePercentDiscounts && !BusinessDomain.AppConfiguration.EnableValueDiscounts)
			query.Filters.Add (new DataFilter (Warehouse.Business.Operations.OperationDetail.Fields.CumulativeDiscount5) {
				ShowColumns = false
			});

		return query;
	}

	public void CommitChanges (Partner partner)
	{
	}

	void BtnChooseOperationTypes_Clicked (object sender, EventArgs e)
	{
		using (ChooseOperationTypes dialog = new ChooseOperationTypes (_getSelectedOperationTypes ()))
		{
			if (dialog.Run () == ResponseType.Ok)
			{
				// Stores the chosen types as their integer values joined by commas, the format
				// _getSelectedOperationTypes parses.
				string types = string.Join (",", from id in dialog.Selected
							   select ((int)id).ToString ());
				BusinessDomain.AppConfiguration.LastOperationsTypes = types;
				_adjustOperationTypesButtonLabel ();
				_queryPartnerOperations (true);
			}
		}
	}

	void _adjustOperationTypesButtonLabel ()
	{
		OperationType[] selectedOperations = _getSelectedOperationTypes ();
		if (selectedOperations.Length == 0)
		{
			btnOperationTypes.Label = Translator.GetString ("Choose types...", StringResolver.ResolveString (-1290948176));
			return;
		}

		string label = string.Join (", ", from o in selectedOperations
						 select Translator.GetOperationTypeGlobalName (o));
		// The label lists the translated type names, shortened by Str.Trim with a limit of 15.
		btnOperationTypes.Label = Str.Trim (label, 15, true);
	}

	static OperationType[] _getSelectedOperationTypes ()
	{
		string selected = BusinessDomain.AppConfiguration.LastOperationsTypes;
		// A blank or whitespace setting falls back to Invoice and Sale.
		if (string.IsNullOrWhiteSpace (selected))
			return new OperationType[] { OperationType.Invoice, OperationType.Sale };

		List<OperationType> parsed = new List<OperationType> ();
		foreach (string part in selected.Split (','))
		{
			int id;
			// Parts are trimmed, then kept only when they parse as an int that is a defined
			// OperationType; "abc" or an undefined number is skipped.
			if (int.TryParse (part.Trim (), out id) && Enum.IsDefined (typeof (OperationType), id))
				parsed.Add ((OperationType)id);
		}

		// If nothing survives parsing, for example "x,y", the same Invoice and Sale default
		// applies.
		if (parsed.Count <= 0)
			return new OperationType[] { OperationType.Invoice, OperationType.Sale };
		return parsed.ToArray ();
	}
}
