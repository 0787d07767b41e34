/*
 * Draws a pie chart from two columns of a query result. Each row's value is summed under its
 * label, the largest sums become slices, and the rest are grouped into one Other slice. SetData
 * picks the columns and subscribes to the result's ListChanged. Each change is passed, under a
 * lock, to a zero-delay GLib timeout, so UpdateChart runs on the GTK main loop and reads only rows
 * not yet counted. ApplyFilter and Refresh clear the sums and show a loading animation until the
 * next change arrives. AddChild swaps the first child, so the animation, the chart or a message
 * label is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Data.Utils;
using Warehouse.Presentation;
using Warehouse.Presentation.Visualization;
using Color = System.Drawing.Color;

internal sealed partial class ChartPanel : ChartContainer
{
	#region Private Fields

	/// <summary>
	/// The result being charted, kept so SetData can unsubscribe from its list before switching to
	/// another.
	/// </summary>
	private DataQueryResult dataQueryResult;
	private readonly ChartContext wPieChart;
	private readonly Image imgLoadChart;
	private readonly Label lblEmpty;
	/// <summary>
	/// Running sum of the value column per label; its keys are what the slices are sorted from.
	/// </summary>
	private readonly Dictionary<string, double> valueByLabel = new Dictionary<string, double>();
	/// <summary>
	/// Column positions found by SetData; -1 means the column was not found.
	/// </summary>
	private int indexLabel = -1;
	private int indexValue = -1;
	/// <summary>
	/// Rows already added to valueByLabel, so each change reads only rows from this index up to the
	/// change's NewIndex.
	/// </summary>
	private int entriesRead;
	private DataType valueDataType;
	private LabelMode labelMode;
	/// <summary>
	/// Slice limit, counting the Other slice; int.MaxValue means no grouping in practice.
	/// </summary>
	private int maxSlices = int.MaxValue;
	private int maxChars = int.MaxValue;
	/// <summary>
	/// True while an update is queued on the main loop, so further changes only replace the stored
	/// sender and args instead of queuing again.
	/// </summary>
	private bool finished;
	/// <summary>
	/// startRefreshTime is set when the loading animation is requested, and refreshTime keeps how
	/// long the last load took, measured when the next widget replaces it.
	/// </summary>
	private DateTime? startRefreshTime;
	private TimeSpan? refreshTime;
	private EventHandler DataChanged;

	/// <summary>
	/// When true the chart is redrawn as rows arrive; otherwise only once the change reaches the
	/// last row of the list.
	/// </summary>
	private bool showPartial;
	/// <summary>
	/// The latest change, read by the queued main-loop update under locker.
	/// </summary>
	private object listModelSender;
	private ListChangedEventArgs eventArgsChange;
	private readonly Color[] baseColors = new Color[] {
		Color.FromArgb(57, 96, 142),
		Color.FromArgb(144, 58, 56),
		Color.FromArgb(116, 140, 65),
		Color.FromArgb(95, 73, 121),
		Color.FromArgb(54, 129, 149),
		Color.FromArgb(186, 112, 50)};

	/// <summary>
	/// Set by SetData, ApplyFilter and Refresh, and cleared by the next list change, so an update
	/// queued before the reset does not run.
	/// </summary>
	private bool isStopped;
	private readonly object locker = new object();
	#endregion

	#region Events

	public void AddDataChanged(EventHandler value)
	{
		// Adds the handler without a lock: the combined delegate is written only if the field
		// still holds the value it was built from; otherwise the loop retries with the newer
		// value.
		EventHandler handler = this.DataChanged;
		EventHandler comparand;
		do {
			comparand = handler;
			EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
			handler = Interlocked.CompareExchange<EventHandler>(ref this.DataChanged, value2, comparand);
		}
		while (handler != comparand);
	}

	public void RemoveDataChanged(EventHandler value)
	{
		// Same retry loop as AddDataChanged, with the handler removed instead of added.
		EventHandler handler = this.DataChanged;
		EventHandler comparand;
		do {
			comparand = handler;
			EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
			handler = Interlocked.CompareExchange<EventHandler>(ref this.DataChanged, value2, comparand);
		}
		while (handler != comparand);
	}
	#endregion

	#region Public Interface

	public ChartPanel()
	{
		wPieChart = new ChartContext {
			Inclination = 1.4137166738510132,
			AutoSize = true,
			Radius = 50f
		};

		wPieChart.padding.Width  = 5;
		wPieChart.padding.Height = 5;

		wPieChart.GetPieArea().SetZoom(0.95f);
		wPieChart.GetLegend().SetZoom(0.95f);
		wPieChart.GetLegend().SetRelativeTextHeight(0.3f);
		wPieChart.GetSettings().SetVisible(true);
		wPieChart.GetSettings().SetAuxiliary(0.8f);
		wPieChart.GetSettings().SetStyle(StrokeSettings.StrokeStyle.Normal);

		wPieChart.Show();

		// The animation, chart and empty label are created once, and AddChild swaps them in as the
		// state changes.
		imgLoadChart = FormHelper.LoadAnimation(GladeFiles.AnimProgressBigSilver);
		imgLoadChart.Show();

		lblEmpty = new Label { Text = Translator.GetString(Strings.NoDataFilled) };
		lblEmpty.Show();
	}
	
	public ChartContext GetChart()
	{
		return wPieChart;
	}

	public DataType GetValueType()
	{
		return valueDataType;
	}

	public void SetMaxGroups(int value)
	{
		maxSlices = value;
	}

	public int GetMaxGroups()
	{
		return maxSlices;
	}

	public int GetMaxLabelLength()
	{
		return maxChars;
	}

	public void SetMaxLabelLength(int value)
	{
		maxChars = value;
	}

	public LabelMode GetLabelMode()
	{
		return labelMode;
	}

	public void SetLabelMode(LabelMode labelMode)
	{
		this.labelMode = labelMode;
	}

	public bool GetShowPartial()
	{
		return (showPartial);
	}

	public void SetShowPartial(bool showPartial)
	{
		this.showPartial = showPartial;
	}

	public void SetData(DataQueryResult value, DbField labelField, DbField valueField)
	{
		indexValue = -1;
		indexLabel = -1;

		// Only visible columns count; the first visible match for each field wins, and the scan
		// stops once both are found.
		for (int col = 0; col < value.Columns.Length; col++)
		{
			if (DataQueryVisualizer.CheckColumnVisible(value, col))
			{
				if (value.Columns[col].Field.StrongField == labelField)
				{
					indexLabel = col;
				}
				else if (value.Columns[col].Field.StrongField == valueField)
				{
					indexValue = col;
					valueDataType = ReportProvider.GetDataFieldType(value.Columns[col].Field);
				}

				if (indexLabel >= 0 && indexValue >= 0)
				{
					break;
				}
			}
		}
		
		// A missing column returns before any re-subscription, so the previous result stays
		// subscribed while the message replaces the chart.
		if (indexLabel < 0)
		{
			AddEmptyMessage(String.Format(Translator.GetString(Strings.NoLabelReport), Translator.GetReportFieldColumnName(labelField)));
			return;
		}

		if (indexValue < 0)
		{
			AddEmptyMessage(String.Format(Translator.GetString(Strings.ColumnNameMissing), Translator.GetReportFieldColumnName(valueField)));
			return;
		}
		
		valueByLabel.Clear();
		entriesRead = 0;

		if (dataQueryResult != null)
		{
			// Unsubscribed first, so changes from an earlier result no longer reach this panel.
			dataQueryResult.Result.ListChanged -= DqlResultListChanged;
		}

		value.Result.ListChanged += DqlResultListChanged;
		dataQueryResult = value;

		isStopped = true;

		// Start fetches the rows at once, so a Reset is raised by hand with the last row index and
		// the rows are read now (NewIndex is -1 for an empty result).
		value.Result.Start();
		DqlResultListChanged(value.Result, 
			new ListChangedEventArgs(ListChangedType.Reset, 
				value.Result.Count-1));
	}

	public void ApplyFilter(string filter)
	{
		// Filtering restarts the sums from zero; the filtered rows arrive later through
		// ListChanged, with the animation shown meanwhile.
		isStopped = true;
		finished = false;
		valueByLabel.Clear();
		entriesRead = 0;

		((IFilterable)dataQueryResult.Result).SetFilter(filter);
		AddChild(imgLoadChart);
	}

	public void Refresh()
	{
		// Same reset as ApplyFilter, but the result is re-run unchanged.
		isStopped = true;
		finished = false;
		valueByLabel.Clear();
		entriesRead = 0;

		dataQueryResult.Result.Restart();
		AddChild(imgLoadChart);
	}
	#endregion

	private void DqlResultListChanged(object sender, ListChangedEventArgs e)
	{
		// A Reset waits for the lock so it is never dropped; other change types are skipped while
		// the lock is held.
		if (e.ListChangedType == ListChangedType.Reset)
		{
			Monitor.Enter(locker);
		}
		else if (!Monitor.TryEnter(locker))
		{
			return;
		}
		try
		{
			listModelSender = sender;
			eventArgsChange = e;
			isStopped = false;

			if (finished)
			{
				return;
			}

			// A zero-delay timeout runs SyncDqlResultListChanged on the GLib main loop, where the
			// widgets are changed.
			GLib.Timeout.Add(0, () => SyncDqlResultListChanged());

			finished = true;
		}
		finally
		{
			Monitor.Exit(locker);
		}
	}
	
	private bool SyncDqlResultListChanged()
	{
		// The update is skipped while stopped or while no application configuration is loaded;
		// returning false removes the timeout after one run.
		lock (locker)
			if (!isStopped && BusinessDomain.AppConfiguration != null)
			{
				UpdateChart(listModelSender, eventArgsChange);
				finished = false;
			}

		return false;
	}

	private void UpdateChart(object sender, ListChangedEventArgs e)
	{
		var lazy = (LazyTableModel)sender;
		
		try
		{
			// Example: after rows 0 to 9 and a change with NewIndex 14, rows 10 to 14 are read. A
			// row with a null label is counted as read but adds nothing, and a null value adds 0.
			while (entriesRead <= e.NewIndex)
			{
				LazyTableDataRow data = lazy[entriesRead];

				string label = (string) data[indexLabel];
				if (label != null)
				{
					double value = Convert.ToDouble(data[indexValue] ?? 0d);

					if (valueByLabel.ContainsKey(label))
						valueByLabel[label] += value;
					else
						valueByLabel.Add(label, value);
				}

				entriesRead++;
			}
		}
		catch (ArgumentOutOfRangeException)
		{
			// A row past the list's end stops this pass; entriesRead keeps the position reached
			// for the next change.
			return;
		}
		
		// Without showPartial, slices are rebuilt only by the change that reaches the last row.
		if (!showPartial && e.NewIndex < lazy.Count - 1)
		{
			return;
		}

		List<string> labels = new List<string>(valueByLabel.Keys);
		// KeySorter orders labels by descending sum.
		labels.Sort(KeySorter);
		
		wPieChart.Slices.Clear();
		
		// Count the slices until 'Other'
		int i = 0;
		// Example: with maxSlices 5 and 8 labels, slices 0 to 3 hold the four largest sums, i
		// stops at 4, and the Other slice sums labels 4 to 7.
		for (; i < Math.Min(labels.Count, maxSlices - 1); i++)
			wPieChart.Slices.Add(new ChartSlice{Weight = valueByLabel[labels[i]] });
		
		// If there's more labels that needs grouped in 'other'
		if (i == maxSlices - 1)
		{
			double other = 0;
			for (; i < labels.Count; i++)
				other += valueByLabel[labels[i]];   
			
			wPieChart.Slices.Add(new ChartSlice{Weight = other });
		}
		
		// Change colors
		i = 0;
		// Every slice but the last takes its own label, and the last is named Other when it is the
		// grouped slice. Example: with 8 labels and maxSlices 5, slice 4 gets Other; with 3
		// labels, slice 2 keeps labels[2].
		for (; i < wPieChart.Slices.Count-1; i++)
			SetSliceAttributes(i, labels[i]);

		if (i == maxSlices - 1)
			SetSliceAttributes(i, Translator.GetString(Strings.Other));
		else if (i < wPieChart.Slices.Count)
			SetSliceAttributes(i, labels[i]);
		
		// The chart replaces the animation once any row was read; the empty label is used only
		// when the list has no rows.
		if (entriesRead > 0)
			AddChild(wPieChart);
		else if (lazy.Count == 0)
			AddChild(lblEmpty);

		// DataChanged is raised only for Reset changes, such as the one SetData raises by hand.
		if (e.ListChangedType == ListChangedType.Reset)
		{
			EventHandler handler = DataChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}

	private void AddChild(Widget w)
	{
		// Requesting the animation starts the timer; if the previous load took under one second,
		// the animation is not shown.
		if (w == imgLoadChart)
		{
			startRefreshTime = DateTime.Now;

			if (refreshTime != null && refreshTime < TimeSpan.FromMilliseconds(1000))
			{
				return;
			}
		}
		else if (startRefreshTime != null)
		{
			// Any other widget ends the timing started by the animation.
			refreshTime = DateTime.Now - startRefreshTime;
			startRefreshTime = null;
		}

		// Only the first child is replaced, and only when it differs from w.
		if (Children.Length > 0)
		{
			if (Children[0] != w)
			{
				Remove(Children[0]);
				base.Add(w);
			}
		}
		else
		{
			base.Add(w);
		}

		if (!Sensitive)
		{
			return;
		}

		// While the panel is sensitive, the new child is switched off and on again.
		w.Sensitive = false;
		w.Sensitive = true;
	}

	private void SetSliceAttributes(int pos, string label)
	{
		ChartSlice record = wPieChart.Slices[pos];
		
		// The base color repeats every baseColors.Length - 1 slices, and each repeat adds 0.07 to
		// saturation and brightness, capped at 1. Example: pos 7 gives index 2 and pass 1.
		Color color = baseColors[pos % (baseColors.Length - 1)];
		int pass = pos / (baseColors.Length - 1);

		float hue        = color.GetHue();
		float saturation = color.GetSaturation();
		float brightness = color.GetBrightness();
			
		saturation = (float)Math.Min(1, saturation + 0.07 * pass);
		brightness = (float)Math.Min(1, brightness + 0.07 * pass);
		
		record.Color = ChartColors.ColorFromHsb(hue, saturation, brightness).ToSDColor();
		record.SetTag(label);

		// labelMode picks the text drawn on the slice; percentages are the slice's GetPercentage
		// times 100.
		switch (labelMode)
		{
			case LabelMode.Empty:
				record.Label = String.Empty;
				break;
			case LabelMode.Percentage:
				record.Label = Percent.ToString(record.GetPercentage()*100);
				break;
			case LabelMode.Value:
				record.Label = RoundValue(record.Weight);
				break;
			case LabelMode.Name:
				record.Label = RoundString(label);
				break;
			case LabelMode.NameValue:
				record.Label = RoundString(label) + Constants.SPACE + RoundValue(record.Weight) + Constants.PARENTHESIS_RIGHT;
				break;
			case LabelMode.NamePercentage:
				record.Label = RoundString(label) + Constants.SPACE + Percent.ToString(record.GetPercentage()*100) + Constants.PARENTHESIS_RIGHT;
				break;
		}

		// The tooltip carries the name, value, total and percentage whatever labelMode is.
		record.Tooltip = string.Concat(
			RoundString(label),
			Constants.SPACE,
			string.Format(
				Translator.GetString(Strings.ToolTipChart), 
				RoundValue(record.Weight),
				RoundValue(record.GetTotal())),
			Constants.SPACE,
			Percent.ToString(record.GetPercentage()*100));
	}

	private string RoundString(string str)
	{
		if (string.IsNullOrEmpty(str))
			return str;

		// Labels longer than maxChars are cut and end with Constants.POINTS; null and empty labels
		// come back as given.
		if (str.Length > maxChars)
			return str.Substring(0, maxChars) + Constants.POINTS;

		return str;
	}

	private string RoundValue(double val)
	{
		// Quantities and money values use their own formatting; other types fall back to
		// double.ToString.
		switch (valueDataType)
		{
			case DataType.Quantity:
				return Quantity.ToString(val);
			case DataType.Cost:
				return Currency.ToString(val, PriceType.Purchase);
			case DataType.Price:
				return Currency.ToString(val, PriceType.Sale);
			case DataType.PriceTotal:
			case DataType.PercentageTotal:
				return Currency.ToString(val, PriceType.SaleTotal);
			default:
				return val.ToString();
		}
	}

	private int KeySorter(string key1, string key2)
	{
		// Orders by descending sum, so the largest labels become the first slices; equal sums
		// compare as 0.
		if (valueByLabel[key1] > valueByLabel[key2])
		{
			return -1;
		}
		
		return valueByLabel[key1] < valueByLabel[key2] ? 1 : 0;
	}

	// The pie panel's message in place of the chart when its query lacks a column it needs.
	private void AddEmptyMessage(string message)
	{
		lblEmpty.Text = message;
		AddChild(lblEmpty);
	}
}

/// <summary>The texts of the pie panel (translation keys).</summary>
internal static partial class Strings
{
	public const string NoDataFilled = "No data available.";
	/// <summary>
	/// {0} takes the column name of the missing label field.
	/// </summary>
	public const string NoLabelReport = "The report has no column {0} to name the slices by.";
	public const string ColumnNameMissing = "The report has no column {0}.";
	public const string Other = "Other";
	/// <summary>
	/// {0} is the slice value and {1} the total, both formatted by RoundValue.
	/// </summary>
	public const string ToolTipChart = "{0} of {1}";
}

/// <summary>The resources the pie panel shows.</summary>
internal static partial class GladeFiles
{
	public const string AnimProgressBigSilver = "LoadingLarge.gif";
}
