/*
 * Dialog that lists device commands, shows a settings panel for the selected command and runs it
 * on request. The list holds the commands supported by the sales data controller driver, or by the
 * cash receipt printer driver when there is none, that have a registered panel type. Scenario
 * values 106 to 122 are appended to this list. Focusing a row swaps in a new panel from
 * DeviceCommandRegistry, and Execute runs whichever panel is shown. The filter entry and the
 * list's auto-filter copy their values to each other, and a shared flag stops each copy from
 * echoing back.
 */
using System.Collections.Generic;

internal sealed class FiscalManagerDialog : Warehouse.Presentation.Dialogs.DialogBase
{
	/// <summary>
	/// Rows are pairs of a command value and its translated name, backed by the commands list
	/// below.
	/// </summary>
	private Warehouse.Data.Model.BindingListModel<System.Collections.Generic.KeyValuePair<Warehouse.Data.DeviceCommands, string>> listModel;
	[Glade.Widget]
	private Gtk.Dialog dlgFiscalManager;
	[Glade.Widget]
	private Gtk.Button btnClose;
	[Glade.Widget]
	private Gtk.Alignment algGrid;
	[Glade.Widget]
	private Gtk.Label lblCommandName;
	[Glade.Widget]
	private Gtk.Alignment algCommandPanel;
	[Glade.Widget]
	private Gtk.Label lblFilter;
	[Glade.Widget]
	private Gtk.Entry txtFilter;
	[Glade.Widget]
	private Gtk.Button btnExecute;
	private Warehouse.Component.ListView.ListView commandsList;
	/// <summary>
	/// Holds the command whose panel is shown, so that refocusing the same command keeps the panel
	/// and the values entered in it.
	/// </summary>
	private Warehouse.Data.DeviceCommands currentCommand;
	/// <summary>
	/// Null until a row is first focused, and Execute does nothing while it is null.
	/// </summary>
	private DeviceCommandTable commandTable;
	/// <summary>
	/// Set while one filter control is being updated from the other, so that the resulting Changed
	/// event returns at once instead of bouncing back.
	/// </summary>
	private bool filterUpdating;
	private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Warehouse.Data.DeviceCommands, string>> commands = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Warehouse.Data.DeviceCommands, string>>();

	public FiscalManagerDialog()
	{
		Initialize();
	}

	public override Gtk.Dialog DialogControl
	{
		get
		{
			return dlgFiscalManager;
		}
	}

	public override string HelpFile
	{
		get
		{
			return LocalizedStrings.Get(1678794699);
		}
	}

