/*
 * Lets the user edit the chart settings for a query result and returns them as a
 * ChartVisualizerSettings. LoadSettings must run once before the page is useful. It fills the
 * category combo with every visible column and adds a series check box for each numeric one, then
 * selects the saved choices. The category combo's rows share their indexes with categoryFields and
 * categoryTypes, and the static arrays turn each combo's Active index into an enum value.
 * CurrentSettings and SaveSettings copy the widgets back through UpdateCurrentSettings. That
 * method does nothing before loading, so reads made too early return a fresh settings object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Gtk;
using Warehouse.Data.DateTimeExtensions;
using Translator=Warehouse.Business.Translator;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// The Visualization settings page for the chart: chart type, category, date grouping,
	/// aggregation, value series, and options.
	/// </summary>
	[Extension("/Warehouse/Presentation/VisualizationSettings")]
	public class ChartVisualizerSettingsPage: VisualizerSettingsPageBase
	{
		/// <summary>
		/// The order of each array must match the order its names are appended in
		/// CreateChartSection, because a combo's Active index is used directly as an index into the
		/// array.
		/// </summary>
		private static readonly ChartType[] chartTypes = { ChartType.Bar, ChartType.HorizontalBar, ChartType.Line, ChartType.Pie };
		private static readonly ChartAggregation[] aggregations = { ChartAggregation.Sum, ChartAggregation.Count, ChartAggregation.Average, ChartAggregation.Minimum, ChartAggregation.Maximum };
		private static readonly DateUnits[] dateUnits = { DateUnits.Day, DateUnits.Week, DateUnits.Month, DateUnits.Year };

		private readonly Notebook nbkMain;

		private readonly ComboBoxText cboType = new ComboBoxText{ Name = "cboChartType" };
		private readonly ComboBoxText cboCategory = new ComboBoxText{ Name = "cboChartCategory" };
		private readonly ComboBoxText cboDateGrouping = new ComboBoxText{ Name = "cboChartDateGrouping" };
		private readonly ComboBoxText cboAggregation = new ComboBoxText{ Name = "cboChartAggregation" };
		private readonly Box boxSeries = new Box(Orientation.Vertical, 2);
		private readonly CheckButton chkLegend = new CheckButton{ Label = Translator.GetString("Show legend"), Name = "chkChartLegend" };
		private readonly CheckButton chkValues = new CheckButton{ Label = Translator.GetString("Show values"), Name = "chkChartValues" };
		private readonly CheckButton chkSortByValue = new CheckButton{ Label = Translator.GetString("Sort by value"), Name = "chkChartSortByValue" };
		/// <summary>
		/// Whole numbers from 0 to 500; as the tooltip says, 0 means every category is shown.
		/// </summary>
		private readonly SpinButton spnMaxCategories = new SpinButton(0d, 500d, 1d){ Digits = 0, Name = "spnChartMaxCategories" };
		private readonly Label lblDateGrouping = new Label{ Text = Translator.GetString("Group dates by"), Xalign = 0 };
		/// <summary>
		/// Pairs each numeric column's check box with its field; the ticked ones become the series,
		/// in this order.
		/// </summary>
		private readonly List<KeyValuePair<CheckButton, DbField>> seriesButtons = new List<KeyValuePair<CheckButton, DbField>>();
		/// <summary>
		/// Index i here and in categoryTypes describes row i of cboCategory. LoadSettings appends
		/// to all three together to keep them aligned.
		/// </summary>
		private readonly List<DbField> categoryFields = new List<DbField>();
		private readonly List<DataType> categoryTypes = new List<DataType>();

		private ChartVisualizerSettings currentSettings;
		/// <summary>
		/// Set by LoadSettings. It makes a second load throw instead of appending duplicate rows,
		/// and it lets UpdateCurrentSettings skip widgets that are still empty.
		/// </summary>
		private bool initialized;

		public ChartVisualizerSettingsPage()
		{
			this.nbkMain = new Notebook();
			this.nbkMain.AppendPage(this.CreateChartSection(), VisualizerSettingsPageBase.CreateNewTabLabel(Translator.GetString("Chart")));
			this.nbkMain.Show();
			var alignBox = new AlignBox(0, 0, 1, 1){ LeftPadding = 4, RightPadding = 4, TopPadding = 4, BottomPadding = 4 };
			alignBox.Show();
			alignBox.Add(this.nbkMain);
			this.Add(alignBox);
		}

		public override Widget PageLabel
		{
			get
			{
				var box = new Box(Orientation.Vertical, 0);
				box.PackStart(FormHelper.LoadImage("Visualizer.png", 32, 32), false, true, 0);
				box.PackStart(new Label{ WidthRequest = 40, HeightRequest = 1 }, false, true, 0);
				box.PackStart(new Label{ Text = Translator.GetString("Chart") }, false, true, 0);
				box.ShowAll();
				var alignBox = new AlignBox(0, 0, 1, 1){ LeftPadding = 2, RightPadding = 2, TopPadding = 2, BottomPadding = 2 };
				alignBox.Add(box);
				return alignBox;
			}
		}

		public override Notebook NotebookWidget
		{
			get { return this.nbkMain; }
		}

		public override string VisualizerTypeName
		{
			get { return typeof(ChartVisualizer).AssemblyQualifiedName; }
		}

		public override VisualizerSettingsBase CurrentSettings
		{
			get
			{
				// Created on first read so callers never get null before loading; LoadSettings
				// later replaces it with the loaded settings.
				if(this.currentSettings == null)
					this.currentSettings = new ChartVisualizerSettings();
				this.UpdateCurrentSettings();

				return this.currentSettings;
			}
		}

		/// <summary>
		/// Builds the chart settings section: chart type, category, date grouping, aggregation,
		/// value series and options, laid out in a grid of captions and widgets.
		/// </summary>
		private Widget CreateChartSection()
		{
			var grid = new Grid { RowSpacing = 6, ColumnSpacing = 8, MarginStart = 6, MarginEnd = 6, MarginTop = 6, MarginBottom = 6 };
			int row = 0;

			// Captures row and advances it, so each call puts a caption and its widget one row
			// below the previous call.
			void AttachRow(string caption, Widget widget)
			{
				var label = new Label{ Text = caption, Xalign = 0 };
				widget.Hexpand = true;
				grid.Attach(label, 0, row, 1, 1);
				grid.Attach(widget, 1, row, 1, 1);
				row++;
			}

			foreach(var type in chartTypes)
				cboType.AppendText(ChartTypeName(type));
			AttachRow(Translator.GetString("Chart type"), cboType);
			AttachRow(Translator.GetString("Category"), cboCategory);
			// Each category change re-decides whether date grouping can be used.
			cboCategory.Changed += (o, e) => this.UpdateDateGrouping();
			foreach(var unit in dateUnits)
				cboDateGrouping.AppendText(DateUnitName(unit));
			cboDateGrouping.Hexpand = true;
			// This row is attached by hand instead of through AttachRow, so the caption is the
			// lblDateGrouping field that UpdateDateGrouping can make insensitive along with the
			// combo.
			grid.Attach(this.lblDateGrouping, 0, row, 1, 1);
			grid.Attach(cboDateGrouping, 1, row, 1, 1);
			row++;
			foreach(var aggregation in aggregations)
				cboAggregation.AppendText(AggregationName(aggregation));
			AttachRow(Translator.GetString("Aggregation"), cboAggregation);

			var valuesLabel = new Label{ Markup = new PangoStyle{ Bold = true, Text = Translator.GetString("Values") }, Xalign = 0 };
			grid.Attach(valuesLabel, 0, row++, 2, 1);
			// The series list keeps a minimum height even when there are few series, with its own
			// scrollbar when there are many
			var scrolledSeries = new ScrolledWindow { HscrollbarPolicy = PolicyType.Never, VscrollbarPolicy = PolicyType.Automatic, Child = boxSeries, Vexpand = true };
			// A width of -1 keeps the natural width; 120 is the minimum height.
			scrolledSeries.SetSizeRequest(-1, 120);
			grid.Attach(scrolledSeries, 0, row++, 2, 1);
			grid.Attach(chkLegend, 0, row++, 2, 1);
			grid.Attach(chkValues, 0, row++, 2, 1);
			grid.Attach(chkSortByValue, 0, row++, 2, 1);
			spnMaxCategories.TooltipText = Translator.GetString("The rest goes into \"Others\". 0 = all");
			AttachRow(Translator.GetString("Categories shown"), spnMaxCategories);
			grid.ShowAll();

			var eventBox = new EventBox{ Child = grid };
			eventBox.Show();
			return eventBox;
		}

		public static string ChartTypeName(ChartType type)
		{
			switch(type)
			{
				case ChartType.HorizontalBar: return Translator.GetString("Horizontal bars");
				case ChartType.Line: return Translator.GetString("Lines");
				case ChartType.Pie: return Translator.GetString("Pie");
				// Bar and any value not listed fall here, so they are all shown as "Bars"; the
				// other name helpers use the same fallback.
				default: return Translator.GetString("Bars");
			}
		}

		public static string AggregationName(ChartAggregation aggregation)
		{
			switch(aggregation)
			{
				case ChartAggregation.Count: return Translator.GetString("Count");
				case ChartAggregation.Average: return Translator.GetString("Average");
				case ChartAggregation.Minimum: return Translator.GetString("Minimum");
				case ChartAggregation.Maximum: return Translator.GetString("Maximum");
				default: return Translator.GetString("Sum");
			}
		}

		private static string DateUnitName(DateUnits unit)
		{
			switch(unit)
			{
				case DateUnits.Week: return Translator.GetString("Week");
				case DateUnits.Month: return Translator.GetString("Month");
				case DateUnits.Year: return Translator.GetString("Year");
				default: return Translator.GetString("Day");
			}
		}

		private void UpdateDateGrouping()
		{
			int i = cboCategory.Active;
			// Active is -1 when nothing is selected, so the range check keeps the list index
			// valid; grouping is enabled only for a date category.
			bool enabled = i >= 0 && i < categoryTypes.Count && ChartVisualizerSettings.IsDate(categoryTypes[i]);
			lblDateGrouping.Sensitive = cboDateGrouping.Sensitive = enabled;
		}

		public override bool LoadSettings(DataQueryResult result, VisualizerSettingsCollection settings)
		{
			if(result == null) throw new ArgumentNullException("result");
			if(settings == null) throw new ArgumentNullException("settings");
			if(this.initialized) throw new ApplicationException("The settings are already initialized");

			// Starts from a clone of the stored chart settings, or from new ones when none are
			// stored, and then fills defaults from the result.
			var chartSettings = (ChartVisualizerSettings)(settings.GetSettings<ChartVisualizerSettings>()?.Clone() ?? new ChartVisualizerSettings());
			chartSettings.ApplyDefaults(result);

			foreach(int col in ChartVisualizerSettings.VisibleColumns(result))
			{
				var field = result.Columns[col].Field;
				var dataType = ReportProvider.GetDataFieldType(field);
				string caption = ReportProvider.GetReportFieldColumnName(result, col);
				this.cboCategory.AppendText(caption);
				this.categoryFields.Add(field);
				this.categoryTypes.Add(dataType);
				if(ChartVisualizerSettings.IsNumeric(dataType))
				{
					// The box starts ticked when its field is one of the saved series fields.
					var chk = new CheckButton{ Label = caption, Active = chartSettings.SeriesFields.Any(f => f == field) };
					chk.Show();
					this.boxSeries.Append(chk);
					this.seriesButtons.Add(new KeyValuePair<CheckButton, DbField>(chk, field));
				}
			}

			// IndexOf returns -1 for a value that is not listed, for example a saved category
			// column that is no longer visible; Math.Max then selects the first entry instead.
			this.cboType.Active = Math.Max(0, Array.IndexOf(chartTypes, chartSettings.ChartType));
			this.cboCategory.Active = Math.Max(0, this.categoryFields.FindIndex(f => f == chartSettings.CategoryField));
			this.cboDateGrouping.Active = Math.Max(0, Array.IndexOf(dateUnits, chartSettings.DateGrouping));
			this.cboAggregation.Active = Math.Max(0, Array.IndexOf(aggregations, chartSettings.Aggregation));
			this.chkLegend.Active = chartSettings.ShowLegend;
			this.chkValues.Active = chartSettings.ShowValues;
			this.chkSortByValue.Active = chartSettings.SortByValue;
			this.spnMaxCategories.Value = chartSettings.MaxCategories;

			// Brings the date grouping sensitivity in line with the selected category now that the
			// lists are filled.
			this.UpdateDateGrouping();
			// Replaces any object that CurrentSettings created before loading.
			this.currentSettings = chartSettings;
			this.initialized = true;

			return true;
		}

		public override bool SaveSettings(VisualizerSettingsCollection settings)
		{
			if(settings == null) throw new ArgumentNullException("settings");

			// The widgets are read first, so the stored settings reflect the page as it is now.
			this.UpdateCurrentSettings();
			settings.SetSettings(this.currentSettings);

			return true;
		}

		private void UpdateCurrentSettings()
		{
			if(!this.initialized) return;

			// With no selection (Active -1) the index becomes 0, so the type falls back to
			// ChartType.Bar.
			this.currentSettings.ChartType = chartTypes[Math.Max(0, this.cboType.Active)];
			// Unlike the other combos, no valid selection gives a null category instead of the
			// first entry.
			this.currentSettings.CategoryField = this.cboCategory.Active >= 0 && this.cboCategory.Active < this.categoryFields.Count ? this.categoryFields[this.cboCategory.Active] : null;
			this.currentSettings.DateGrouping = dateUnits[Math.Max(0, this.cboDateGrouping.Active)];
			this.currentSettings.Aggregation = aggregations[Math.Max(0, this.cboAggregation.Active)];
			this.currentSettings.SeriesFields = this.seriesButtons.Where(p => p.Key.Active).Select(p => p.Value).ToArray();
			this.currentSettings.ShowLegend = this.chkLegend.Active;
			this.currentSettings.ShowValues = this.chkValues.Active;
			this.currentSettings.SortByValue = this.chkSortByValue.Active;
			// The spin value is a double; with zero digits the cast to int loses nothing.
			this.currentSettings.MaxCategories = (int)this.spnMaxCategories.Value;
		}
	}
}
