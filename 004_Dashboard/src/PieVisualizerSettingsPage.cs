/*
 * Provides a settings page for the pie visualizer, registered as a Mono.Addins extension at the
 * visualization settings path. It edits the options in a three-tab notebook: General holds the
 * group-by and sum columns, Dimensions holds inclination and maximum slices, and Legend holds the
 * legend settings. LoadSettings fills the controls from a query result and a settings collection,
 * and it returns false unless the query has at least one usable text column and one usable numeric
 * column. UpdateSettings copies the control values back into the held PieVisualizerSettings
 * object; SaveSettings and the CurrentSettings getter both call it before handing that object out.
 * Inclination is shown in degrees but stored in radians.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Dashboard.Visualization;
using Warehouse.Data;
using Warehouse.Presentation.Visualization;
using Warehouse.Widgets;
using Gtk;

/// <summary>
/// Pie visualizer settings page.
/// </summary>
[Extension("/Warehouse/Presentation/VisualizationSettings")]
internal sealed class PieVisualizerSettingsPage : VisualizerSettingsPageBase
{
	private readonly Notebook notebook;
	/// <summary>
	/// Set by LoadSettings or created lazily by CurrentSettings. UpdateSettings writes into it
	/// without a null check, so one of those two must run before SaveSettings.
	/// </summary>
	private PieVisualizerSettings currentSettings;
	private ComboBox groupByCombo;
	private ComboBox summarizeTotalCombo;
	private HScale inclinationScale;
	private HScale slicesScale;
	private readonly LegendSettingsPanel legendSettingsPanel;

	/// <summary>
	/// Initializes a new instance of the <see cref="PieVisualizerSettingsPage"/> class.
	/// </summary>
	public PieVisualizerSettingsPage()
	{
		this.notebook = new Notebook();
		// The create methods also assign the combo and scale fields, so they must run here before
		// LoadSettings or UpdateSettings touch those fields. The append order makes General page
		// 0, Dimensions page 1 and Legend page 2.
		this.notebook.AppendPage(CreateGeneralTab(), CreateNewTabLabel(Translator.GetString("General")));
		this.notebook.AppendPage(CreateDimensionsTab(), CreateNewTabLabel(Translator.GetString("Dimensions")));
		this.legendSettingsPanel = new LegendSettingsPanel
		{
			LeftPadding = 4,
			RightPadding = 4,
			TopPadding = 4,
			BottomPadding = 4
		};
		this.legendSettingsPanel.Show();
		// The legend panel is wrapped in an EventBox, like the other two tabs that the create
		// methods return.
		var eventBox = new EventBox();
		eventBox.Add(this.legendSettingsPanel);
		eventBox.Show();
		this.notebook.AppendPage(eventBox, CreateNewTabLabel(Translator.GetString("Legend")));
		this.notebook.Show();

		var alignment = new Alignment(0.0f, 0.0f, 1.0f, 1.0f)
		{
			LeftPadding = 4,
			RightPadding = 4,
			TopPadding = 4,
			BottomPadding = 4
		};
		alignment.Show();
		alignment.Add(this.notebook);

		this.Add(alignment);
	}

	/// <summary>
	/// Gets the page label widget.
	/// </summary>
	/// <value>
	/// The page label.
	/// </value>
	public override Widget PageLabel
	{
		get
		{
			// Despite the name this is a VBox, so the icon, a 40-pixel-wide empty label used as a
			// spacer and the caption are stacked vertically. Each read of the property builds a
			// new widget tree.
			var hbox = new VBox();

			var image = ComponentHelper.LoadImage(typeof(PieVisualizerSettingsPage).Assembly, "Warehouse.Dashboard.Images.visualization-pie.png");
			hbox.PackStart(image, false, true, 0);
			image.Show();

			var label = new Gtk.Label
			{
				WidthRequest = 40,
				HeightRequest = 1
			};

			hbox.PackStart(label, false, true, 0);
			label.Show();

			label = new Gtk.Label(Translator.GetString("Pie..."));
			hbox.PackStart(label, false, true, 0);
			label.Show();

			var alignment = new Alignment(0.0f, 0.0f, 1.0f, 1.0f)
			{
				LeftPadding = 2,
				RightPadding = 2,
				TopPadding = 2,
				BottomPadding = 2
			};
			alignment.Add(hbox);
			hbox.Show();

			return alignment;
		}
	}

	/// <summary>
	/// Gets the notebook.
	/// </summary>
	/// <value>
	/// The notebook widget.
	/// </value>
	public override Notebook NotebookWidget
	{
		get
		{
			return this.notebook;
		}
	}

	/// <summary>
	/// Gets the visualizer type.
	/// </summary>
	/// <value>
	/// The visualizer type.
	/// </value>
	public override string VisualizerTypeName
	{
		get
		{
			return typeof(PieVisualizer).AssemblyQualifiedName;
		}
	}

	/// <summary>
	/// Gets the current settings.
	/// </summary>
	/// <value>
	/// The current settings.
	/// </value>
	public override VisualizerSettingsBase CurrentSettings
	{
		get
		{
			// Reading this property has a side effect: it first pulls the current control values
			// into the held settings object.
			if (this.currentSettings == null)
			{
				this.currentSettings = new PieVisualizerSettings();
			}

			UpdateSettings();
			return this.currentSettings;
		}
	}

	/// <summary>
	/// Creates the general tab.
	/// </summary>
	/// <returns>
	/// General tab widget.
	/// </returns>
	private Widget CreateGeneralTab()
	{
		var table = new Table(1, 1, false)
		{
			ColumnSpacing = 4,
			RowSpacing = 2
		};
		table.Show();

		Label label = new Label(Translator.GetString("Group/segments by:"))
		{
			Xalign = 0.0f
		};
		label.Show();
		table.Attach(label, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		this.groupByCombo = new ComboBox()
		{
			WidthRequest = 140
		};
		this.groupByCombo.Show();
		table.Attach(this.groupByCombo, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		label = new Label(Translator.GetString("Summarize total by:"))
		{
			Xalign = 0.0f
		};
		label.Show();
		table.Attach(label, 0, 1, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		this.summarizeTotalCombo = new ComboBox();
		this.summarizeTotalCombo.Show();
		table.Attach(this.summarizeTotalCombo, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		var alignment = new Alignment(0.0f, 0.0f, 1.0f, 1.0f)
		{
			TopPadding = 4,
			LeftPadding = 4,
			RightPadding = 4,
			BottomPadding = 4
		};
		alignment.Show();
		alignment.Add(table);

		var eventBox = new EventBox();
		eventBox.Add(alignment);
		eventBox.Show();
		return eventBox;
	}

	/// <summary>
	/// Creates the dimensions tab.
	/// </summary>
	/// <returns>
	/// The dimensions tab widget.
	/// </returns>
	private Widget CreateDimensionsTab()
	{
		var table = new Table(1, 1, false)
		{
			ColumnSpacing = 10,
			RowSpacing = 4
		};
		table.Show();

		Label label = new Label(Translator.GetString("Inclination:"))
		{
			Xalign = 0.0f
		};
		label.Show();
		table.Attach(label, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Allows whole degrees from 1 to 90. FormatValue appends a degree sign, so 30 displays as
		// "30°".
		this.inclinationScale = new HScale(1, 90, 1)
		{
			ValuePos = PositionType.Left,
			DrawValue = true,
			WidthRequest = 200
		};
		this.inclinationScale.FormatValue += (o, args) => args.RetVal = string.Format("{0}°", args.Value);
		this.inclinationScale.Show();
		table.Attach(this.inclinationScale, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		label = new Label(Translator.GetString("Maximum slices:"))
		{
			Xalign = 0.0f
		};
		label.Show();
		table.Attach(label, 0, 1, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		// Limits the maximum slice count to whole numbers from 2 to 50.
		this.slicesScale = new HScale(2, 50, 1)
		{
			ValuePos = PositionType.Left,
			DrawValue = true
		};
		this.slicesScale.Show();
		table.Attach(this.slicesScale, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		
		var alignment = new Alignment(0.0f, 0.0f, 1.0f, 1.0f)
		{
			TopPadding = 4,
			LeftPadding = 4,
			RightPadding = 4,
			BottomPadding = 4
		};
		alignment.Show();
		alignment.Add(table);

		var eventBox = new EventBox();
		eventBox.Add(alignment);
		eventBox.Show();
		return eventBox;
	}

	/// <summary>
	/// Loads the settings stored in the columns collection in visualizer settings dialog.
	/// </summary>
	/// <param name="columns">
	/// The columns.
	/// </param>
	/// <param name="settings">
	/// The settings.
	/// </param>
	/// <returns>
	/// True if successful, or False otherwise.
	/// </returns>
	public override bool LoadSettings(DataQueryResult columns, VisualizerSettingsCollection settings)
	{
		if (columns == null)
		{
			throw new ArgumentNullException("columns");
		}

		if (settings == null)
		{
			throw new ArgumentNullException("settings");
		}

		// Uses default settings when the collection holds no pie settings.
		PieVisualizerSettings pieSettings = settings.GetSettings<PieVisualizerSettings>() ?? new PieVisualizerSettings();
		Dictionary<DbField, string> columnsCaption = new Dictionary<DbField, string>();
		Dictionary<DbField, string> numericColumnsCaption = new Dictionary<DbField, string>();

		// Only visible columns that are not translated are offered. Numeric columns become sum
		// candidates, String and Enumeration columns become group candidates, and other types are
		// ignored. Dictionary.Add throws if two qualifying columns share the same DbField.
		for (int i = 0; i < columns.Columns.Length; i++)
		{
			string caption = ReportProvider.GetReportFieldColumnName(columns, i);
			DbField field = columns.Columns[i].Field;
			DataType type = ReportProvider.GetDataFieldType(field);
			if (!columns.Columns[i].IsTranslated && DataQueryVisualizer.CheckColumnVisible(columns, i))
			{
				if (type.IsNumericType())
				{
					numericColumnsCaption.Add(field, caption);
				}
				else if (type == DataType.String || type == DataType.Enumeration)
				{
					columnsCaption.Add(field, caption);
				}
			}
		}

		// Returning false here leaves the controls and currentSettings exactly as they were.
		if (columnsCaption.Count == 0 || numericColumnsCaption.Count == 0)
		{
			return false;
		}

		// Fills each combo with its candidate columns and preselects the stored column.
		this.groupByCombo.Load(columnsCaption, "Key", "Value", pieSettings.GroupByColumn);
		this.summarizeTotalCombo.Load(numericColumnsCaption, "Key", "Value", pieSettings.SumColumn);
		// Stored radians are converted to the scale's degrees; for example, Math.PI / 4 becomes
		// 45.
		this.inclinationScale.Value = pieSettings.Inclination * 180.0 / Math.PI;
		this.slicesScale.Value = pieSettings.MaxSlices;
		this.legendSettingsPanel.ItemWidth = pieSettings.LegendItemWidth;
		this.legendSettingsPanel.Position = pieSettings.LegendPosition;
		// Adopting the loaded object means SaveSettings later writes the control values into this
		// same instance.
		this.currentSettings = pieSettings;
		return true;
	}

	/// <summary>
	/// Saves the settings stored in this visualizer settings dialog into the settings collection.
	/// </summary>
	/// <param name="settings">
	/// The settings.
	/// </param>
	/// <returns>
	/// True if successful, or False otherwise.
	/// </returns>
	public override bool SaveSettings(VisualizerSettingsCollection settings)
	{
		if (settings == null)
		{
			throw new ArgumentNullException("settings");
		}

		UpdateSettings();
		settings.SetSettings(this.currentSettings);
		return true;
	}

	/// <summary>
	/// Updates the settings object with the control values.
	/// </summary>
	private void UpdateSettings()
	{
		// Each selected combo value is cast back to the DbField key that LoadSettings put in.
		this.currentSettings.GroupByColumn =(DbField) this.groupByCombo.GetSelectedValue();
		this.currentSettings.SumColumn = (DbField)this.summarizeTotalCombo.GetSelectedValue();
		this.currentSettings.Inclination = GetInclination(this.inclinationScale.Value);
		// The cast truncates the value, and the scale's step of 1 keeps it whole.
		this.currentSettings.MaxSlices = (int)this.slicesScale.Value;
		this.currentSettings.LegendItemWidth = this.legendSettingsPanel.ItemWidth;
		this.currentSettings.LegendPosition = this.legendSettingsPanel.Position;
	}

	/// <summary>
	/// Gets the inclination.
	/// </summary>
	/// <param name="value">
	/// The value.
	/// </param>
	/// <returns>
	/// The inclination.
	/// </returns>
	private static double GetInclination(double value)
	{
		// Converts degrees to radians and clamps the result between 0.0001 and 1.5707963267948966.
		// For example, 45 gives 0.7853981633974483, and 90 converts to exactly the upper bound.
		return Math.Max(Math.Min((value * Math.PI) / (180.0), 1.5707963267948966), 0.0001);
	}
}
