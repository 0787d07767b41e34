/*
 * Base dialog for picking operations from a filtered grid, with an optional preview pane and a
 * print action for a connected order printer. Subclasses add filter panels through
 * AddDefaultFilter and AddUserFilter. Each panel's change event passes the settingFilters guard
 * and a debounce helper before reaching RefreshGrid. BuildQuery turns the panels into a data query
 * and stores its state under the subclass key. OK prints all loaded operations or only the
 * selected ones: GetPrintLines turns export fields into label and value pairs, and PrintLines fits
 * them to the printer width while driving a progress dialog.
 */
using Warehouse.Component;

internal abstract partial class OperationChooseDialog<T> : Warehouse.Presentation.Dialogs.ChooseEdit<T> where T : Warehouse.Business.Operations.Operation
{
	/// <summary>
	/// Merges a burst of filter changes into one RefreshGrid call; it is disposed in Dispose.
	/// </summary>
	private Warehouse.Business.DebounceHelper filterDebounce;

	private Warehouse.Presentation.Widgets.PictureButton btnClearFilter;

	private Warehouse.Presentation.Widgets.PictureToggleButton btnPreview;

	private Warehouse.Presentation.Preview.PreviewOperation preview;

	/// <summary>
	/// Title printed ahead of the lines of each printout; subclasses set it through SetText.
	/// </summary>
	private string text;

	/// <summary>
	/// True only while LoadFilters pushes saved values into the panels, so those programmatic
	/// changes do not schedule a grid refresh.
	/// </summary>
	private bool settingFilters;

	private Warehouse.Presentation.Dialogs.MessageProgress progressDialog;

	protected abstract string GetQueryStateKey();

	protected virtual string GetPrintSelectedQuestion() => Warehouse.Business.Translator.GetString("Print only the selected rows?");

