/*
 * Shows a query's rows as a chart, summarizing them into category buckets rather than listing
 * them. Initialize, SetFilter and Refresh start a load on the lazy table model, and its
 * ListChanged event schedules one aggregation pass on the GLib main loop. The Aggregator groups
 * rows by the category column, and its Build output feeds the ChartArea, the print report and the
 * export table. Every load bumps loadGeneration, so an aggregation still running from an older
 * load stops on its next idle step. While data loads, the loading animation is shown; the hint,
 * no-data and error labels take its place when there is nothing to draw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Visualization
{
    /// <summary>
    /// Only one child widget is shown at a time, picked by SwitchToWidget from the chart area and
    /// the four status widgets built in the constructor.
    /// </summary>
    public class ChartVisualizer : DataQueryVisualizer
    {
        /// <summary>
        /// Rows folded into the aggregator per idle callback. With 1000 rows the passes cover 0–399
        /// and 400–799, then 800–999 builds the chart.
        /// </summary>
        private const int RowsPerIdleStep = 400;

        private readonly ChartArea area;
        private readonly Gtk.Image imgLoading;
        private readonly Gtk.Label lblNoData;
        private readonly Gtk.Label lblError;
        private readonly Gtk.Label lblHint;

        private DataQueryResult dataQueryResult;
        private LazyTableModel model;
        private ChartVisualizerSettings currentSettings;
        /// <summary>
        /// Set once an aggregation has been scheduled for the current load, so later ListChanged
        /// events from the same load are ignored. Initialize, SetFilter and Refresh clear it.
        /// </summary>
        private bool listChangedRaised;
        /// <summary>
        /// Makes a nested call to Initialize, arriving while one is already running, return without
        /// doing anything.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// Load counter. Each new load and each aggregation increments it, and a running idle loop
        /// quits once its captured value no longer matches.
        /// </summary>
        private int loadGeneration;
        /// <summary>
        /// Error caught while checking a ListChanged event, handed to the deferred callback so it
        /// can be shown instead of aggregating.
        /// </summary>
        private Exception exception;

        public override VisualizerSettingsBase CurrentSettings
        {
            get { return currentSettings; }
        }

        public override LazyTableModel Model
        {
            get { return model; }
        }

        public override bool TotalsShown
        {
            get { return false; }
        }

        public override bool SupportsSumming
        {
            get { return false; }
        }

        public override bool SupportsPrinting
        {
            get { return true; }
        }

        public override bool SupportsExporting
        {
            get { return true; }
        }

        public override event EventHandler Initialized;

        public ChartVisualizer()
        {
            area = new ChartArea();
            area.Show();

            imgLoading = FormHelper.LoadAnimation("Loading66.gif");
            imgLoading.Show();

            lblNoData = new Gtk.Label { Text = Translator.GetString("No data available.") };
            lblNoData.Show();
            lblError = new Gtk.Label { Ellipsize = Pango.EllipsizeMode.End, Xalign = 0.5f };
            lblError.Show();
            lblHint = new Gtk.Label
            {
                Text = Translator.GetString("Choose a category and the values to chart in View."),
                Wrap = true,
                Justify = Gtk.Justification.Center
            };
            lblHint.Show();
        }

        /// <summary>
        /// Both arguments must be non-null. Settings missing from the collection are replaced by a
        /// new ChartVisualizerSettings instance, which is then given defaults for this query.
        /// </summary>
        public override void Initialize(DataQueryResult query, VisualizerSettingsCollection settings, bool preserveSort = true)
        {
            if (query == null) {
                throw new ArgumentNullException("query");
            }
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }

            if (initializing) {
                return;
            }

            try {
                initializing = true;

                currentSettings = settings.GetSettings<ChartVisualizerSettings>() ?? new ChartVisualizerSettings();
                currentSettings.ApplyDefaults(query);
                area.Settings = currentSettings;

                // Unhook the previous result so its events no longer reach this visualizer.
                if (dataQueryResult != null) {
                    dataQueryResult.Result.ListChanged -= OnModelListChanged;
                }

                dataQueryResult = query;

                // With preserveSort, the old model's sort column and filter are applied to the new
                // result before it starts loading.
                if (model != null && preserveSort) {
                    query.Result.Sort(model.SortColumn);
                    query.Result.SetFilter(model.Filter);
                }

                query.Result.ListChanged += OnModelListChanged;

                // The old model is disposed only after the new one is assigned, and only when it
                // is a different object.
                LazyTableModel oldModel = model;
                model = query.Result;
                if (oldModel != null && oldModel != model) {
                    oldModel.Dispose();
                }

                listChangedRaised = false;
                loadGeneration++;

                // When Start returns false, a Reset event whose index is the last row is raised by
                // hand. That index satisfies the check in OnModelListChanged, so aggregation runs
                // at once.
                if (!query.Result.Start()) {
                    this.OnModelListChanged(query.Result, new ListChangedEventArgs(ListChangedType.Reset, query.Result.Count - 1));
                    return;
                }

                SwitchToWidget(imgLoading);
            }
            finally {
                initializing = false;
            }
        }

        /// <summary>
        /// Restarts the load with the new filter and invalidates any aggregation in progress.
        /// </summary>
        public override void SetFilter(string filter)
        {
            listChangedRaised = false;
            loadGeneration++;
            dataQueryResult.Result.SetFilter(filter);
            SwitchToWidget(imgLoading);
        }

        /// <summary>
        /// Same sequence as SetFilter, but reloads the data without changing the filter.
        /// </summary>
        public override void Refresh()
        {
            listChangedRaised = false;
            loadGeneration++;
            dataQueryResult.Result.Restart();
            SwitchToWidget(imgLoading);
        }

        /// <summary>
        /// Reacts only to a Reset whose NewIndex is the last row, or to ItemAdded; every other
        /// change type returns early. If reading model.Count throws, the exception is kept and
        /// shown later.
        /// </summary>
        private void OnModelListChanged(object sender, ListChangedEventArgs e)
        {
            if (listChangedRaised) {
                return;
            }

            exception = null;

            try {
                if (e.ListChangedType != ListChangedType.Reset || model.Count - 1 != e.NewIndex) {
                    if (e.ListChangedType != ListChangedType.ItemAdded) {
                        return;
                    }
                }
            }
            catch (Exception ex) {
                exception = ex;
                ErrorHandling.LogException(ex, ErrorSeverity.Warning);
            }

            // Set before deferring, so further events in this load cannot queue a second pass.
            listChangedRaised = true;

            // A zero timeout runs the work later on the main loop, outside the event handler.
            // Returning false makes it run only once.
            GLib.Timeout.Add(0, () => {
                if (exception != null) {
                    ShowError(exception);
                }
                else {
                    BeginAggregate();
                }
                return false;
            });
        }

        /// <summary>
        /// Takes a new generation number for itself. A later Initialize, SetFilter or Refresh
        /// increments loadGeneration again, and the idle loop sees that and stops.
        /// </summary>
        private void BeginAggregate()
        {
            int generation = ++loadGeneration;
            Aggregator aggregator = new Aggregator(dataQueryResult, currentSettings);

            // No usable category, or no series, means there is nothing to chart, so the hint is
            // shown and Initialized is still raised.
            if (aggregator.CategoryIndex < 0 || aggregator.SeriesCount == 0) {
                SwitchToWidget(lblHint);
                OnInitialized();
                return;
            }

            // The row count is read once, so rows added after this point are not included in this
            // pass.
            int count = model.Count;
            if (count == 0) {
                area.Data = null;
                SwitchToWidget(lblNoData);
                OnInitialized();
                return;
            }

            SwitchToWidget(imgLoading);

            int index = 0;
            // Returning true reschedules the idle callback for the next block of rows. Returning
            // false ends the loop after the chart is built, an error occurs, or the pass is
            // superseded.
            GLib.Idle.Add(() => {
                // A superseded pass returns quietly without raising Initialized.
                if (generation != loadGeneration) {
                    return false;
                }

                try {
                    int end = Math.Min(count, index + RowsPerIdleStep);
                    while (index < end) {
                        aggregator.Add(model[index]);
                        index++;
                    }

                    if (index < count) {
                        return true;
                    }

                    // A Build result with IsEmpty set shows the no-data label instead of the
                    // chart.
                    area.Data = aggregator.Build();
                    SwitchToWidget(area.Data.IsEmpty ? (Gtk.Widget)lblNoData : area);
                    area.QueueDraw();
                }
                catch (Exception ex) {
                    ErrorHandling.LogException(ex, ErrorSeverity.Warning);
                    ShowError(ex);
                }

                // Reached after both success and error, so listeners always hear that loading
                // finished.
                OnInitialized();
                return false;
            });
        }

        private void OnInitialized()
        {
            if (Initialized != null) {
                Initialized(this, EventArgs.Empty);
            }
        }

        private void ShowError(Exception ex)
        {
            // The message is shown in the label and the full exception text in its tooltip.
            lblError.Text = ex.Message;
            lblError.TooltipText = ex.ToString();
            SwitchToWidget(lblError);
        }

        /// <summary>
        /// Does nothing if the widget is already the child, which avoids replacing a child with
        /// itself.
        /// </summary>
        private void SwitchToWidget(Gtk.Widget widget)
        {
            if (Child == widget) {
                return;
            }

            Child = widget;
            widget.Show();
        }

        /// <summary>
        /// Renders the current chart to a uniquely named PNG in the temp folder, reads its bytes,
        /// and always tries to delete the file. If rendering fails, PictureData stays null, but the
        /// report still carries the summary table. Without data yet, an empty ChartData is used.
        /// </summary>
        public override Report GetPrintData(string title)
        {
            ChartReportForm.Register("ChartReport");

            ChartData data = area.Data ?? new ChartData();
            byte[] png = null;
            string tempFile = Path.Combine(Path.GetTempPath(), "axispos-chart-" + Guid.NewGuid().ToString("N") + ".png");
            try {
                ChartArea.RenderToPng(tempFile, data, currentSettings, 1600, (int)Math.Round(918.6602870813397));
                png = File.ReadAllBytes(tempFile);
            }
            catch (Exception ex) {
                ErrorHandling.LogException(ex, ErrorSeverity.Warning);
            }
            finally {
                // Errors while deleting the temp file are swallowed so they cannot hide the
                // report.
                try {
                    if (File.Exists(tempFile)) {
                        File.Delete(tempFile);
                    }
                }
                catch (Exception) { }
            }

            return new ChartReport {
                PictureData = png,
                ReportDetails = data.ToDataTable(true, currentSettings.Aggregation),
                ReportHasFooter = false,
                ReportDate = BusinessDomain.GetFormattedDate(BusinessDomain.Now),
                ReportName = title
            };
        }

        /// <summary>
        /// The first column holds the category text. Each series then gets its own column type, and
        /// in Count mode every series is Int64, matching the types Build assigns.
        /// </summary>
        public override DataExchangeSet GetExportData(string title)
        {
            ChartData data = area.Data ?? new ChartData();
            DataType[] types = new DataType[data.Series.Count + 1];
            types[0] = DataType.String;
            for (int i = 0; i < data.Series.Count; i++) {
                types[i + 1] = currentSettings.Aggregation == ChartAggregation.Count
                    ? DataType.Int64
                    : data.Series[i].Type;
            }
            return new DataExchangeSet(title, data.ToDataTable(false, currentSettings.Aggregation), false, types);
        }

        public override void ShowTotals()
        {
        }

        public override void HideTotals()
        {
        }

        // ---------- aggregation ----------

        private class Bucket
        {
            /// <summary>
            /// Used for ordering when the chart is not sorted by value. Dates keep their own value,
            /// other comparable non-string values keep theirs, and everything else uses the label
            /// text.
            /// </summary>
            public IComparable SortKey;
            public string Label;
            /// <summary>
            /// Counts every row in the bucket, including rows whose series value could not be
            /// converted to a number.
            /// </summary>
            public int Count;
            public double[] Sum;
            /// <summary>
            /// Starts at positive infinity; Value reports 0 if it never changes.
            /// </summary>
            public double[] Min;
            /// <summary>
            /// Starts at negative infinity; Value reports 0 if it never changes.
            /// </summary>
            public double[] Max;
        }

        /// <summary>
        /// Collects rows into buckets keyed by category, keeping per-series sum, minimum and
        /// maximum plus a row count. Rows are added one at a time, then Build is called once to
        /// sort, trim and produce the chart data.
        /// </summary>
        private class Aggregator
        {
            private readonly ChartVisualizerSettings settings;
            private readonly DataQueryResult result;
            private readonly int[] seriesIndexes;
            private readonly DataType[] seriesTypes;
            private readonly string[] seriesNames;
            private readonly DataType categoryType;
            /// <summary>
            /// Looks up buckets by grouping key. The order list keeps them in the order their first
            /// row arrived.
            /// </summary>
            private readonly Dictionary<string, Bucket> buckets = new Dictionary<string, Bucket>();
            private readonly List<Bucket> order = new List<Bucket>();

            public int CategoryIndex { get; private set; }

            public int SeriesCount
            {
                get { return seriesIndexes.Length; }
            }

            public Aggregator(DataQueryResult result, ChartVisualizerSettings settings)
            {
                this.result = result;
                this.settings = settings;

                CategoryIndex = ChartVisualizerSettings.IndexOf(result, settings.CategoryField);
                categoryType = CategoryIndex >= 0
                    ? ReportProvider.GetDataFieldType(result.Columns[CategoryIndex].Field)
                    : DataType.String;

                // Series fields that cannot be found in the query result are dropped.
                List<int> seriesList = settings.SeriesFields
                    .Select(f => ChartVisualizerSettings.IndexOf(result, f))
                    .Where(i => i >= 0)
                    .ToList();
                // Example: with no series chosen, the category column is used. If the category is
                // also missing, the list ends up empty and the chart shows the hint.
                if (settings.Aggregation == ChartAggregation.Count) {
                    // A count chart only needs one series; without one the
                    // category column itself is counted.
                    seriesList = seriesList.Take(1).DefaultIfEmpty(CategoryIndex).Where(i => i >= 0).ToList();
                }
                seriesIndexes = seriesList.ToArray();
                seriesTypes = seriesIndexes.Select(i => ReportProvider.GetDataFieldType(result.Columns[i].Field)).ToArray();
                // In Count mode there is a single "Count" series name, matching the one series
                // index left by the step above.
                seriesNames = settings.Aggregation == ChartAggregation.Count
                    ? new[] { Translator.GetString("Count") }
                    : seriesIndexes.Select(i => ReportProvider.GetReportFieldColumnName(result, i)).ToArray();
            }

            /// <summary>
            /// CategoryIndex must be zero or greater. BeginAggregate only adds rows after checking
            /// that.
            /// </summary>
            public void Add(LazyTableDataRow row)
            {
                object categoryValue = row[CategoryIndex];
                string key;
                IComparable sortKey;
                string label;
                GroupKey(categoryValue, out key, out sortKey, out label);

                Bucket bucket;
                if (!buckets.TryGetValue(key, out bucket)) {
                    bucket = new Bucket {
                        SortKey = sortKey,
                        Label = label,
                        Sum = new double[seriesIndexes.Length],
                        Min = Enumerable.Repeat(double.PositiveInfinity, seriesIndexes.Length).ToArray(),
                        Max = Enumerable.Repeat(double.NegativeInfinity, seriesIndexes.Length).ToArray()
                    };
                    buckets[key] = bucket;
                    order.Add(bucket);
                }

                bucket.Count++;
                // Count mode needs only the row tally, so series values are not read.
                if (settings.Aggregation == ChartAggregation.Count) {
                    return;
                }

                for (int i = 0; i < seriesIndexes.Length; i++) {
                    double number;
                    // Values that are null, DBNull or cannot be converted are skipped. They change
                    // neither sum, minimum nor maximum.
                    if (!TryToDouble(row[seriesIndexes[i]], out number)) {
                        continue;
                    }
                    bucket.Sum[i] += number;
                    bucket.Min[i] = Math.Min(bucket.Min[i], number);
                    bucket.Max[i] = Math.Max(bucket.Max[i], number);
                }
            }

            /// <summary>
            /// Works out the bucket key, the sort key and the display label for a category value.
            /// </summary>
            private void GroupKey(object category, out string key, out IComparable sortKey, out string label)
            {
                // A date category is grouped by the start of its period, so rows in the same
                // period share a key whatever their time of day.
                if (ChartVisualizerSettings.IsDate(categoryType) && TryToDate(category, out DateTime date)) {
                    DateTime start;
                    switch (settings.DateGrouping) {
                    case DateUnits.Week:
                        // Steps back to the Monday of the week. Wednesday (3) gives (3+6)%7 = 2
                        // days back, and Sunday (0) gives 6 days back.
                        start = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
                        label = BusinessDomain.GetFormattedDate(start);
                        break;
                    case DateUnits.Month:
                        start = new DateTime(date.Year, date.Month, 1);
                        label = start.ToString("MMM yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        break;
                    case DateUnits.Year:
                        start = new DateTime(date.Year, 1, 1);
                        label = start.Year.ToString(System.Globalization.CultureInfo.CurrentCulture);
                        break;
                    default:
                        start = date.Date;
                        label = BusinessDomain.GetFormattedDate(start);
                        break;
                    }
                    // The key is the period start in the invariant sortable format, so it does not
                    // depend on culture or on how the label is formatted.
                    key = start.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
                    sortKey = start;
                    return;
                }

                // Null and DBNull share one bucket with an empty key and a translated "(empty)"
                // label.
                if (category == null || category is DBNull) {
                    key = string.Empty;
                    label = Translator.GetString("(empty)");
                    sortKey = string.Empty;
                    return;
                }

                string text;
                try {
                    // If formatting by the column type throws, the value's own ToString is used
                    // instead.
                    text = ReportProvider.DataTypeToString(category, categoryType);
                }
                catch {
                    text = category.ToString();
                }
                if (string.IsNullOrEmpty(text)) {
                    text = Translator.GetString("(empty)");
                }
                key = text;
                label = text;

                IComparable comparable = category as IComparable;
                // Numbers and other non-string values keep their natural order, so 10 sorts after
                // 9. Strings sort by their text.
                sortKey = comparable != null && !(category is string) ? comparable : (IComparable)text;
            }

            /// <summary>
            /// Must be called after all rows have been added. SeriesCount must be above zero,
            /// because ordering and trimming read series 0.
            /// </summary>
            public ChartData Build()
            {
                ChartData data = new ChartData {
                    CategoryName = CategoryIndex >= 0
                        ? ReportProvider.GetReportFieldColumnName(result, CategoryIndex)
                        : string.Empty
                };

                List<Bucket> buckets = order.ToList();
                buckets.Sort((a, b) => {
                    // By value means descending absolute value of the first series; otherwise
                    // buckets follow CompareKeys.
                    if (settings.SortByValue) {
                        return Math.Abs(Value(b, 0)).CompareTo(Math.Abs(Value(a, 0)));
                    }
                    return CompareKeys(a.SortKey, b.SortKey);
                });

                // Collapse the long tail into a single "Others" bucket so the
                // chart stays readable.
                if (settings.MaxCategories > 0 && buckets.Count > settings.MaxCategories) {
                    List<Bucket> ranked = buckets
                        .OrderByDescending(b => Math.Abs(Value(b, 0)))
                        .ToList();
                    HashSet<Bucket> kept = new HashSet<Bucket>(ranked.Take(settings.MaxCategories - 1));
                    Bucket others = new Bucket {
                        Label = Translator.GetString("Others"),
                        SortKey = string.Empty,
                        Sum = new double[seriesIndexes.Length],
                        Min = Enumerable.Repeat(double.PositiveInfinity, seriesIndexes.Length).ToArray(),
                        Max = Enumerable.Repeat(double.NegativeInfinity, seriesIndexes.Length).ToArray()
                    };
                    foreach (Bucket b in buckets.Where(b => !kept.Contains(b))) {
                        others.Count += b.Count;
                        for (int i = 0; i < seriesIndexes.Length; i++) {
                            others.Sum[i] += b.Sum[i];
                            // Minimum and maximum merge like the per-row updates, so a bucket
                            // still at infinity leaves Others unchanged for that series.
                            others.Min[i] = Math.Min(others.Min[i], b.Min[i]);
                            others.Max[i] = Math.Max(others.Max[i], b.Max[i]);
                        }
                    }
                    buckets = buckets.Where(kept.Contains).ToList();
                    buckets.Add(others);
                }

                data.Categories = buckets.Select(b => b.Label).ToArray();
                for (int i = 0; i < seriesIndexes.Length; i++) {
                    // The loop variable is copied so each series' Select uses its own index.
                    int index = i;
                    data.Series.Add(new ChartSeries {
                        Name = seriesNames[i],
                        Type = settings.Aggregation == ChartAggregation.Count ? DataType.Int64 : seriesTypes[i],
                        Values = buckets.Select(b => Value(b, index)).ToArray()
                    });
                }

                return data;
            }

            /// <summary>
            /// Gives the number charted for one bucket and series under the current aggregation.
            /// </summary>
            private double Value(Bucket bucket, int series)
            {
                switch (settings.Aggregation) {
                case ChartAggregation.Count:
                    return bucket.Count;
                case ChartAggregation.Average:
                    // The divisor is the bucket's row count, including rows whose value was
                    // skipped.
                    return bucket.Count != 0 ? bucket.Sum[series] / bucket.Count : 0;
                case ChartAggregation.Minimum:
                    return double.IsInfinity(bucket.Min[series]) ? 0 : bucket.Min[series];
                case ChartAggregation.Maximum:
                    return double.IsInfinity(bucket.Max[series]) ? 0 : bucket.Max[series];
                default:
                    return bucket.Sum[series];
                }
            }

            /// <summary>
            /// A null key sorts before a non-null one. Strings of the same type compare by current
            /// culture ignoring case, other same-type keys use CompareTo, and mixed types compare
            /// by ToString text.
            /// </summary>
            private static int CompareKeys(IComparable a, IComparable b)
            {
                if (a == null || b == null) {
                    if (a != null) {
                        return 1;
                    }
                    if (b != null) {
                        return -1;
                    }
                    return 0;
                }
                if (a.GetType() == b.GetType()) {
                    string text = a as string;
                    if (text != null) {
                        return string.Compare(text, (string)(object)b, StringComparison.CurrentCultureIgnoreCase);
                    }
                    return a.CompareTo(b);
                }
                return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }

            private static bool TryToDouble(object value, out double number)
            {
                number = 0;
                if (value == null || value is DBNull) {
                    return false;
                }
                if (value is double) { number = (double)value; return true; }
                if (value is float) { number = (float)value; return true; }
                if (value is decimal) { number = (double)(decimal)value; return true; }
                if (value is int) { number = (int)value; return true; }
                if (value is long) { number = (long)value; return true; }
                if (value is short) { number = (short)value; return true; }
                if (value is bool) { number = (bool)value ? 1 : 0; return true; }
                string text = value as string;
                if (text != null) {
                    return double.TryParse(text, System.Globalization.NumberStyles.Any,
                               System.Globalization.CultureInfo.CurrentCulture, out number)
                        || double.TryParse(text, System.Globalization.NumberStyles.Any,
                               System.Globalization.CultureInfo.InvariantCulture, out number);
                }
                try {
                    number = Convert.ToDouble(value, System.Globalization.CultureInfo.CurrentCulture);
                    return true;
                }
                catch {
                    return false;
                }
            }

            /// <summary>
            /// Accepts a DateTime or a string that parses in the current or invariant culture.
            /// Anything else returns false, and GroupKey then falls back to text grouping.
            /// </summary>
            private static bool TryToDate(object value, out DateTime date)
            {
                if (value is DateTime) {
                    date = (DateTime)value;
                    return true;
                }
                string text = value as string;
                if (text != null) {
                    return DateTime.TryParse(text, System.Globalization.CultureInfo.CurrentCulture,
                               System.Globalization.DateTimeStyles.None, out date)
                        || DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                               System.Globalization.DateTimeStyles.None, out date);
                }
                date = DateTime.MinValue;
                return false;
            }
        }
    }
}