	protected override void InitializeForm()
	{
		// The Glade-bound widget fields used in the following lines are filled by this load, so it
		// must come first.
		Warehouse.Component.ComponentHelper.LoadLocalGlade(this, LocalizedStrings.Get(1678794658), LocalizedStrings.Get(1678794644));
		Warehouse.Component.GtkExtensions.SetChildImage(btnClose, Warehouse.Presentation.FormHelper.LoadImage(LocalizedStrings.Get(1678794349)), null);
		Warehouse.Component.GtkExtensions.SetChildLabelText(btnExecute, Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794308), null), false);
		Warehouse.Component.GtkExtensions.SetChildLabelText(btnClose, Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794322), null), false);
		Warehouse.Component.GtkExtensions.SetText(lblFilter, Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794334), null));
		dlgFiscalManager.Title = Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794285), null);
		btnClose.Clicked += new System.EventHandler(OnBtnCloseClicked);
		btnExecute.Clicked += new System.EventHandler(OnBtnExecuteClicked);
		txtFilter.Changed += new System.EventHandler(OnTxtFilterChanged);
		base.InitializeForm();
		InitializeCommandForm();
	}

	private void InitializeCommandForm()
	{
		Warehouse.Business.Devices.IConnectableDevice device = Warehouse.Business.BusinessDomain.DeviceManager.SalesDataControllerDriver;
		// If both drivers are null, reading SupportedCommands throws.
		Warehouse.Business.Devices.IConnectableDevice driver = device ?? Warehouse.Business.BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
		foreach (Warehouse.Data.DeviceCommands cmd in driver.SupportedCommands)
		{
			// A command whose registry lookup or name translation throws
			// ArgumentOutOfRangeException is left out silently and the loop goes on.
			try
			{
				if (DeviceCommandRegistry.GetCommandTypes().ContainsKey(cmd))
				{
					commands.Add(new System.Collections.Generic.KeyValuePair<Warehouse.Data.DeviceCommands, string>(cmd, Warehouse.Business.Translator.GetCommandName(cmd)));
				}
			}
			catch (System.ArgumentOutOfRangeException)
			{
			}
		}
		// The seventeen values 106 through 122 are added without checking driver support or the
		// registry, after the driver's commands.
		for (int code = 106; code <= 122; code++)
		{
			Warehouse.Data.DeviceCommands scenario = (Warehouse.Data.DeviceCommands)code;
			commands.Add(new System.Collections.Generic.KeyValuePair<Warehouse.Data.DeviceCommands, string>(scenario, Warehouse.Business.Translator.GetCommandName(scenario)));
		}
		listModel = new Warehouse.Data.Model.BindingListModel<System.Collections.Generic.KeyValuePair<Warehouse.Data.DeviceCommands, string>>(commands);
		commandsList = new Warehouse.Component.ListView.ListView { Name = LocalizedStrings.Get(1678794240) };
		Gtk.ScrolledWindow scrolledWindow = new Gtk.ScrolledWindow();
		scrolledWindow.HscrollbarPolicy = Gtk.PolicyType.Automatic;
		scrolledWindow.VscrollbarPolicy = Gtk.PolicyType.Automatic;
		scrolledWindow.Add(commandsList);
		algGrid.Add(scrolledWindow);
		scrolledWindow.Show();
		commandsList.Show();
		Warehouse.Component.ListView.ColumnController columnController = new Warehouse.Component.ListView.ColumnController();
		Warehouse.Component.ListView.Column column = new Warehouse.Component.ListView.Column(Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794253), null), LocalizedStrings.Get(1678790875), 0.2d, LocalizedStrings.Get(1678790875));
		column.MinWidth = 70;
		column.ListCell.IsEditable = false;
		columnController.Add(column);
		// Filtering uses the same property that the single column displays.
		listModel.FilterProperties.Add(new string[]
		{
			LocalizedStrings.Get(1678790875)
		});
		commandsList.ColumnController = columnController;
		commandsList.Model = listModel;
		commandsList.AllowSelect = true;
		commandsList.AllowMultipleSelect = false;
		commandsList.CellsFucusable = false;
		commandsList.RulesHint = true;
		commandsList.SortColumnsHint = true;
		// Once the list is realized, the first row is focused and selected.
		commandsList.Realized += delegate(object o, System.EventArgs args)
		{
			GrabListFocus();
		};
		commandsList.CellFocusIn += OnListCellFocusIn;
		commandsList.CellKeyPressEvent += new Warehouse.Component.ListView.CellKeyPressEventHandler(OnListCellKeyPress);
		commandsList.EnableAutoFilter = true;
		commandsList.AutoFilterChanged += new System.EventHandler(OnListAutoFilterChanged);
		commandsList.AutoFilterApplied += new System.EventHandler(OnListAutoFilterApplied);
		commandsList.SortApplied += new System.EventHandler(OnListSortApplied);
	}

	private void OnListCellFocusIn(object sender, Warehouse.Component.ListView.CellEventArgs args)
	{
		// The command value is read through a row property that the column does not display; if it
		// matches the shown command, nothing is rebuilt.
		Warehouse.Data.DeviceCommands command = (Warehouse.Data.DeviceCommands)listModel[args.Cell.Row, LocalizedStrings.Get(1678792732)];
		if (command == currentCommand)
		{
			return;
		}
		currentCommand = command;
		// Children are removed from last to first so that each index stays valid as the panel
		// empties.
		for (int i = algCommandPanel.Children.Length - 1; i >= 0; i--)
		{
			algCommandPanel.Remove(algCommandPanel.Children[i]);
		}
		// A fresh panel is created on every change, so values typed into the previous panel are
		// discarded.
		commandTable = DeviceCommandRegistry.CreateCommand(command);
		algCommandPanel.Add(commandTable);
		algCommandPanel.ShowAll();
		Warehouse.Component.GtkExtensions.SetText(lblCommandName, Warehouse.Business.Translator.GetCommandName(command));
	}

	private void OnListCellKeyPress(object sender, Warehouse.Component.ListView.CellKeyPressEventArgs args)
	{
		// The arrow keys move a single selection one row at a time, clearing the old selection
		// quietly first. The first and last rows are limits: with 5 rows and row 4 focused, Down
		// does nothing.
		switch (args.GdkKey)
		{
		case Gdk.Key.Up:
		case Gdk.Key.KP_Up:
		{
			if (commandsList.FocusedRow > 0)
			{
				commandsList.Selection.QuietClear();
				commandsList.Selection.Select(commandsList.FocusedRow - 1);
			}
			break;
		}
		case Gdk.Key.Down:
		case Gdk.Key.KP_Down:
		{
			if (commandsList.FocusedRow < commandsList.Model.Count - 1)
			{
				commandsList.Selection.QuietClear();
				commandsList.Selection.Select(commandsList.FocusedRow + 1);
			}
			break;
		}
		}
	}

	private void OnListAutoFilterChanged(object sender, System.EventArgs args)
	{
		if (filterUpdating)
		{
			return;
		}
		filterUpdating = true;
		// The auto-filter typed into the list is mirrored into the filter entry.
		txtFilter.Text = commandsList.AutoFilterValue;
		filterUpdating = false;
	}

	private void GrabListFocus()
	{
		commandsList.GrabFocus();
		// When no rows are left, for example after a filter that matches nothing, the list only
		// takes focus.
		if (listModel.Count <= 0)
		{
			return;
		}
		commandsList.Selection.Select(0);
		commandsList.FocusRow(0, true);
	}

	private void OnTxtFilterChanged(object sender, System.EventArgs args)
	{
		if (filterUpdating)
		{
			return;
		}
		filterUpdating = true;
		// Text typed in the entry becomes the list's auto-filter, which in turn raises
		// AutoFilterApplied and refocuses the first row.
		commandsList.AutoFilterValue = txtFilter.Text;
		filterUpdating = false;
	}

	private void OnBtnCloseClicked(object sender, System.EventArgs args)
	{
		dlgFiscalManager.Respond(Gtk.ResponseType.Close);
	}

	private void OnBtnExecuteClicked(object sender, System.EventArgs args)
	{
		// Runs the panel of the last focused command.
		commandTable?.ExecuteCommand();
	}

	private void OnListAutoFilterApplied(object sender, System.EventArgs args)
	{
		// After filtering or sorting, the first row is focused and selected again.
		GrabListFocus();
	}

	private void OnListSortApplied(object sender, System.EventArgs args)
	{
		GrabListFocus();
	}
}
