using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Visualization;

/// <summary>
/// Gráfico de barras que muestra los resultados de una consulta de datos.
/// </summary>
internal sealed partial class ReportChart: ChartContainer
	{
	private readonly Gtk.Image loadingLogo;
	private readonly Gtk.Label noDataLabel;
	private DataQueryResult queryResult;
	private DateUnits keyFieldAggregatesBy;
	private DateUnits dateFieldAggregatesBy;
	private int keyFieldIndex;
	private DataType keyFieldType;
	private int[] resultsFieldIndices;
	private DbField[] fields;
	private DataType[] resultsFieldTypes;
	private DataType fieldType;
	private int updatedRows;
	private DateTime? loadingStart;
	private TimeSpan? lastLoadingtime;
	private EventHandler rendered;
	private readonly BarChartView chart;
	private bool showPartialData;
	private bool isUpdating;
	private object callbackArgs;
	private ListChangedEventArgs args;
	private bool isFirstPass;
	private readonly SortedDictionary<object, double[]> valueIndex=new SortedDictionary<object, double[]>();
	private readonly ColorD[] colors=new ColorD[]
		{
		new ColorD(0.27058823529411763, 0.4470588235294118, 0.6549019607843137, 1.0),
		new ColorD(0.6666666666666666, 0.27450980392156865, 0.2627450980392157, 1.0),
		new ColorD(0.5372549019607843, 0.6470588235294118, 0.3058823529411765, 1.0),
		new ColorD(0.44313725490196076, 0.34509803921568627, 0.5607843137254902, 1.0),
		new ColorD(0.2549019607843137, 0.596078431372549, 0.6862745098039216, 1.0),
		new ColorD(0.8588235294117647, 0.5176470588235295, 0.23921568627450981, 1.0)
		};
	private readonly object updatingSyncObj=new object();
	
	public ReportChart() : base()
		{
		chart=new BarChartView();
		chart.GetXAxis().SetJustify(0.95F);
		chart.GetYAxis().SetJustify(0.95F);
		chart.GetYAxis().SetBarJustify(0.3F);
		chart.GetOptions().SetShowGrid(true);
		chart.GetOptions().SetMode(ChartOptions.BarMode.Vertical);
		chart.GetOptions().SetTilt(Math.PI/8);
		chart.GetOptions().SetSkew(Math.PI/8);
		chart.GetOptions().SetAnimated(true);
		chart.GetOptions().SetSpacing(1.0F);
		chart.Viewport.X=10;
		chart.Viewport.Y=10;
		chart.Viewport.Width=10;
		chart.Viewport.Height=10;
		chart.Show();
		
		loadingLogo=FormHelper.LoadAnimation("LoadingLarge.gif");
		loadingLogo.Show();
		
		noDataLabel=new Gtk.Label(Warehouse.Business.Translator.GetString("NoRowsLabel"));
		noDataLabel.Show();
		}
	
	#region Eventos públicos
	
	/// <summary>
	///   Agrega un manejador que se invoca cuando finaliza la carga de datos.</summary>
	/// <param name="value">
	///   Manejador del evento.</param>
	public void AddRendered(EventHandler value)
		{
		EventHandler current=this.rendered;
		EventHandler previous;
		do
			{
			previous=current;
			EventHandler combined=(EventHandler)Delegate.Combine(previous, value);
			current=Interlocked.CompareExchange(ref this.rendered, combined, previous);
			}
		while(!ReferenceEquals(current, previous));
		}

	/// <summary>
	///   Elimina un manejador agregado con <see cref="AddRendered"/>.</summary>
	/// <param name="value">
	///   Manejador del evento.</param>
	public void RemoveRendered(EventHandler value)
		{
		EventHandler current=this.rendered;
		EventHandler previous;
		do
			{
			previous=current;
			EventHandler remaining=(EventHandler)Delegate.Remove(previous, value);
			current=Interlocked.CompareExchange(ref this.rendered, remaining, previous);
			}
		while(!ReferenceEquals(current, previous));
		}

	#endregion
	
	#region Acceso a datos
		
	public BarChartView GetChart()
		{
		return chart;
		}

	public bool GetShowPartialData()
		{
		return this.showPartialData;
		}

	public void SetShowPartialData(bool value)
		{
		this.showPartialData=value;
		}

	/// <summary>
	///   Comienza la carga de datos en el gráfico.</summary>
	/// <param name="queryResult">
	///   Resultados de la consulta de datos de la que el gráfico obtiene sus datos.</param>
	/// <param name="keyFieldAggregatesBy">
	///   Define cómo se agregan las claves que no son del <see cref="DataType.Date"/>.</param>
	/// <param name="dateFieldAggregatesBy">
	///   Define cómo se agregan las claves del <see cref="DataType.Date"/>.</param>
	/// <param name="keyField">
	///   Identificador de la columna que contiene las claves con las que se agruparán los datos.</param>
	/// <param name="valueFields">
	///   Identificador de las columnas que contienen los valores numéricos.</param>
	/// <exception cref="ArgumentException">
	///   El tipo de dato de las columnas que contienen los valores que se agruparán no es numérico.</exception>
	public void BindQueryResult(
			DataQueryResult queryResult,
			DateUnits keyFieldAggregatesBy,
			DateUnits dateFieldAggregatesBy,
			DbField keyField, DbField[] valueFields)
		{
		// Both units are stored first and reset to None below when the key column turns out not to
		// be a date, time or date-time.
		this.keyFieldAggregatesBy=ToChartUnit(keyFieldAggregatesBy);
		this.dateFieldAggregatesBy=ToChartUnit(dateFieldAggregatesBy);
		// -1 marks "not found"; each value index starts at -1 too, so any column missing from the
		// visible result is reported by SetError and binding stops before subscribing.
		this.keyFieldIndex=-1;
		this.resultsFieldIndices=new int[valueFields.Length];
		this.resultsFieldTypes=new DataType[valueFields.Length];
		this.fields=valueFields;
		
		for(int i=0;i<this.resultsFieldIndices.Length;i++)
			resultsFieldIndices[i]=-1;
		
		for(int i=0;i<queryResult.Columns.Length;i++)
			{
			if(DataQueryVisualizer.CheckColumnVisible(queryResult, i))
				{
				if(queryResult.Columns[i].Field.StrongField==keyField)
					{
					// Campo clave para agrupar datos.
					
					this.keyFieldIndex=i;
					// Only visible columns are matched, so a key or value column that is hidden
					// counts as missing.
					this.keyFieldType=ReportProvider.GetDataFieldType(queryResult.Columns[i].Field);
					
					// Si no es una fecha no se agregan fechas.
					if(this.keyFieldType!=DataType.Date && this.keyFieldType!=DataType.DateTime &&
							this.keyFieldType!=DataType.Time)
						{
						// Non-date keys are grouped by their raw value, so date rounding and date
						// formatting are switched off for them.
						this.keyFieldAggregatesBy=DateUnits.None;
						this.dateFieldAggregatesBy=DateUnits.None;
						}
					}
				else
					{
					// Buscamos el campo de valor asociado.
					
					for(int j=0;j<valueFields.Length;j++)
						{
						if(queryResult.Columns[i].Field.StrongField==valueFields[j])
							{
							this.fieldType=ReportProvider.GetDataFieldType(queryResult.Columns[i].Field);
							
							// Only numeric types are accepted, because every value is summed as a
							// double.
							if(!this.fieldType.IsNumericType())
								{
								throw new ArgumentException("The values's type must be numeric for the chart "+
									"to be able to group elements (Int16/32/64, Decimal or Double).",
									"queryResult");
								}
							
							resultsFieldIndices[j]=i;
							resultsFieldTypes[j]=this.fieldType;
							}
						}
					}
				}
			}
		
		if(this.keyFieldIndex<0)
			{
			this.SetError(string.Format(Translator.GetString("ChartGrousByColumn.Mandatory"),
				Translator.GetReportFieldColumnName(keyField)));
			return;
			}
		
		for(int i=0;i<resultsFieldIndices.Length;i++)
			{
			if(resultsFieldIndices[i]<0)
				{
				this.SetError(string.Format(Translator.GetString("ChartValuesColumn.Mandatory"),
					Translator.GetReportFieldColumnName(valueFields[i])));
				return;
				}
			}
		
		// The sums are rebuilt from row 0, so the old index and the row counter are cleared before
		// any ListChanged event can arrive.
		this.valueIndex.Clear();
		this.chart.SetValueType(fieldType);
		this.chart.SetKeyType(keyFieldType);
		this.updatedRows=0;
		
		// Unsubscribing from the previous source keeps events from an earlier result from mixing
		// into this index.
		if(this.queryResult!=null)
			{
			// Si estamos actualizando los datos, nos desuscribimos del origen anterior.
			
			((Warehouse.Data.Model.IListModel)this.queryResult.Result).ListChanged-=
				this.QueryResult_ListChanged;
			}
		((Warehouse.Data.Model.IListModel)queryResult.Result).ListChanged+=this.QueryResult_ListChanged;
		this.queryResult=queryResult;
		// Set before Start so that Update ignores any tick scheduled by an earlier binding until a
		// new ListChanged arrives.
		this.isFirstPass=true;
		
		// Start fetches the rows at once, so they are processed at once with a synthetic Reset
		// whose NewIndex is the last row. With zero rows NewIndex is -1, so no row is read and the
		// no-data label is shown.
		queryResult.Result.Start();
		QueryResult_ListChanged(queryResult.Result, new ListChangedEventArgs(ListChangedType.Reset,
			((Warehouse.Data.Model.IListModel)queryResult.Result).Count-1));
		}
	
	/// <summary>
	///   Actualiza el filtrado basado en texto de la fuente de datos.</summary>
	/// <param name="filter">
	///   Texto contra el que se comparan los datos para determinar
	///   cuáles están habilitados para edición y cuáles no.</param>
	public void ApplyFilter(string filter)
		{
		// Resetting isUpdating lets the next ListChanged schedule a fresh Update even if an
		// earlier one is still pending.
		this.isFirstPass=true;
		this.isUpdating=false;
		this.valueIndex.Clear();
		this.updatedRows=0;
		
		((Warehouse.Data.Model.IFilterable)queryResult.Result).SetFilter(filter);
		
		this.ShowWidget(loadingLogo);
		}
	
	/// <summary>
	///   Recarga los datos desde la fuente de datos.</summary>
	public void Reload()
		{
		this.isFirstPass=true;
		this.isUpdating=false;
		this.valueIndex.Clear();
		this.updatedRows=0;
		this.queryResult.Result.Restart();
		
		this.ShowWidget(loadingLogo);
		}
	#endregion
	
	#region Eventos sobre la fuente de datos
	
	/// <summary>
	///   Evento.</summary>
	/// <param name="sender">
	///   Fuente del evento.</param>
	/// <param name="e">
	///   Argumentos del evento.</param>
	private void QueryResult_ListChanged(object sender, ListChangedEventArgs e)
		{
		// A Reset waits for the lock because it must always be recorded. Other changes are dropped
		// while the lock is held, since a later event will carry a higher NewIndex anyway.
		if(e.ListChangedType==ListChangedType.Reset)
			Monitor.Enter(updatingSyncObj);
		else if(!Monitor.TryEnter(updatingSyncObj))
			// Ya estamos actualizando. Se llamará de nuevo.
			return;
		
		try
			{
			args=e;
			callbackArgs=sender;
			// Clearing isFirstPass lets a pending or new Update run.
			isFirstPass=false;
			
			// Only one Update is queued at a time. It reads the latest args and sender when it
			// runs, so events that arrive in between are merged into it.
			if(isUpdating)
				return;
			
			// The work is moved onto the GLib main loop so that the chart widgets are changed from
			// the UI thread.
			GLib.Timeout.Add(0, new GLib.TimeoutHandler(Update));
			isUpdating=true;
			}
		finally
			{
			Monitor.Exit(updatingSyncObj);
			}
		}

	/// <summary>
	///   Actualiza esta celda cuando los datos de la fuente de datos han cambiado.</summary>
	private bool Update()
		{
		lock(updatingSyncObj)
			{
			// Returning false removes the GLib timeout, so a tick that fires after a rebind or a
			// filter change does nothing.
			if(isFirstPass || Warehouse.Business.BusinessDomain.AppConfiguration==null)
				return false;
			
			UpdateData(callbackArgs, args);
			isUpdating=false;
			}
		// default(bool) is false, so the timeout runs only once.
		return default(bool);
		}

	/// <summary>
	///   Evento.</summary>
	/// <param name="sender">
	///   Fuente del evento.</param>
	/// <param name="e">
	///   Argumentos del evento.</param>
	private void UpdateData(object sender, ListChangedEventArgs e)
		{
		LazyTableModel list=(LazyTableModel)sender;
		
		try
			{
			// Rows are read incrementally. updatedRows is the first row not yet summed, so each
			// event only adds rows up to NewIndex.
			while(updatedRows<=e.NewIndex)
				{
				LazyTableDataRow row=list[updatedRows];
				
				// A null key, which happens when date grouping is on and the key is not a
				// DateTime, drops the row.
				object agrupName=GetGroupedKey(row[keyFieldIndex]);
				if(agrupName!=null)
					{
					if(valueIndex.ContainsKey(agrupName))
						{
						for(int k=0;k<resultsFieldIndices.Length;k++)
							valueIndex[agrupName][k]+=Convert.ToDouble(row[resultsFieldIndices[k]]??0.0);
						}
					else
						{
						valueIndex.Add(agrupName, (from f in resultsFieldIndices
							select Convert.ToDouble(row[f]??0.0)).ToArray());
						}
					}
				
				updatedRows++;
				}
			}
		catch(ArgumentOutOfRangeException)
			{
			// La cantidad de filas debe haber disminuido,
			// no importa porque llegará el evento del reinicio.
			return;
			}
		
		// Without partial data the chart waits until the last row of the list has been summed.
		if(!showPartialData && e.NewIndex<list.Count-1)
			return;
		
		// Filtramos, agregamos y convertimos.
		SortedDictionary<object, List<KeyValuePair<object, double>>> dataSet=
			new SortedDictionary<object, List<KeyValuePair<object, double>>>();
		
		// With no date unit, each key becomes its own bar group with one bar per value column.
		// Otherwise keys from different periods are folded onto a reference date by
		// GetDateFieldKey, and each group holds one bar per value column per period.
		if(dateFieldAggregatesBy==DateUnits.None)
			{
			foreach(KeyValuePair<object, double[]> pair in AggregateValues())
				{
				dataSet.Add(pair.Key, (from v in pair.Value
					select new KeyValuePair<object, double>(pair.Key, v)).ToList());
				}
			}
		else
			{
			foreach(KeyValuePair<object, double[]> pair in AggregateValues())
				{
				DateTime dateKey=GetDateFieldKey((DateTime)pair.Key);
				List<KeyValuePair<object, double>> values;
				if(!dataSet.TryGetValue(dateKey, out values))
					{
					values=new List<KeyValuePair<object, double>>();
					dataSet[dateKey]=values;
					}
				values.AddRange(from v in pair.Value
					select new KeyValuePair<object, double>(pair.Key, v));
				}
			}
		
		// Creamos los grupos de columnas.
		chart.GetItemGroups().Clear();
		int i=0;
		BarChartItemCollection subset=null;
		foreach(KeyValuePair<object, List<KeyValuePair<object, double>>> row in dataSet)
			{
			subset=new BarChartItemCollection(chart);
			
			subset.SetTitle(ConvertKey(row.Key));
			int j=0;
			if(dateFieldAggregatesBy!=DateUnits.None)
				{
				foreach(KeyValuePair<object, double> row2 in row.Value)
					{
					// Bars are added in column order for each source key, so j modulo the column
					// count gives the value column. With 2 columns, bar 5 belongs to column 1.
					string valueName=Translator.GetReportFieldColumnName(
						fields[j%fields.Length]);
					string dateLabel=GetDateLabel((DateTime)row2.Key);
					
					Warehouse.Dashboard.Controls.BarChart.BarChartItem item=
						new Warehouse.Dashboard.Controls.BarChart.BarChartItem(row2.Value,
							default(Cairo.Color), string.Empty, string.Empty, 0F);
					item.SetTag(dateLabel);
					item.Text=string.IsNullOrEmpty(dateLabel)
						? valueName
						: valueName+" ("+dateLabel+")";
					subset.Add(item);
					j++;
					}
				}
			else
				{
				foreach(KeyValuePair<object, double> row2 in row.Value)
					{
					DbField valueField=fields[j%fields.Length];
					subset.Add(new Warehouse.Dashboard.Controls.BarChart.BarChartItem(row2.Value, default(Cairo.Color),
						string.Empty, string.Empty, 0F){Text=
							Translator.GetReportFieldColumnName(valueField)});
					j++;
					}
				}
			
			// Formatear la etiqueta a mostrar.
			j=0;
			// In relative stacks the tooltip shows the share of the group, and in other modes it
			// shows the summed value formatted with that column's type.
			if(chart.GetOptions().GetGroupType()==Warehouse.Dashboard.Controls.BarChart.ItemGroupTypes.RelativeStack)
				{
				foreach(Warehouse.Dashboard.Controls.BarChart.BarChartItem item in subset)
					{
					item.ToolTipText=item.Text+Environment.NewLine+
						ReportProvider.DataTypeToString(item.GetPercentage()*100,
							DataType.Percent);
					j++;
					}
				}
			else
				{
				foreach(Warehouse.Dashboard.Controls.BarChart.BarChartItem item in subset)
					{
					item.ToolTipText=item.Text+Environment.NewLine+
						ReportProvider.DataTypeToString(item.Weight,
							resultsFieldTypes[j%resultsFieldTypes.Length]);
					j++;
					}
				}
			
			chart.GetItemGroups().Add(subset);
			
			i++;
			}
		
		i=0;
		while(i<chart.GetItemGroups().Count)
			{
			UpdateItemGroup(i);
			i++;
			}
		
		// The no-data label is shown only when the list is empty. While rows are still loading,
		// the current widget is left in place.
		if(updatedRows>0)
			ShowWidget(chart);
		else if(list.Count==0)
			ShowWidget(noDataLabel);
		// Rendered fires only on Reset, meaning a full load, and not on partial updates.
		if(e.ListChangedType==ListChangedType.Reset)
			{
			EventHandler handler=rendered;
			if(handler!=null)
				handler(this, EventArgs.Empty);
			}
		}
	
	private void ShowWidget(Gtk.Widget widget)
		{
		// Starting a load records the time. If the previous load took under one second, the logo
		// is not swapped in and the current widget stays.
		if(widget==loadingLogo)
			{
			loadingStart=DateTime.Now;
			
			if(lastLoadingtime!=null && lastLoadingtime<TimeSpan.FromMilliseconds(1000))
				return;
			}
		else if(this.loadingStart!=null)
			{
			// Any other widget ends the load and stores its length for the next check.
			this.lastLoadingtime=DateTime.Now-this.loadingStart;
			this.loadingStart=null;
			}
		
		// Borrar componente anterior.
		if(this.Children.Length>0)
			{
			// The container holds only one child, so the new widget replaces it. The same widget
			// is not re-added.
			if(this.Children[0]!=widget)
				{
				this.Remove(this.Children[0]);
				// Agregar.
				this.Add(widget);
				}
			}
		else
			this.Add(widget);
		
		// The sensitivity toggle is applied only while the container itself is sensitive.
		if(!Sensitive)
			return;
		
		widget.Sensitive=false;
		widget.Sensitive=true;
		}
	
	/// <summary>
	///   Colorea el grupo de columnas indicado de acuerdo al tipo de datos.</summary>
	/// <param name="index">
	///   Índice del grupo de columnas a colorear.</param>
	private void UpdateItemGroup(int index)
		{
		BarChartItemCollection group=chart.GetItemGroups()[index];
		
		double h=0, s=0, b=0;
		
		// Controlar que las columnas del mismo grupo no choquen con la del siguiente.
		for(int i=0;i<group.Count;i++)
			{
			// Only the first Length-1 colours (5 of 6) are cycled. Each full cycle raises
			// saturation and brightness by 0.07, capped at 1. For example, bar 7 uses colour 2
			// with k=1, which is +0.07.
			this.colors[i%(this.colors.Length-1)].GetHsb(ref h, ref s, ref b);
			
			int k=i/(this.colors.Length-1);
			s=(float)Math.Min(1.0, s+(0.07*k));
			b=(float)Math.Min(1.0, b+(0.07*k));
			group[i].Color=ChartColors.ColorFromHsb(h, s, b);
			}
		}
	
	/// <summary>
	///   Agrega los resultados de un mismo grupo usando el método de agregación seleccionado.</summary>
	private SortedDictionary<object, double[]> AggregateValues()
		{
		// An empty index is returned as is, so First and Last are never called on it.
		if(this.valueIndex.Count==0)
			return this.valueIndex;
		
		switch(keyFieldType)
			{
			case DataType.Date:
			case DataType.DateTime:
			case DataType.Time:
				DateTime startDate=(DateTime)
					this.valueIndex.First().Key;
				DateTime endDate=(DateTime)
					this.valueIndex.Last().Key;
				
				// With a date unit set, the range is widened to whole periods, from the start of
				// the first period to the end of the last.
				if(dateFieldAggregatesBy!=DateUnits.None)
					{
					startDate=this.ClipDate(startDate);
					endDate=this.EndDate(endDate);
					}
				
				// The gaps are filled in a copy, so valueIndex keeps only real sums and is not
				// altered when rows arrive later.
				SortedDictionary<object, double[]> newValueIndex=
					new SortedDictionary<object, double[]>(this.valueIndex);
				
				// Missing steps get zero bars. The step is keyFieldAggregatesBy, through NextDate,
				// so keys are expected to sit on that grid.
				for(DateTime refDate=startDate;refDate<=endDate;refDate=this.NextDate(refDate))
					if(!newValueIndex.ContainsKey(refDate))
						newValueIndex.Add(refDate, (from f in resultsFieldIndices
							select 0.0).ToArray());
				
				return newValueIndex;
			case DataType.Int16:
			case DataType.Int32:
			case DataType.Int64:
			case DataType.Decimal:
			case DataType.Double:
				double startValue=Convert.ToDouble(this.valueIndex.First().Key);
				double endValue=Convert.ToDouble(this.valueIndex.Last().Key);
				
				newValueIndex=new SortedDictionary<object, double[]>(this.valueIndex);
				// Added keys take the type of the keys read, as the index compares keys of one type only.
				Type keyType=this.valueIndex.First().Key.GetType();
				
				// Numeric gaps are filled in steps of 1 from the first key up to, but not
				// including, the last key. For example, keys 3 and 6 add 4 and 5.
				for(double refValue=startValue;refValue<endValue;refValue++)
					if(!newValueIndex.ContainsKey(Convert.ChangeType(refValue, keyType)))
						newValueIndex.Add(Convert.ChangeType(refValue, keyType), (from f in resultsFieldIndices
							select 0.0).ToArray());
				
				return newValueIndex;
			default:
				return this.valueIndex;
			}
		}
	
	/// <summary>
	///   Obtiene la clave de agrupamiento de acuerdo a la fecha recibida y el valor <see cref="DateUnits"/>
	///   recibido.</summary>
	/// <param name="key">
	///   Valor de la clave de los datos.</param>
	/// <returns>
	///   Valor de agrupamiento asociado a la clave o <strong>null</strong> si la clave no es válida para
	///   el procesamiento.</returns>
	private object GetGroupedKey(object key)
		{
		if(keyFieldAggregatesBy==DateUnits.None)
			return key;
		if(!(key is DateTime))
			return null;
		
		DateTime date=(DateTime)key;
		switch(keyFieldAggregatesBy)
			{
			case DateUnits.Hours:
				return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
			case DateUnits.Days:
				return new DateTime(date.Year, date.Month, date.Day);
			case DateUnits.Months:
				return new DateTime(date.Year, date.Month, 1);
			case DateUnits.Weeks:
				// Weeks are counted in 7-day blocks from January 1, not from calendar weekdays.
				// Day of year 10 gives (9/7)*7=7, which is January 8.
				return new DateTime(date.Year, 1, 1).AddDays(((date.DayOfYear-1)/7)*7);
			case DateUnits.HalfYears:
				// This rounds to the first month of the quarter despite the name. Month 5 gives
				// ((4/3)*3)+1=4, which is April 1.
				return new DateTime(date.Year, (((date.Month-1)/3)*3)+1, 1);
			case DateUnits.Years:
				return new DateTime(date.Year, 1, 1);
			default:
				return date;
			}
		}

	/// <summary>
	///   Convierte una clave de agrupamiento para el despliegue.</summary>
	/// <param name="key">
	///   Clave de los datos.</param>
	/// <returns>
	///   Texto que representa a la clave recibida.</returns>
	/// <remarks>
	///   Esta función no necesita tomar en cuenta lo efectuado en <see cref="ReportChart.GetGroupedKey"/>
	///   porque es una continuación de esa función.</remarks>
	private string ConvertKey(object key)
		{
		// Any other combination assumes the key is a DateTime, which holds only when date grouping
		// was kept in BindQueryResult.
		if(keyFieldAggregatesBy==DateUnits.None && dateFieldAggregatesBy==DateUnits.None)
			return ReportProvider.DataTypeToString(key, chart.GetKeyType());
		
		DateTime date=(DateTime)key;
		
		// Formato de fecha y hora. Overlapping by hours moves every key into hour 0, so a key at the
		// top of an hour carries no time and is labelled here too.
		if(this.keyFieldAggregatesBy==DateUnits.None && (this.dateFieldAggregatesBy==DateUnits.Hours ||
				date.Hour!=0 || date.Minute!=0 || date.Second!=0))
			{
			switch(this.dateFieldAggregatesBy)
				{
				case DateUnits.Hours:
					return date.ToString("t");
				case DateUnits.Days:
					return date.ToString("MMM dd");
				case DateUnits.Months:
					return date.ToString("d");
				case DateUnits.Years:
				case DateUnits.HalfYears:
					return date.ToString("MMM yyyy");
				default:
					return BusinessDomain.GetFormattedDate(date);
				}
			}
		
		// Formato de hora.
		if(this.keyFieldAggregatesBy==DateUnits.Hours)
			{
			if(dateFieldAggregatesBy==DateUnits.Hours)
				return string.Empty;
			
			if(dateFieldAggregatesBy==DateUnits.Days)
				return date.ToString("h:mm");
			
			if(dateFieldAggregatesBy==DateUnits.Months)
				return date.ToString("dd MMM");
			
			if(dateFieldAggregatesBy==DateUnits.Years || dateFieldAggregatesBy==DateUnits.HalfYears)
				return date.ToString("MMM yy");
			
			return BusinessDomain.GetFormattedDate(date);
			}
		
		// Formato diario.
		if(keyFieldAggregatesBy==DateUnits.Days || keyFieldAggregatesBy==DateUnits.None)
			{
			if(this.dateFieldAggregatesBy==DateUnits.Days)
				return string.Empty;
			
			if(this.dateFieldAggregatesBy==DateUnits.Weeks)
				return Translator.GetDayOfWeek(date.DayOfWeek);
			
			if(this.dateFieldAggregatesBy==DateUnits.Months)
				return date.Day.ToString(CultureInfo.InvariantCulture);
			
			// The number shown is the day of the quarter. February 10 goes back 0 months and gives
			// day 41.
			if(this.dateFieldAggregatesBy==DateUnits.HalfYears)
				return Translator.GetString("Quarter")+": "+
					date.AddMonths(-((date.Month-1)/3*3)).DayOfYear.ToString(CultureInfo.InvariantCulture);
			
			if(this.dateFieldAggregatesBy==DateUnits.Years)
				return date.ToString("dd MMM");
			
			if(this.dateFieldAggregatesBy==DateUnits.None)
				return BusinessDomain.GetFormattedDate(date);
			
			// Other combinations are rejected with an exception rather than mislabelled.
			throw new ApplicationException(string.Format("DateUnits {0} not supported for an aggregation by {1}.",
				this.dateFieldAggregatesBy, this.keyFieldAggregatesBy));
			}
		
		// Formato de semanas.
		if(keyFieldAggregatesBy==DateUnits.Weeks)
			{
			if(this.dateFieldAggregatesBy==DateUnits.Weeks)
				return string.Empty;
			
			if(this.dateFieldAggregatesBy==DateUnits.Months)
				return Translator.GetString("Week")+": "+
					(((date.Day-1)/7)+1).ToString(CultureInfo.InvariantCulture);
			
			if(this.dateFieldAggregatesBy==DateUnits.HalfYears)
				return Translator.GetString("Week")+": "+
					((date.AddMonths(-((date.Month-1)/3*3)).DayOfYear/7)+1).ToString(CultureInfo.InvariantCulture);
			
			if(this.dateFieldAggregatesBy==DateUnits.Years)
				return Translator.GetString("Week")+": "+
					(((date.DayOfYear-1)/7)+1).ToString(CultureInfo.InvariantCulture);
			
			if(this.dateFieldAggregatesBy==DateUnits.None)
				return BusinessDomain.GetFormattedDate(date);
			
			throw new ApplicationException(string.Format("DateUnits {0} not supported for an aggregation by {1}.",
				this.dateFieldAggregatesBy, this.keyFieldAggregatesBy));
			}
		
		// Formato mensual.
		if(keyFieldAggregatesBy==DateUnits.Months)
			{
			if(this.dateFieldAggregatesBy==DateUnits.Months)
				return string.Empty;
			
			// Month within the quarter. May gives ((4)%3)+1=2.
			if(this.dateFieldAggregatesBy==DateUnits.HalfYears)
				return Translator.GetString("Month")+": "+
					(((date.Month-1)%3)+1).ToString(CultureInfo.InvariantCulture);
			
			if(this.dateFieldAggregatesBy==DateUnits.Years)
				return date.ToString("MMMM");
			
			if(this.dateFieldAggregatesBy==DateUnits.None)
				return date.ToString("MMM yyyy");
			
			throw new ApplicationException(string.Format("DateUnits {0} not supported for an aggregation by {1}.",
				this.dateFieldAggregatesBy, this.keyFieldAggregatesBy));
			}
		
		// Formato de semestres.
		if(keyFieldAggregatesBy==DateUnits.HalfYears)
			{
			if(this.dateFieldAggregatesBy==DateUnits.HalfYears)
				return string.Empty;
			if(this.dateFieldAggregatesBy==DateUnits.Years)
				return Translator.GetQuarterName(date);
			
			if(this.dateFieldAggregatesBy==DateUnits.None)
				return Translator.GetQuarterName(date)+": "+date.ToString("yyyy");
			
			throw new ApplicationException(string.Format("DateUnits {0} not supported for an aggregation by {1}.",
				this.dateFieldAggregatesBy, this.keyFieldAggregatesBy));
			}
		
		// Formato anual.
		if(keyFieldAggregatesBy==DateUnits.Years)
			{
			if(this.dateFieldAggregatesBy==DateUnits.Years)
				return string.Empty;
				
			if(this.dateFieldAggregatesBy==DateUnits.None)
				return date.ToString("yyyy");
			
			throw new ApplicationException(string.Format("DateUnits {0} not supported for an aggregation by {1}.",
				this.dateFieldAggregatesBy, this.keyFieldAggregatesBy));
			}
		
		return BusinessDomain.GetFormattedDate(date);
		}

	/// <summary>
	///   Obtiene la posición de una fecha dentro del período de agregación de fechas,
	///   usada para agrupar fechas de distintos períodos en la misma columna.</summary>
	/// <param name="date">
	///   Fecha de los datos.</param>
	/// <returns>
	///   Fecha de referencia equivalente dentro del período.</returns>
	private DateTime GetDateFieldKey(DateTime date)
		{
		DateTime result;
		switch(this.dateFieldAggregatesBy)
			{
			case DateUnits.Hours:
				// Every period is mapped into year 2000 so that equal positions from different
				// periods share one key and stack in one group.
				result=new DateTime(2000, 1, 1, 0, date.Minute, date.Second);
				break;
			case DateUnits.Days:
				result=new DateTime(2000, 1, 1, date.Hour, date.Minute, date.Second);
				break;
			case DateUnits.Weeks:
				System.DayOfWeek firstDay=System.Globalization.CultureInfo.CurrentCulture
					.DateTimeFormat.FirstDayOfWeek;
				result=new DateTime(2000, 1, 1, date.Hour, date.Minute, date.Second);
				// This finds the first culture week start on or after January 1, 2000, then moves
				// to the matching weekday of the source date.
				while(result.DayOfWeek!=firstDay)
					result=result.AddDays(1);
				
				if(date.DayOfWeek<result.DayOfWeek)
					result=result.AddDays(7);
				result=result.AddDays(date.DayOfWeek-result.DayOfWeek);
				break;
			case DateUnits.Months:
				result=new DateTime(2000, 1, date.Day, date.Hour, date.Minute, date.Second);
				break;
			case DateUnits.HalfYears:
				// Month within the quarter, mapped into January to March 2000.
				result=new DateTime(2000, ((date.Month-1)%3)+1, 1, date.Hour, date.Minute, date.Second);
				int month=result.Month;
				// Adding the day count can overflow the short months. The loop steps back to that
				// month's last day, so day 31 of May becomes February 29, 2000.
				result=result.AddDays(date.Day-1);
				while(result.Month>month)
					result=result.AddDays(-1);
				break;
			case DateUnits.Years:
				// 2000 is a leap year, so February 29 stays valid.
				result=new DateTime(2000, date.Month, date.Day, date.Hour, date.Minute, date.Second);
				break;
			default:
				result=date;
				break;
			}
		
		// With weekly keys, the reference date is snapped again onto the January 1 week grid of
		// GetGroupedKey.
		if(this.keyFieldAggregatesBy==DateUnits.Weeks)
			result=(DateTime)GetGroupedKey(result);
		return result;
		}

	/// <summary>
	///   Obtiene el texto que identifica el período de una fecha de los datos.</summary>
	/// <param name="date">
	///   Fecha de los datos.</param>
	/// <returns>
	///   Texto del período o una cadena vacía si no corresponde.</returns>
	private string GetDateLabel(DateTime date)
		{
		// Time-only keys get a period label only for hourly periods.
		if(this.keyFieldType==DataType.Time && this.dateFieldAggregatesBy!=DateUnits.Hours)
			return string.Empty;
		
		switch(this.dateFieldAggregatesBy)
			{
			case DateUnits.Hours:
				return date.ToString("h:mm");
			case DateUnits.Days:
				return BusinessDomain.GetFormattedDate(date);
			case DateUnits.Weeks:
				return BusinessDomain.GetFormattedDate(date);
			case DateUnits.Months:
				return date.ToString("MMM yyyy");
			case DateUnits.HalfYears:
				return Translator.GetQuarterName(date)+": "+date.ToString("yyyy");
			case DateUnits.Years:
				return date.ToString("yyyy");
			default:
				return string.Empty;
			}
		}

	private DateTime ClipDate(DateTime date)
		{
		DateTime result;
		switch(dateFieldAggregatesBy)
			{
			case DateUnits.Hours:
				result=new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
				break;
			case DateUnits.Days:
				result=new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
				break;
			case DateUnits.Weeks:
				// The date steps back to the current culture's first day of the week.
				while(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek!=
						date.DayOfWeek)
					date=date.AddDays(-1);
				
				result=date;
				break;
			case DateUnits.Months:
				result=new DateTime(date.Year, date.Month, 1, 0, 0, 0);
				break;
			case DateUnits.HalfYears:
				result=new DateTime(date.Year, (((date.Month-1)/3)*3)+1, 1, 0, 0, 0);
				break;
			case DateUnits.Years:
				result=new DateTime(date.Year, 1, 1, 0, 0, 0);
				break;
			default:
				result=date;
				break;
			}
		
		if(this.keyFieldAggregatesBy==DateUnits.Weeks)
			result=(DateTime)GetGroupedKey(result);
		return result;
		}

	private DateTime EndDate(DateTime date)
		{
		DateTime result;
		switch(this.dateFieldAggregatesBy)
			{
			case DateUnits.Hours:
				result=new DateTime(date.Year, date.Month, date.Day, date.Hour, 59, 59);
				break;
			case DateUnits.Days:
				result=new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
				break;
			case DateUnits.Weeks:
				System.DayOfWeek firstDay=System.Globalization.CultureInfo.CurrentCulture
					.DateTimeFormat.FirstDayOfWeek;
				// The date steps forward until the next day starts a week, which gives the last
				// day of the week.
				while(firstDay!=date.AddDays(1).DayOfWeek)
					date=date.AddDays(1);
				
				result=date;
				break;
			case DateUnits.Months:
				DateTime tempDate=new DateTime(date.Year, date.Month, 1, 0, 0, 0);
				tempDate=tempDate.AddMonths(1);
				// Start of the next month minus one day is the last day of this month. February
				// 2000 gives February 29.
				result=tempDate.AddDays(-1);
				break;
			case DateUnits.HalfYears:
				tempDate=new DateTime(date.Year, (((date.Month-1)/3)*3)+1, 1, 0, 0, 0);
				tempDate=tempDate.AddMonths(3);
				result=tempDate.AddDays(-1);
				break;
			case DateUnits.Years:
				tempDate=new DateTime(date.Year, 1, 1, 0, 0, 0);
				tempDate=tempDate.AddYears(1);
				result=tempDate.AddDays(-1);
				break;
			default:
				result=date;
				break;
			}
		
		if(this.keyFieldAggregatesBy==DateUnits.Weeks)
			result=(DateTime)GetGroupedKey(result);
		return result;
		}

	private DateTime NextDate(DateTime refDate)
		{
		switch(this.keyFieldAggregatesBy)
		   {
			case DateUnits.Hours:
				return refDate.AddHours(1);
			case DateUnits.Days:
				return refDate.AddDays(1);
			case DateUnits.Weeks:
				DateTime result=refDate.AddDays(7);
				// Weekly steps that cross a year restart at January 1 of the new year, matching
				// the grid of GetGroupedKey, where the last week of a year can be shorter than 7
				// days.
				if(result.Year!=refDate.Year)
					return (DateTime)GetGroupedKey(result);
				else
					return result;
			case DateUnits.Months:
				return refDate.AddMonths(1);
			case DateUnits.HalfYears:
				return refDate.AddMonths(3);
			case DateUnits.Years:
				return refDate.AddYears(1);
			default:
				return refDate.AddDays(1);
			}
		}
	#endregion

	// The report chart's message when its query lacks a column the chart needs, and the units its
	// settings name as the chart groups by them.
	/// <summary>
	/// The settings page names a unit in the singular (Month), the chart groups by the plural
	/// (Months); a quarter is the chart's HalfYears (three months, named by GetQuarterName).
	/// </summary>
	private static DateUnits ToChartUnit(DateUnits unit)
	{
		switch (unit)
		{
			case DateUnits.Hour: return DateUnits.Hours;
			case DateUnits.Day: return DateUnits.Days;
			case DateUnits.Week: return DateUnits.Weeks;
			case DateUnits.Month: return DateUnits.Months;
			case DateUnits.Quarter: return DateUnits.HalfYears;
			case DateUnits.Year: return DateUnits.Years;
			default: return unit;
		}
	}

	private void SetError(string message)
	{
		noDataLabel.Text = message;
		ShowWidget(noDataLabel);
	}
	}