	public override string[] SelectedEntitiesText => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(SelectedItems, operation => operation.FormattedOperationNumber));

	protected abstract System.Collections.Generic.IList<Warehouse.Data.DataField> GetExportFields();

	/// <summary>
	/// Filter panels in the order they were added; BuildQuery, LoadFilters and the clear button
	/// each walk this list.
	/// </summary>
	private readonly System.Collections.Generic.List<Warehouse.Presentation.Reporting.ReportFilterBase> filters = new System.Collections.Generic.List<Warehouse.Presentation.Reporting.ReportFilterBase>();

	protected OperationChooseDialog()
	{
		pickMode = true;
		// RefreshGrid runs once the filter changes settle, with 300 passed to the helper as its
		// debounce interval.
		filterDebounce = new Warehouse.Component.GtkDebounceHelper(RefreshGrid, 300.0);
	}

	protected string GetText()
	{
		return text;
	}

	protected void SetText(string value)
	{
		text = value;
	}

	public override void Show()
	{
		tblFilter.ShowAll();
		base.Show();
	}

	public override Gtk.ResponseType Run()
	{
		tblFilter.ShowAll();
		return base.Run();
	}

	protected void ClearFilterRows()
	{
		// Removes index 0 once per original child, because each removal shifts the remaining
		// children down; the count taken at the start only fixes the number of passes.
		for (int remaining = tblFilter.Children.Length - 1; remaining >= 0; remaining--)
		{
			tblFilter.Remove(tblFilter.Children[0]);
		}
	}

	private Warehouse.Presentation.Reporting.ReportFilterBase AddFilter(Warehouse.Presentation.Reporting.ReportFilterBase filter)
	{
		// Each filter takes the next free table row: its label in column 0, a 4-pixel spacer in
		// column 1 and its entry widget in column 2.
		uint nRows = tblFilter.NRows;
		filters.Add(filter);
		Gtk.VBox spacer = new Gtk.VBox();
		spacer.WidthRequest = 4;
		Gtk.VBox vBox = spacer;
		tblFilter.Attach(filter.Label, 0u, 1u, nRows, nRows + 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0u, 1u);
		tblFilter.Attach(vBox, 1u, 2u, nRows, nRows + 1u);
		tblFilter.Attach(filter.EntryWidget, 2u, 3u, nRows, nRows + 1, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill, 0u, 1u);
		filter.FilterChanged += OnFilterChanged;
		return filter;
	}

	protected Warehouse.Presentation.Reporting.ReportFilterBase AddDefaultFilter()
	{
		return AddFilter(new DateRangeFilterPanel(true, true, Warehouse.Data.DataFilterLabel.CreatedAt, Warehouse.Data.DataField.FinishedAt));
	}

	protected void AddUserFilter()
	{
		// Entry 0 is a catch-all choice keyed -1, which matches the filter's InvalidValue below.
		System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<long, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<long, string>>
		{
			new System.Collections.Generic.KeyValuePair<long, string>(-1L, Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56710281), null))
		};
		// position tracks each user's index in list, offset by one for the catch-all entry at
		// index 0.
		int userOneIndex = -1;
		int position = 1;
		System.Collections.Generic.IEnumerable<Warehouse.Business.Entities.User> collection = System.Linq.Enumerable.OrderBy(Warehouse.Business.Entities.User.GetAll(), (Warehouse.Business.Entities.User user) => user.Name);
		foreach (Warehouse.Business.Entities.User item in collection)
		{
			if (item.Id == 1)
			{
				userOneIndex = position;
			}
			list.Add(new System.Collections.Generic.KeyValuePair<long, string>(item.Id, item.Name));
			position++;
		}
		// position ends at the user count plus one, so the Id 1 user is dropped only when at least
		// two users exist. For example, users Ann (Id 1) and Bob give position 3 and remove index
		// 1, while a lone Id 1 user stays.
		if (position > 2 && userOneIndex >= 0)
		{
			list.RemoveAt(userOneIndex);
		}
		AddFilter(new Warehouse.Presentation.Reporting.ReportFilterChoose<long>(true, true, list.ToArray(), Warehouse.Data.DataFilterLabel.CreatedBy, Warehouse.Data.DataField.UserId)
		{
			InvalidValue = -1L
		});
	}

	protected Warehouse.Data.DataQuery BuildQuery()
	{
		Warehouse.Data.DataQuery dataQuery = Warehouse.Business.ReportProvider.CreateDataQuery();
		foreach (Warehouse.Presentation.Reporting.ReportFilterBase item in filters)
		{
			dataQuery.Filters.Add(item.GetDataFilter());
		}
		// State is saved before the logged-in user restriction is appended, so the stored query
		// holds only the panel filters.
		Warehouse.Business.Entities.ReportQueryState.SetByClass(GetQueryStateKey(), dataQuery);
		// Without operator management rights, results are limited to operations whose UserId is
		// the logged-in user's.
		if (!TouchScreenConfiguration.AllowOperatorsManage)
		{
			Warehouse.Data.DataFilter dataFilter = new Warehouse.Data.DataFilter(Warehouse.Data.DataFilterLogic.In, Warehouse.Data.DataField.UserId)
			{
				IsValid = true,
				Values = new object[1]
				{
					Warehouse.Business.BusinessDomain.LoggedInUser.Id
				},
				ShowColumns = true
			};
			dataQuery.Filters.Add(dataFilter);
		}
		return dataQuery;
	}

	protected void EnableStatusFilter()
	{
		// Starts from the query saved under this dialog's key, or from an empty query if none was
		// stored.
		if (!Warehouse.Business.Entities.ReportQueryState.TryGetByClass(GetQueryStateKey(), out Warehouse.Data.DataQuery value))
		{
			value = new Warehouse.Data.DataQuery();
		}
		// Reuses the filter covering FinishedAt if one exists; otherwise it adds a
		// GreaterThanOrEqual filter with three empty values.
		Warehouse.Data.DataFilter dataFilter = System.Linq.Enumerable.FirstOrDefault(value.Filters, (Warehouse.Data.DataFilter filter) => System.Linq.Enumerable.Contains(filter.FilteredFields, Warehouse.Data.DataField.FinishedAt));
		if (dataFilter == null)
		{
			dataFilter = new Warehouse.Data.DataFilter(Warehouse.Data.DataFilterLogic.GreaterThanOrEqual, Warehouse.Data.DataField.FinishedAt)
			{
				Values = new object[3]
			};
			value.Filters.Add(dataFilter);
		}
		// The third value is set to 1, and the query is then loaded back into the panels, where
		// the settingFilters guard stops the resulting change events from refreshing.
		dataFilter.Values[2] = 1;
		LoadFilters(value);
	}

	private void LoadFilters(Warehouse.Data.DataQuery query)
	{
		try
		{
			// The flag is set inside try so the finally clears it even if SetDataFilters throws.
			settingFilters = true;
			Warehouse.Presentation.FormHelper.SetDataFilters(filters, query.Filters);
		}
		finally
		{
			settingFilters = false;
		}
	}

	private void OnFilterChanged(object sender, System.EventArgs e)
	{
		if (!settingFilters)
		{
			filterDebounce.Signal();
		}
	}

	protected override void InitializeForm()
	{
		base.InitializeForm();
		// OK, which prints, is allowed only when a customer order printer is connected at form
		// setup.
		okAllowed = Warehouse.Business.BusinessDomain.DeviceManager.CustomerOrderPrinterConnected;
		btnPreview = new Warehouse.Presentation.Widgets.PictureToggleButton(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56710275), null), StringDecoder.Decode(-56710321));
		btnPreview.Show();
		btnPreview.Clicked += delegate
		{
			// Turning the toggle on loads the current selection before showing the pane, and
			// turning it off hides both containers; either way subclasses are told through
			// OnPreviewToggled.
			if (btnPreview.Active)
			{
				preview.LoadOperation(SelectedEntity);
				hboLeft.Show();
				algPreview.Show();
			}
			else
			{
				hboLeft.Hide();
				algPreview.Hide();
			}
			OnPreviewToggled(btnPreview.Active);
		};
		vboAddons.PackStart(btnPreview, expand: false, fill: true, 0u);
		btnClearFilter = new Warehouse.Presentation.Widgets.PictureButton(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56710240), null), StringDecoder.Decode(-56710228));
		btnClearFilter.Clicked += btnClearFilter_Clicked;
		btnClearFilter.Show();
		vboAddons.PackStart(btnClearFilter, expand: false, fill: true, 0u);
		hboLeft.Visible = false;
		algGridGroups.Visible = false;
		btnGroups.Visible = false;
		// CreatePreview returns null by default, and then the preview toggle is hidden.
		preview = CreatePreview();
		if (preview != null)
		{
			preview.Show();
			algPreviewWidget.Add(preview);
			btnPreview.Visible = true;
		}
		else
		{
			btnPreview.Visible = false;
		}
		// The initial toggle state comes from IsPreviewShownByDefault, which is false unless
		// overridden.
		btnPreview.Active = IsPreviewShownByDefault();
		grid.CellFocusIn += grid_CellFocusIn;
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		btnCancel.SetChildLabelText(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56720622), null));
		btnNew.SetChildLabelText(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711455), StringDecoder.Decode(-56710268)));
	}

	protected virtual void SetButtonLabels()
	{
		btnOK.SetChildLabelText(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56710252), null));
		btnOK.SetChildImage(Warehouse.Presentation.FormHelper.LoadImage(StringDecoder.Decode(-56710176)));
	}

	protected override void btnOK_Clicked(object sender, System.EventArgs e)
	{
		// An empty list has nothing to print.
		if (entities.Count == 0)
		{
			return;
		}
		T[] selectedItems = SelectedItems;
		System.Collections.Generic.IEnumerable<T> items = entities;
		// The question is asked only when rows are selected; Yes narrows printing to them, and any
		// other answer prints every loaded operation.
		if (selectedItems.Length != 0 && Warehouse.Presentation.Dialogs.Message.ShowQuestionDialog(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56710252), null), GetPrintSelectedQuestion(), StringDecoder.Decode(-56710152), StringDecoder.Decode(-56711419), Warehouse.Business.MessageButtons.Yes | Warehouse.Business.MessageButtons.No) == Gtk.ResponseType.Yes)
		{
			items = selectedItems;
		}

		// Handed to TryReceiptPrinterCommand. A receipt printer is tried before a kitchen printer,
		// and if the customer order printer is neither, nothing prints.
		void PrintReceipt(Warehouse.Business.Devices.HardwareErrorResponse response)
		{
			Warehouse.Business.DeviceManagerBase deviceManager = Warehouse.Business.BusinessDomain.DeviceManager;
			Warehouse.Business.Devices.ICashReceiptPrinterController receiptPrinter = deviceManager.CustomerOrderPrinter as Warehouse.Business.Devices.ICashReceiptPrinterController;
			if (receiptPrinter != null)
			{
				PrintOnReceiptPrinter(deviceManager, receiptPrinter, items);
				return;
			}
			Warehouse.Business.Devices.IKitchenPrinterController kitchenPrinter = deviceManager.CustomerOrderPrinter as Warehouse.Business.Devices.IKitchenPrinterController;
			if (kitchenPrinter != null)
			{
				PrintOnKitchenPrinter(deviceManager, kitchenPrinter, items);
			}
		}

		try
		{
			// The progress dialog is kept in a field so SetProgress can reach it during printing;
			// the finally disposes and clears it whatever the print outcome.
			progressDialog = new Warehouse.Presentation.Dialogs.MessageProgress(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56710192), null));
			progressDialog.Show();
			Warehouse.Business.BusinessDomain.DeviceManager.TryReceiptPrinterCommand(PrintReceipt);
		}
		finally
		{
			if (progressDialog != null)
			{
				((System.IDisposable)progressDialog).Dispose();
			}
			progressDialog = null;
		}
	}

	private void SetProgress(double value)
	{
		// The 0 to 100 percentage is copied to a local and applied inside ComponentHelper.Invoke
		// rather than set directly.
		double progress = value;
		Warehouse.Component.ComponentHelper.Invoke(delegate
		{
			progressDialog.Progress = progress;
		});
	}

	/// <summary>Prints the list's lines, in the printer's width, as a non-fiscal receipt under the list's title.</summary>
	private void PrintOnReceiptPrinter(Warehouse.Business.DeviceManagerBase deviceManager, Warehouse.Business.Devices.ICashReceiptPrinterController printer, System.Collections.Generic.IEnumerable<T> operations)
	{
		deviceManager.TryDeviceCommand(() => printer.OpenNonFiscal(false));
		PrintLines(deviceManager, printer.NonFiscalTextCharsPerLine, printer.PrintTitleNonFiscal, printer.PrintTextNonFiscal, operations);
		deviceManager.TryDeviceCommand(printer.CloseNonFiscal);
	}

	/// <summary>Prints the list's title and lines, in the printer's width, as free text, and cuts the paper.</summary>
	private void PrintOnKitchenPrinter(Warehouse.Business.DeviceManagerBase deviceManager, Warehouse.Business.Devices.IKitchenPrinterController printer, System.Collections.Generic.IEnumerable<T> operations)
	{
		PrintLines(deviceManager, printer.TextCharsPerLine, printer.PrintFreeText, printer.PrintFreeText, operations);
		deviceManager.TryDeviceCommand(printer.PaperCut);
	}

	private void PrintLines(Warehouse.Business.DeviceManagerBase deviceManager, int width, System.Action<string> printTitle, System.Action<string> printLine, System.Collections.Generic.IEnumerable<T> operations)
	{
		// All lines are built before the title prints; if no SQL helper is available the array is
		// empty and only the title goes out.
		System.Collections.Generic.KeyValuePair<string, string>[] lines = GetPrintLines(GetExportFields(), operations);
		deviceManager.TryDeviceCommand(() => printTitle(GetText()));
		for (int i = 0; i < lines.Length; i++)
		{
			string line = FormatLine(lines[i].Key, lines[i].Value, width);
			deviceManager.TryDeviceCommand(() => printLine(line));
			// Progress is reported after each line, so 4 lines give 25, 50, 75 and 100.
			SetProgress(100.0 * (i + 1) / lines.Length);
		}
	}

	private System.Collections.Generic.KeyValuePair<string, string>[] GetPrintLines(System.Collections.Generic.IList<Warehouse.Data.DataField> fields, System.Collections.Generic.IEnumerable<T> operations)
	{
		System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
		double totalSum = 0.0;
		// Field values are read through one SQL helper, repointed at each operation in turn;
		// without a data access provider or helper the result is empty.
		Warehouse.Data.SqlHelper sqlHelper = Warehouse.Business.BusinessDomain.DataAccessProvider?.GetSqlHelper();
		if (sqlHelper == null)
		{
			return list.ToArray();
		}
		foreach (T item in operations)
		{
			// Details are loaded first, then the helper is pointed at this operation, and
			// GetObjectValue reads from that current object.
			item.LoadDetails();
			sqlHelper.ChangeObject(item);
			foreach (Warehouse.Data.DataField field in fields)
			{
				object fieldValue = sqlHelper.GetObjectValue(field);
				string key;
				string text;
				// Each supported field gets a translated label and a display text. Any other field
				// reaches the default branch, whose continue moves to the next field without
				// adding a pair.
				switch (field)
				{
				case Warehouse.Data.DataField.Id:
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711121), null);
					text = Warehouse.Business.Operations.Operation.GetFormattedOperationNumber(System.Convert.ToInt64(fieldValue));
					break;
				case Warehouse.Data.DataField.FinishedAt:
				case Warehouse.Data.DataField.LastModifiedAt:
				case Warehouse.Data.DataField.CreatedAt:
					// A null date falls back to the operation's CreatedAt, and all three date
					// fields share one label.
					if (fieldValue == null)
					{
						fieldValue = item.CreatedAt;
					}
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711105), null);
					text = Warehouse.Business.BusinessDomain.GetFormattedDateTime((System.DateTime)fieldValue);
					break;
				case Warehouse.Data.DataField.CreatedByName:
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711154), null);
					text = ((fieldValue != null) ? fieldValue.ToString() : null);
					// An empty name or number falls back to the matching id field, or to an empty
					// string when that id is null too.
					if (string.IsNullOrEmpty(text))
					{
						text = sqlHelper.GetObjectValue(Warehouse.Data.DataField.CreatedById)?.ToString() ?? string.Empty;
					}
					break;
				case Warehouse.Data.DataField.TableNumber:
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711138), null);
					text = ((fieldValue != null) ? fieldValue.ToString() : null);
					if (string.IsNullOrEmpty(text))
					{
						text = sqlHelper.GetObjectValue(Warehouse.Data.DataField.TableId)?.ToString() ?? string.Empty;
					}
					break;
				case Warehouse.Data.DataField.RestaurantTableNumber:
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711138), null);
					text = ((fieldValue != null) ? fieldValue.ToString() : null);
					if (string.IsNullOrEmpty(text))
					{
						text = sqlHelper.GetObjectValue(Warehouse.Data.DataField.RestaurantTableId)?.ToString() ?? string.Empty;
					}
					break;
				case Warehouse.Data.DataField.CourierNumber:
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711058), null);
					text = ((fieldValue != null) ? fieldValue.ToString() : null);
					if (string.IsNullOrEmpty(text))
					{
						text = sqlHelper.GetObjectValue(Warehouse.Data.DataField.CourierId)?.ToString() ?? string.Empty;
					}
					break;
				case Warehouse.Data.DataField.PartnerCardNumber:
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711048), null);
					text = ((fieldValue != null) ? fieldValue.ToString() : null);
					break;
				case Warehouse.Data.DataField.GrandTotal:
				{
					// The grand total is unboxed as double and added to the running sum used for
					// the closing total line.
					double grandTotal = (double)fieldValue;
					key = Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711100), null);
					text = Warehouse.Business.Entities.Currency.ToString(grandTotal);
					totalSum += grandTotal;
					break;
				}
				default:
					continue;
				}
				list.Add(new System.Collections.Generic.KeyValuePair<string, string>(key, text));
			}
			// Subclasses may append pairs for each operation before the separator pair, whose key
			// FormatLine recognises as a divider.
			AddExtraLines(item, list);
			list.Add(new System.Collections.Generic.KeyValuePair<string, string>(StringDecoder.Decode(-56710296), StringDecoder.Decode(-56710296)));
		}
		// A total line is added only when the summed grand totals are positive, so exports without
		// GrandTotal get none.
		if (totalSum > 0.0)
		{
			list.Add(new System.Collections.Generic.KeyValuePair<string, string>(Warehouse.Business.Translator.GetString(StringDecoder.Decode(-56711082), null), Warehouse.Business.Entities.Currency.ToString(totalSum)));
		}
		return list.ToArray();
	}

	protected virtual void AddExtraLines(T operation, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> lines)
	{
	}

	private static string FormatLine(string key, string value, int width)
	{
		// The divider key prints as an aligned divider string instead of a key and value.
		if (key == StringDecoder.Decode(-56710296))
		{
			return Warehouse.Business.Devices.DriverBase.GetAlignedString(StringDecoder.Decode(-56711007), width);
		}
		// The value is right-aligned in the space left after the key. With width 32 and key
		// "Total: " 25 characters remain, so "12.50" is padded with 20 spaces. A longer value
		// keeps its first 25 characters, followed by a joiner string and the rest wrapped at the
		// full width.
		int valueWidth = width - key.Length;
		if (value.Length > valueWidth)
		{
			value = value.Substring(0, valueWidth) + StringDecoder.Decode(-56720689) + Warehouse.Data.Str.Wrap(value.Substring(valueWidth), width);
		}
		else
		{
			value = value.PadLeft(valueWidth);
		}
		return key + value;
	}

	protected override void ReinitializeGrid(bool reinitGroups = true, int? selectedGroup = null)
	{
		base.ReinitializeGrid(reinitGroups, selectedGroup);
		// After a reload the preview follows the selected entity when the toggle is on and rows
		// exist.
		if (entities.Count > 0 && btnPreview.Active)
		{
			preview.LoadOperation(SelectedEntity);
		}
	}

	private void grid_CellFocusIn(object sender, Warehouse.Component.ListView.CellEventArgs args)
	{
		// Moving focus within the grid refreshes the preview while the toggle is on.
		if (btnPreview.Active)
		{
			preview.LoadOperation(SelectedEntity);
		}
	}

	protected override void SelectFirstRow()
	{
		base.SelectFirstRow();
		bool hasRows = grid.Model.Count > 0;
		// Hides the preview area when the grid is empty, even if the toggle stays on.
		algPreview.Visible = hasRows && btnPreview.Active;
		if (hasRows && btnPreview.Active)
		{
			preview.LoadOperation(SelectedEntity);
		}
	}

	protected virtual bool IsPreviewShownByDefault()
	{
		return false;
	}

	protected virtual void OnPreviewToggled(bool active)
	{
	}

	protected virtual Warehouse.Presentation.Preview.PreviewOperation CreatePreview()
	{
		return null;
	}

	private void btnClearFilter_Clicked(object sender, System.EventArgs e)
	{
		// Any change events raised by clearing the panels go through the debounced refresh.
		foreach (Warehouse.Presentation.Reporting.ReportFilterBase item in filters)
		{
			item.ClearFilter();
		}
	}

	public void MakeForTouchFriendly()
	{
		Warehouse.Presentation.FormHelper.MakeButtonBigger(btnClearFilter);
		Warehouse.Presentation.FormHelper.MakeButtonBigger(btnPreview);
	}

	public override void Dispose()
	{
		filterDebounce.Dispose();
		filterDebounce = null;
		base.Dispose();
	}

	private void RefreshGrid()
	{
		// Debounce target: reloads the grid with its default arguments, and ReinitializeGrid then
		// resyncs the preview.
		ReinitializeGrid();
	}
}
