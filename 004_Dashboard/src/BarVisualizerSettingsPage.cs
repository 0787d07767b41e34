/*
 * Builds and runs the settings page for the bar chart visualizer: a three-tab notebook for data
 * fields, appearance and legend, registered with Mono.Addins so the host can discover it.
 * LoadSettings fills the combo boxes from the visible columns of a query result and selects the
 * stored values. It also sets the sliders, toggles and legend panel, then keeps that settings
 * object in the settings field. SaveCurrentSettings copies the widget state back into that same
 * object, which both CurrentSettings and SaveSettings hand out. Two sets of toggle buttons act as
 * radio groups, guarded by the shared isLockedGTK flag against re-entry.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Dashboard.Controls.BarChart;
using Warehouse.Dashboard.Visualization;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;

/// <summary>
/// Registers the page at this extension path so the add-in host can list it among the visualization
/// settings pages.
/// </summary>
[Extension("/Warehouse/Presentation/VisualizationSettings")]
internal sealed class BarVisualizerSettingsPage : VisualizerSettingsPageBase
{
	/// <summary>
	/// Holds the three tabs built in the constructor and is exposed through NotebookWidget.
	/// </summary>
	private readonly Notebook	notebook;
	/// <summary>
	/// Stays null until LoadSettings stores one or CurrentSettings creates one; SaveSettings writes
	/// into it without a null check, so one of those must run first.
	/// </summary>
	private BarVisualizerSettings settings;

	private ComboBox	groupByBox;
	/// <summary>
	/// Only firstValueBox requires a real column; the other four also offer a "-- Select data --"
	/// entry, as loaded in LoadSettings.
	/// </summary>
	private ComboBox	firstValueBox, secondValueBox, thirdValueBox, fourthValueBox, fifthValueBox;

	private ComboBox	groupByUnitBox;
	private ComboBox	overlapByUnitBox;

	private HScale		horizontalRotateBar;
	private HScale		verticalRotateBar;

	private ToggleButton	verticalToggle;
	private ToggleButton	horizontalToggle;

	private ToggleButton	clusterToggle;
	private ToggleButton	zClusterToggle;
	private ToggleButton	stackToggle;
	private ToggleButton	percentageToggle;

	private readonly LegendSettingsPanel legendPanel;

	/// <summary>
	/// Set while a toggle handler changes other toggles, because setting Active raises Toggled
	/// again and would otherwise recurse.
	/// </summary>
	private bool isLockedGTK = false;

	public BarVisualizerSettingsPage()
	{
		// Tab order is parameters, appearance, legend; the legend panel is created after the first
		// two pages are built.
		notebook = new Notebook();
		notebook.AppendPage(BuildVisualizerParametersPage(), CreateNewTabLabel(Translator.GetString("Visualizer Properties")));
		notebook.AppendPage(BuildAppearanceParametersPage(), CreateNewTabLabel(Translator.GetString("Appearance")));

		legendPanel = new LegendSettingsPanel
		{
			LeftPadding = 4,
			RightPadding = 4,
			TopPadding = 4,
			BottomPadding = 4
		};
		legendPanel.Show();

		// The legend panel is wrapped in an EventBox like the other two pages, which their
		// builders also return inside EventBoxes.
		EventBox eventBox = new EventBox();
		eventBox.Add(legendPanel);
		eventBox.Show();

		notebook.AppendPage(eventBox, CreateNewTabLabel(Translator.GetString("Legend")));
		notebook.Show();

		Alignment al = new Alignment(0, 0, 1, 1)
		{
			LeftPadding = 4,
			RightPadding = 4,
			TopPadding = 4,
			BottomPadding = 4
		};

		al.Show();

		al.Add(notebook);

		// Adds the padded notebook as this page's only child, so the page shows nothing but the
		// notebook.
		Add(al);
	}

	public override Widget PageLabel
	{
		get
		{
			// Builds a new widget tree on every get, so each caller receives its own label widget.
			VBox vbox = new VBox();

			Image image = ComponentHelper.LoadImage(this.GetType().Assembly,
				"Warehouse.Dashboard.Templates.Resources.DbLog_Res.BarLarge_Img");
			vbox.PackStart(image, false, true, 0);
			image.Show();

			// This empty 40 by 1 label only reserves a minimum width of 40 under the icon so short
			// captions don't shrink the tab.
			Label imageLabel = new Label
			{
				WidthRequest = 40,
				HeightRequest = 1
			};

			vbox.PackStart(imageLabel, false, true, 0);
			imageLabel.Show();

			Label label = new Label
			{
				Text = Translator.GetString("Bar chart")
			};

			vbox.PackStart(label, false, true, 0);
			label.Show();

			Alignment al = new Alignment(0, 0, 1, 1)
			{
				LeftPadding = 2,
				RightPadding = 2,
				TopPadding = 2,
				BottomPadding = 2
			};

			al.Add(vbox);
			vbox.Show();

			return al;
		}
	}

	public override Gtk.Notebook NotebookWidget
	{
		get { return notebook; }
	}

	public override string VisualizerTypeName
	{
		// Ties this page to the BarVisualizer type by its assembly-qualified name.
		get { return typeof(BarVisualizer).AssemblyQualifiedName; }
	}

	public override VisualizerSettingsBase CurrentSettings
	{
		get
		{
			// Creates a default settings object if none was loaded, then overwrites it from the
			// widgets, so every read returns the same instance with the current UI state.
			if (settings == null)
				settings = new BarVisualizerSettings();

			SaveCurrentSettings();

			return settings;
		}
	}

	private Widget BuildVisualizerParametersPage()
	{
		// The table starts at one cell and grows as Attach places widgets down to row 9: group-by,
		// grouped-by unit, overlap, separator, then five value rows.
		Table table = new Table(1, 1, false)
		{
			ColumnSpacing = 4,
			RowSpacing = 2
		};

		table.Show();

		// Add Y axis data field
		Label yDataLabel = new Label
		{
			Text = Translator.GetString("Group by:"),
			Xalign = 0.0f
		};
		yDataLabel.Show();
		table.Attach(yDataLabel, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		groupByBox = new ComboBox();
		// Wired before any data is loaded, so later selections update the unit boxes' sensitivity
		// through GroupByBox_Changed.
		groupByBox.Changed += new EventHandler(GroupByBox_Changed);
		groupByBox.WidthRequest = 140;
		groupByBox.Show();
		table.Attach(groupByBox, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Add X axis data field
		Label groupByUnitLabel = new Label
		{
			Text = Translator.GetString("Groupped by:"),
			Xalign = 0.0f
		};
		groupByUnitLabel.Show();
		table.Attach(groupByUnitLabel, 0, 1, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		// Created before overlapByUnitBox exists, which is why GroupByUnitBox_Changed returns
		// early while that field is still null.
		groupByUnitBox = new ComboBox();
		groupByUnitBox.Changed += new EventHandler(GroupByUnitBox_Changed);
		groupByUnitBox.Show();
		table.Attach(groupByUnitBox, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Label overlapUnitLabel = new Label
		{
			Text = Translator.GetString("Overlap by:"),
			Xalign = 0.0f
		};
		overlapUnitLabel.Show();
		table.Attach(overlapUnitLabel, 0, 1, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		overlapByUnitBox = new ComboBox();
		overlapByUnitBox.Show();
		table.Attach(overlapByUnitBox, 1, 2, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		HSeparator hSep1 = new HSeparator();
		hSep1.Show();
		table.Attach(hSep1, 0, 2, 3, 4, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Add values data field
		Label valuesLabel = new Label
		{
			Text = Translator.GetString("Values:"),
			Xalign = 0.0f
		};

		valuesLabel.Show();
		table.Attach(valuesLabel, 0, 1, 4, 5, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		firstValueBox = new ComboBox();
		firstValueBox.Show();
		table.Attach(firstValueBox, 1, 2, 4, 5, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// The four extra value rows get empty labels so their combo boxes line up in column 1
		// under the "Values:" caption.
		Label secondValueLabel = new Label
		{
			Text = string.Empty,
			Xalign = 0.0f
		};
		secondValueLabel.Show();
		table.Attach(secondValueLabel, 0, 1, 5, 6, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		secondValueBox = new ComboBox();
		secondValueBox.Show();
		table.Attach(secondValueBox, 1, 2, 5, 6, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Label thirdValueLabel = new Label
		{
			Text = string.Empty,
			Xalign = 0.0f
		};
		thirdValueLabel.Show();
		table.Attach(thirdValueLabel, 0, 1, 6, 7, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		thirdValueBox = new ComboBox();
		thirdValueBox.Show();
		table.Attach(thirdValueBox, 1, 2, 6, 7, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Label fourthValueLabel = new Label
		{
			Text = string.Empty,
			Xalign = 0.0f
		};
		fourthValueLabel.Show();
		table.Attach(fourthValueLabel, 0, 1, 7, 8, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		fourthValueBox = new ComboBox();
		fourthValueBox.Show();
		table.Attach(fourthValueBox, 1, 2, 7, 8, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Label fifthValueLabel = new Label
		{
			Text = string.Empty,
			Xalign = 0.0f
		};
		fifthValueLabel.Show();
		table.Attach(fifthValueLabel, 0, 1, 8, 9, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		fifthValueBox = new ComboBox();
		fifthValueBox.Show();
		table.Attach(fifthValueBox, 1, 2, 8, 9, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Alignment alignment = new Alignment(0, 0, 1, 1)
		{
			TopPadding = 4,
			LeftPadding = 4,
			RightPadding = 4,
			BottomPadding = 4
		};

		alignment.Show();
		alignment.Add(table);

		EventBox page = new EventBox();
		page.Add(alignment);

		page.Show();

		return page;
	}

	private Widget BuildAppearanceParametersPage()
	{
		Table table = new Table(1, 1, false)
		{
			ColumnSpacing = 10,
			RowSpacing = 4
		};

		table.Show();

		Label rotateBarLabel = new Label
		{
			Text = Translator.GetString("Horizontal rotation:"),
			Xalign = 0.0f
		};

		rotateBarLabel.Show();

		table.Attach(rotateBarLabel, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// The slider works in whole degrees from -90 to 90; LoadSettings converts stored radians
		// into it and GetRotation converts back.
		horizontalRotateBar = new HScale(-90, 90, 1);
		horizontalRotateBar.ValuePos = PositionType.Left;
		horizontalRotateBar.DrawValue = true;
		horizontalRotateBar.WidthRequest = 200;
		// Both sliders share one formatter that appends a degree sign to the shown value.
		horizontalRotateBar.FormatValue += new FormatValueHandler(RotateBar_FormatValue);
		horizontalRotateBar.Show();

		table.Attach(horizontalRotateBar, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Label verticalRotateBarLabel = new Label
		{
			Text = Translator.GetString("Vertical rotation:"),
			Xalign = 0.0f
		};
		verticalRotateBarLabel.Show();
		table.Attach(verticalRotateBarLabel, 0, 1, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		verticalRotateBar = new HScale(-90, 90, 1);
		verticalRotateBar.ValuePos = PositionType.Left;
		verticalRotateBar.DrawValue = true;
		verticalRotateBar.FormatValue += new FormatValueHandler(RotateBar_FormatValue);
		verticalRotateBar.Show();

		table.Attach(verticalRotateBar, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Label distributionLabel = new Label
		{
			Text = Translator.GetString("Distribution:"),
			Xalign = 0.0f
		};
		distributionLabel.Show();

		// The two distribution toggles share one handler that keeps exactly one of them active.
		horizontalToggle = CreateImageToggleButton(Translator.GetString("Horizontal"),
			"Warehouse.Dashboard.Templates.Resources.iHorizontal_Img");

		verticalToggle = CreateImageToggleButton(Translator.GetString("Vertical"),
			"Warehouse.Dashboard.Templates.Resources.iVertical_Img");

		verticalToggle.Toggled += new EventHandler(ItemDistributionType_ButtonToggled);
		horizontalToggle.Toggled += new EventHandler(ItemDistributionType_ButtonToggled);

		VBox emptySpace = new VBox{ HeightRequest = 10 };
		emptySpace.Show();

		table.Attach(emptySpace, 0, 2, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Label typeLabel = new Label
		{
			Text = Translator.GetString("Mode:"),
			Xalign = 0.0f
		};
		typeLabel.Show();

		clusterToggle = CreateImageToggleButton(Translator.GetString("Cluster"),
			"Warehouse.Dashboard.Templates.Resources.iClusterChart_Img");

		zClusterToggle = CreateImageToggleButton(Translator.GetString("ZCluster"),
			"Warehouse.Dashboard.Templates.Resources.iZClusterChart_Img");

		stackToggle = CreateImageToggleButton(Translator.GetString("Stack"),
			"Warehouse.Dashboard.Templates.Resources.iStackChart_Img");

		percentageToggle = CreateImageToggleButton(Translator.GetString("Percent"),
			"Warehouse.Dashboard.Templates.Resources.iParcentChart_Img");

		// All four mode toggles share ItemGroupType_ButtonToggled, which makes them behave as one
		// radio group defaulting to Cluster.
		clusterToggle.Toggled += new EventHandler(ItemGroupType_ButtonToggled);
		zClusterToggle.Toggled += new EventHandler(ItemGroupType_ButtonToggled);
		stackToggle.Toggled += new EventHandler(ItemGroupType_ButtonToggled);
		percentageToggle.Toggled += new EventHandler(ItemGroupType_ButtonToggled);

		VBox emptySpace2 = new VBox{ HeightRequest = 3 };
		emptySpace2.Show();

		Table typeButtonTable = new Table(3, 3, false)
		{
			ColumnSpacing = 4
		};

		typeButtonTable.Attach(distributionLabel, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		typeButtonTable.Attach(horizontalToggle, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		typeButtonTable.Attach(verticalToggle, 2, 3, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		typeButtonTable.Attach(emptySpace2, 0, 3, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// The "Mode:" label spans rows 2 to 4 so it sits beside both rows of mode buttons: cluster
		// and z-cluster above, stack and percent below.
		typeButtonTable.Attach(typeLabel, 0, 1, 2, 4, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		typeButtonTable.Attach(clusterToggle, 1, 2, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		typeButtonTable.Attach(zClusterToggle, 2, 3, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		typeButtonTable.Attach(stackToggle, 1, 2, 3, 4, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		typeButtonTable.Attach(percentageToggle, 2, 3, 3, 4, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		typeButtonTable.Show();

		table.Attach(typeButtonTable, 0, 2, 3, 4, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		Alignment alignment = new Alignment(0, 0, 1, 1)
		{
			TopPadding = 4,
			LeftPadding = 4,
			RightPadding = 4,
			BottomPadding = 4
		};

		alignment.Show();
		alignment.Add(table);

		EventBox page = new EventBox();
		page.Add(alignment);

		page.Show();

		return page;
	}

	private static void RotateBar_FormatValue(object o, FormatValueArgs args)
	{
		// For example, a slider value of 45 is shown as "45°".
		args.RetVal = string.Format("{0}°", args.Value);
	}

	private void GroupByBox_Changed(object sender, EventArgs e)
	{
		// Reads the selected column's field and asks ReportProvider for its data type.
		DataType groupItemType = ReportProvider.GetDataFieldType((DbField)groupByBox.GetSelectedValue());

		// The unit boxes are enabled only for Numeric, String and DateTime group columns; any
		// other type, such as YesNo or LookupObject, disables both.
		bool enabled =
			(groupItemType == DataType.Numeric) ||
			(groupItemType == DataType.String) ||
			(groupItemType == DataType.DateTime);

		groupByUnitBox.Sensitive = enabled;
		overlapByUnitBox.Sensitive = enabled;
	}

	private void GroupByUnitBox_Changed(object sender, EventArgs e)
	{
		// Guards against Changed firing while the constructor is still building the page, before
		// overlapByUnitBox exists.
		if (overlapByUnitBox == null)
			return;

		DateUnits groupByUnit = (DateUnits)groupByUnitBox.GetSelectedValue();
		// Falls back to None when the overlap box has no selection yet, such as before its first
		// Load.
		DateUnits overlapByUnit = (DateUnits)(overlapByUnitBox.GetSelectedValue() ?? DateUnits.None);

		// Rebuilds the overlap choices for the new group unit and reselects the previous overlap
		// value.
		List<KeyValuePair<DateUnits, string>> units = CreateOverlapByList(groupByUnit);

		overlapByUnitBox.Load(units, "Key", "Value", overlapByUnit);
	}

	/// <summary>
	/// Returns None plus the units allowed for the given group unit. Traced case by case: Month
	/// gives only None; Year gives None and Month; Quarter adds Year; Day adds Quarter; Hour adds
	/// Day. Any other value, such as Minute or None, gives None, Month, Year, Quarter, Day and
	/// Hour.
	/// </summary>
	private static List<KeyValuePair<DateUnits, string>> CreateOverlapByList(DateUnits overlap)
	{
		List<KeyValuePair<DateUnits, string>> units = new List<KeyValuePair<DateUnits, string>>
		{
			new KeyValuePair<DateUnits, string>(DateUnits.None, Translator.GetString("None")),
		};

		if (overlap != DateUnits.Month)
			units.Add(new KeyValuePair<DateUnits, string>(DateUnits.Month, Translator.GetString("Month")));

		if ((overlap != DateUnits.Month) && (overlap != DateUnits.Year))
			units.Add(new KeyValuePair<DateUnits, string>(DateUnits.Year, Translator.GetString("Year")));

		if ((overlap != DateUnits.Month) && (overlap != DateUnits.Year) &&
			(overlap != DateUnits.Quarter))
			units.Add(new KeyValuePair<DateUnits, string>(DateUnits.Quarter, Translator.GetString("Quarter")));

		if ((overlap != DateUnits.Month) && (overlap != DateUnits.Year) &&
			(overlap != DateUnits.Quarter) && (overlap != DateUnits.Day))
			units.Add(new KeyValuePair<DateUnits, string>(DateUnits.Day, Translator.GetString("Day")));

		if ((overlap != DateUnits.Month) && (overlap != DateUnits.Year) &&
			(overlap != DateUnits.Quarter) && (overlap != DateUnits.Day) &&
			(overlap != DateUnits.Hour))
			units.Add(new KeyValuePair<DateUnits, string>(DateUnits.Hour, Translator.GetString("Hour")));

		return units;
	}

	protected ToggleButton CreateImageToggleButton(string text, string imageName)
	{
		// Loads the icon from this assembly's embedded resources and builds a toggle button 60
		// pixels wide with the caption under or beside it.
		Image image = ComponentHelper.LoadImage(this.GetType().Assembly, imageName);
		return CreateNewImageButton(text, image, 60);
	}

	private void ItemDistributionType_ButtonToggled(object sender, EventArgs e)
	{
		// Ignores the Toggled events raised by the changes this handler makes below.
		if (isLockedGTK)
			return;

		try
		{
			isLockedGTK = true;

			ToggleButton button = (ToggleButton)sender;
			// If the user switches off the active button, Horizontal is switched on instead, so
			// one distribution always stays selected.
			if (!button.Active)
			{
				this.horizontalToggle.Active = true;
				return;
			}

			// When a button is switched on, the other one is switched off; the lock keeps those
			// changes from re-entering this handler.
			if (button != this.horizontalToggle)
				this.horizontalToggle.Active = false;

			if (button != this.verticalToggle)
				this.verticalToggle.Active = false;
		}
		finally
		{
			// Released in finally so an exception can't leave every later toggle event ignored.
			isLockedGTK = false;
		}
	}

	private void ItemGroupType_ButtonToggled(object sender, EventArgs e)
	{
		if (isLockedGTK)
			return;

		try
		{
			isLockedGTK = true;

			ToggleButton button = (ToggleButton)sender;
			// Switching off the active mode falls back to Cluster; switching one on clears the
			// other three, so at most one mode is active.
			if (!button.Active)
			{
				this.clusterToggle.Active = true;
				return;
			}

			if (button != this.clusterToggle)
				this.clusterToggle.Active = false;

			if (button != this.zClusterToggle)
				this.zClusterToggle.Active = false;

			if (button != this.stackToggle)
				this.stackToggle.Active = false;

			if (button != this.percentageToggle)
				this.percentageToggle.Active = false;
		}
		finally
		{
			isLockedGTK = false;
		}
	}

	public override bool LoadSettings(DataQueryResult dataQuery,
		VisualizerSettingsCollection visualizerSettingsCollection)
	{
		if (dataQuery == null)
			throw new ArgumentNullException("dataQuery");

		if (visualizerSettingsCollection == null)
			throw new ArgumentNullException("visualizerSettingsCollection");

		// Falls back to default settings when the collection holds none of this type.
		BarVisualizerSettings s = visualizerSettingsCollection.GetSettings<BarVisualizerSettings>() ?? new BarVisualizerSettings();

		Dictionary<DbField, string> dataGroupList = new Dictionary<DbField, string>();
		List<KeyValuePair<DbField, string>> dataValueList = new List<KeyValuePair<DbField, string>>();
		// Starts with a NotSet placeholder so the second to fifth value boxes can be left empty,
		// while the first box's list has no placeholder.
		List<KeyValuePair<DbField, string>> dataOtherList = new List<KeyValuePair<DbField, string>>
		{
			new KeyValuePair<DbField, string>((DbField)DataField.NotSet, Translator.GetString("-- Select data --"))
		};

		for (int i = 0; i < dataQuery.Columns.Length; i++)
		{
			string columnName = ReportProvider.GetReportFieldColumnName(dataQuery, i);
			DbField dataField = dataQuery.Columns[i].Field;
			DataType dataType = ReportProvider.GetDataFieldType(dataField);

			// Only visible, untranslated columns are offered; a column of a type not listed in the
			// switch is skipped.
			if ((!dataQuery.Columns[i].IsTranslated) &&
				(DataQueryVisualizer.CheckColumnVisible(dataQuery, i)))
			{
				switch (dataType)
				{
					case DataType.Numeric:
					case DataType.String:
					case DataType.DateTime:
					case DataType.YesNo:
					case DataType.Duration:
					case DataType.Interval:
					case DataType.LookupObject:
						// Dictionary.Add throws if two qualifying columns share the same DbField,
						// so each groupable field may appear only once.
						dataGroupList.Add(dataField, columnName);
						break;
					case DataType.Currency:
					case DataType.Percent:
					case DataType.Integer:
					case DataType.Float:
					case DataType.Byte:
						// Numeric value types go into both value lists: the required list for the
						// first box and the optional list for the others.
						dataOtherList.Add(new KeyValuePair<DbField, string>(dataField, columnName));
						dataValueList.Add(new KeyValuePair<DbField, string>(dataField, columnName));
						break;
				}
			}
		}

		// Without at least one groupable column and one value column no chart can be configured;
		// returning here leaves the widgets and the settings field untouched.
		if (dataGroupList.Count == 0 || dataValueList.Count == 0)
			return false;

		groupByBox.Load(dataGroupList, "Key", "Value", s.GroupColumn);

		List<KeyValuePair<DateUnits, string>> units = new List<KeyValuePair<DateUnits, string>>
		{
			new KeyValuePair<DateUnits, string>(DateUnits.None, Translator.GetString("None")),
			new KeyValuePair<DateUnits, string>(DateUnits.Month, Translator.GetString("Month")),
			new KeyValuePair<DateUnits, string>(DateUnits.Year, Translator.GetString("Year")),
			new KeyValuePair<DateUnits, string>(DateUnits.Quarter, Translator.GetString("Quarter")),
			new KeyValuePair<DateUnits, string>(DateUnits.Day, Translator.GetString("Day")),
			new KeyValuePair<DateUnits, string>(DateUnits.Hour, Translator.GetString("Hour")),
			new KeyValuePair<DateUnits, string>(DateUnits.Minute, Translator.GetString("Minute"))
		};

		// Loaded before the overlap box so that any Changed it raises is followed by the overlap
		// reload below with the stored value.
		groupByUnitBox.Load(units, "Key", "Value", s.GroupByUnit);

		// The overlap choices depend on the stored group unit: a stored Day unit, for example,
		// offers None, Month, Year and Quarter.
		overlapByUnitBox.Load(CreateOverlapByList(s.GroupByUnit), "Key", "Value", s.OverlapBy);

		// A null or short ValueColumns array leaves the matching boxes with no stored selection;
		// for a three-element array, only the first three boxes get values.
		firstValueBox.Load(dataValueList, "Key", "Value", s.ValueColumns?.Length > 0 ? s.ValueColumns[0] : null);
		secondValueBox.Load(dataOtherList, "Key", "Value", s.ValueColumns?.Length > 1 ? s.ValueColumns[1] : null);
		thirdValueBox.Load(dataOtherList, "Key", "Value", s.ValueColumns?.Length > 2 ? s.ValueColumns[2] : null);
		fourthValueBox.Load(dataOtherList, "Key", "Value", s.ValueColumns?.Length > 3 ? s.ValueColumns[3] : null);
		fifthValueBox.Load(dataOtherList, "Key", "Value", s.ValueColumns?.Length > 4 ? s.ValueColumns[4] : null);

		// Settings store radians while the sliders show degrees: a stored π/6 becomes 30.
		this.horizontalRotateBar.Value = s.HorizontalRotation * 180 / Math.PI;
		this.verticalRotateBar.Value = s.VerticalRotation * 180 / Math.PI;

		// Any other distribution value leaves both toggles as they are.
		switch (s.ItemDistributionType)
		{
			case ItemDistributionTypes.Horizontal:
				this.horizontalToggle.Active = true;
				break;
			case ItemDistributionTypes.Vertical:
				this.verticalToggle.Active = true;
				break;
		}

		// Switching one mode on fires its Toggled handler, which clears the other three mode
		// toggles.
		switch (s.ItemGroupType)
		{
			case ItemGroupTypes.Cluster:
				this.clusterToggle.Active = true;
				break;
			case ItemGroupTypes.ZCluster:
				this.zClusterToggle.Active = true;
				break;
			case ItemGroupTypes.Stack:
				this.stackToggle.Active = true;
				break;
			case ItemGroupTypes.RelativeStack:
				this.percentageToggle.Active = true;
				break;
		}

		legendPanel.ItemWidth = s.LegendItemWidth;
		legendPanel.Position = s.LegendPosition;

		// Stored last, so a false return earlier leaves the previous settings object in place.
		this.settings = s;

		return true;
	}

	public override bool SaveSettings(VisualizerSettingsCollection visualizerSettingsCollection)
	{
		if (visualizerSettingsCollection == null)
			throw new ArgumentNullException("visualizerSettingsCollection");

		// Refreshes the settings object from the widgets before handing it to the collection.
		SaveCurrentSettings();

		visualizerSettingsCollection.SetSettings(settings);
		return true;
	}

	private void SaveCurrentSettings()
	{
		// Each combo box's selected value is cast straight to its field or unit type.
		settings.GroupColumn = (DbField)groupByBox.GetSelectedValue();
		// Always five entries, one per value box.
		settings.ValueColumns = new[]
		{
			(DbField)firstValueBox.GetSelectedValue(),
			(DbField)secondValueBox.GetSelectedValue(),
			(DbField)thirdValueBox.GetSelectedValue(),
			(DbField)fourthValueBox.GetSelectedValue(),
			(DbField)fifthValueBox.GetSelectedValue()
		};
		settings.GroupByUnit = (DateUnits)groupByUnitBox.GetSelectedValue();
		settings.OverlapBy = (DateUnits)overlapByUnitBox.GetSelectedValue();
		settings.HorizontalRotation = GetRotation(this.horizontalRotateBar.Value);
		settings.VerticalRotation = GetRotation(this.verticalRotateBar.Value);
		// Vertical is saved whenever Horizontal is not active.
		settings.ItemDistributionType = this.horizontalToggle.Active ? ItemDistributionTypes.Horizontal : ItemDistributionTypes.Vertical;

		// Checked in order, so if several mode toggles were active the last one, RelativeStack,
		// wins; if none is active, the previous ItemGroupType is kept.
		if (this.clusterToggle.Active)
			settings.ItemGroupType = ItemGroupTypes.Cluster;

		if (this.zClusterToggle.Active)
			settings.ItemGroupType = ItemGroupTypes.ZCluster;

		if (this.stackToggle.Active)
			settings.ItemGroupType = ItemGroupTypes.Stack;

		if (this.percentageToggle.Active)
			settings.ItemGroupType = ItemGroupTypes.RelativeStack;

		settings.LegendItemWidth = legendPanel.ItemWidth;
		settings.LegendPosition = legendPanel.Position;
	}

	private static double GetRotation(double rot)
	{
		// Converts degrees to radians and clamps to -π/2 to π/2: 45 gives about 0.785 (π/4), and
		// 120 would give π/2.
		return Math.Max(Math.Min((rot * Math.PI / 180), Math.PI / 2), -Math.PI / 2);
	}
}
