/*
 * Adds an operation-status drop-down and extra columns to the operation chooser. CustomizeFilter
 * puts the drop-down beside the search entry, preselected from the saved query for the key;
 * GetFilter later copies the selection into a new query; AddAddonColumns adds the columns. The
 * status parts run only when showStatus is true, and GetFilter does nothing until the drop-down
 * exists.
 */
using Gtk;
using Warehouse.Data;
using System;
using Warehouse.Business.Entities;
using System.Linq;
using Warehouse.Component.ListView;
using Warehouse.Component;
using Mono.Addins;
using Warehouse.Presentation;
using Warehouse.Business;
using Action = System.Action;

[Extension ("/Warehouse/Presentation/OperationChoose/Customizer")]
internal sealed class OperationChooseCustomizer: IOperationChooseCustomizer
{
	bool showStatus;
	ComboBox status;
	#region IOperationChooseCustomizer Members

	public int Order {
		get {
			return 1;
		}
	}

	public void CustomizeFilter (Entry entry, string key, Action act)
	{
		if (!showStatus)
			return;
		int filter = -1;

		DataQuery dq;
		if (DocumentQueryState.TryGetByClass (key, out dq)) {
			var item = dq.Filters.FirstOrDefault (o => o.FilteredFields.Any (f => f == DataField.OperationStatus));
			if (item != null && item.Values.Length != 0 && item.Values [0] != null) {
				// The first saved status value is preselected, so a stored 2 selects 2, while a
				// missing, null or non-numeric value leaves -1.
				if (!int.TryParse (item.Values [0].ToString (), out filter))
					filter = -1;
			}
		}
		FormHelper.WrapWidget (entry, e => {
			
			status = new ComboBox ();
			status.Load (Translator.GetAllOperationStatusFilters (), "Key", "Value", filter);
			status.Changed += delegate {
				// Any change of status re-runs the chooser's callback so the list refreshes.
				act();
			};
			
			var hbox = new HBox ();
			hbox.Spacing = 4;
			hbox.PackStart (e, true, true, 0);
			hbox.PackStart (status, false, true, 0);
			hbox.ShowAll ();

			return hbox;
		});
	}

	public void GetFilter (Warehouse.Data.DataQuery dq)
	{
		if (status == null)
			return;
		var val = status.GetSelectedValue ();
		// The status filter is always added, but a selection of -1 marks it invalid.
		dq.Filters.Add (new DataFilter (DataField.OperationStatus) { Values = new[] { val }, IsValid = ((int)val) != -1});
	}

	public void AddAddonColumns (ColumnController columns)
	{
		columns.EnableColumnMenu = true;
		// The Id column goes first and stays hidden until the user shows it from the column menu
		// enabled above.
		columns.Insert(0, new Column(Translator.GetString("Id"), new RelatedDocumentsCell(), 0.10){
			MinWidth = 50, UserShowable = true, Visible = false
		});

		if (showStatus) {
			columns.Add (new Column (Translator.GetReportFieldColumnName(DataField.OperationStatus), new CellTextLazyOperationStatus (), 0.10) { 
				MinWidth = 70
			});
		}

	}

	#endregion
}
