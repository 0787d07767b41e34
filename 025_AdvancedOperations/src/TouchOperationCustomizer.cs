/*
 * Adds user-chosen property editors to touch screen operation pages. For each operation type, two
 * key lists are stored as JSON in custom configuration: the editors shown and those made required.
 * InitializePage loads both lists and builds the editor table once, and later calls only refresh
 * editor values. The configuration button opens a chooser, saves the new lists when a license is
 * active and repacks the table. ValidateOperation checks only editors that are both shown and
 * required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Addins;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Business.TouchOperations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Warehouse.Widgets.CustomDraw;
using Gtk;
using Gdk;
using Newtonsoft.Json.Linq;

[Extension("/TouchScreen/OperationScreenCustomizers")]
sealed partial class TouchOperationCustomizer : ITouchOperationScreenCustomizer
{
	#region ITouchOperationScreenCustomizer Members

	public int Order
	{
		get { return 1; }
	}

	public void InitializePage(WbpBase page, Operation operation, Alignment area)
	{
		// Pages whose description lacks "Touch" are left untouched.
		if (!page.PageDescription.Contains("Touch")) { return; }

		operation.LoadAllProperties();
		LoadCfg(operation);

		// The table is built and added to the area only on the first call. Later calls keep the
		// packed widgets and reload their values from the new operation.
		if (widgetContainer == null) 
		{
			widgetContainer = new Table(1, 1, false) { ColumnSpacing = 10, RowSpacing = 2 };
			
			InitializePackingMetadata();
			area.Add(widgetContainer);
			area.ShowAll();
		}
		else 
		{
			//just initialize widget values
			InitializeEditors();
		}
	}

	public object[] GetConfigurationWidgets(object valueEditorRelatedObject, object theme)
	{
		// Without access no button is returned, so the settings entry does not appear.
		if (!BusinessDomain.RestrictionTree.HasAccess("AccessTouchOperationScreenCustomizer")) { return Array.Empty<object>(); }

		CustomDrawButton btn = new CustomDrawButton(valueEditorRelatedObject, null, null, -1, true)
		{
			XContentFill = 100,
			YContentFill = 85,
			MinExactTextSize = 10,
			Theme = (Warehouse.Widgets.CustomDraw.Themes.ButtonTheme)theme,
			Markup = new PangoStyle() { Bold = true, Text = Translator.GetString("Touch Screen Packing Settings") },
		};
		btn.Pressed += ConfigurePacking;

		return new object[] { btn };
	}

	public bool ValidateOperation(Operation operation)
	{
		foreach (TouchOperationPropertyEditor editor in TouchOperationPropertyEditors)
		{
			// A key that is required but not selected is ignored. Editors failing
			// ValidateRequiredProperty block the operation.
			if (selectedEditorKeys.Contains(editor.Key) && requiredEditorKeys.Contains(editor.Key) && !editor.ValidateRequiredProperty(operation))
			{
				return false;
			}
		}

		return true;
	}

	#endregion

	/// <summary>
	/// Set by LoadCfg. The editor list and InitializeEditors both read it.
	/// </summary>
	private Operation operation;
	private CustomConfig editorKeys;
	private CustomConfig requiredEditorKeysConfig;
	private HashSet<string> selectedEditorKeys;
	private HashSet<string> requiredEditorKeys;
	private Table widgetContainer;
	/// <summary>
	/// Cache of editors for the current operation type. Null means it is rebuilt on next use.
	/// </summary>
	private List<TouchOperationPropertyEditor> touchOperationPropertyEditors;

	/// <summary>
	/// Takes the operation and reads the two selections kept for its type: the editors shown and
	/// those the user made required.
	/// </summary>
	private void LoadCfg(Operation operation)
	{
		this.operation = operation;
		string key = operation.OperationType.ToString();
		// Both settings are keyed by the operation type name, so each type keeps its own lists.
		editorKeys = CustomConfig.GetOrNew("TouchOperationCustomizer", string.Empty, key, "Selected", null, null, "JSON");
		requiredEditorKeysConfig = CustomConfig.GetOrNew("TouchOperationCustomizer", string.Empty, key, "Required", null, null, "JSON");
		// A missing or empty JSON value gives an empty set, meaning no editors are shown.
		selectedEditorKeys = new HashSet<string>(editorKeys.GetJsonData<string[]>() ?? new string[0]);
		requiredEditorKeys = new HashSet<string>(requiredEditorKeysConfig.GetJsonData<string[]>() ?? new string[0]);
	}

	private void InitializePackingMetadata()
	{
		// Old widgets are destroyed first so a repack does not stack rows.
		widgetContainer.DestroyChildren();

		//initialize widgets and pack them to window
		uint row = 0;
		foreach (TouchOperationPropertyEditor editor in TouchOperationPropertyEditors)
		{
			// Editors that apply to the details grid are never packed here. The row counter
			// advances only for editors packed into this table.
			if (!editor.AppliesToDetailsGrid && selectedEditorKeys.Contains(editor.Key))
			{
				PackEditor(row++, editor);
			}
		}

		InitializeEditors();
	}

	private void InitializeEditors()
	{
		//initialize values of mandatory widgets
		foreach (TouchOperationPropertyEditor editor in TouchOperationPropertyEditors)
		{
			if (!editor.AppliesToDetailsGrid && selectedEditorKeys.Contains(editor.Key))
			{
				editor.Initialize(operation);
			}
		}
	}

	private void PackEditor(uint row, TouchOperationPropertyEditor editor)
	{
		Widget editorWidget = editor.EditorWidget;
		// The row is consumed even when there is no widget, which leaves that row empty.
		if (editorWidget != null)
		{
			widgetContainer.Attach(editorWidget, 0, 1, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		}
	}

	private void ConfigurePacking(object sender, EventArgs e)
	{
		string[] selected, required;
		// The chooser is disposed before anything is saved. A response other than Ok keeps the old
		// lists.
		using (ChooseItemsDialog dlg = new ChooseItemsDialog(selectedEditorKeys, requiredEditorKeys, TouchOperationPropertyEditors))
		{
			if (dlg.Run() != ResponseType.Ok)
			{
				return;
			}
			selected = dlg.GetSelectedKeys();
			required = dlg.GetRequiredKeys();
		}

		//an active license is required to save the editor settings
		if (!HasValidLicense(true)) { return; }

		selectedEditorKeys = new HashSet<string>(selected);
		// Changes are committed only when SetJsonData returns true.
		if (editorKeys.SetJsonData(selectedEditorKeys))
		{
			editorKeys.CommitChanges();
		}

		requiredEditorKeys = new HashSet<string>(required);
		if (requiredEditorKeysConfig.SetJsonData(requiredEditorKeys))
		{
			requiredEditorKeysConfig.CommitChanges();
		}

		// Clearing the cache makes the repack query the editors again for the current operation
		// type.
		touchOperationPropertyEditors = null;
		InitializePackingMetadata();
		widgetContainer.ShowAll();
	}

	private IEnumerable<TouchOperationPropertyEditor> TouchOperationPropertyEditors
	{
		// The list is built lazily: editors are filtered by the operation's type and sorted by
		// Order.
		get { return touchOperationPropertyEditors ?? (touchOperationPropertyEditors = TouchOperationPropertyEditor
				.GetAll()
				.Where(item => item.CheckAvailableFor(operation.OperationType))
				.OrderBy(item => item.Order)
				.ToList()); }
	}

	private static bool HasValidLicense(bool showFeatureNotice)
	{
		LicenseStatusConsumer license = LicenseStatusConsumer.GetInstance();
		if (license != null && license.Status == LicenseConsumerStatus.Active) { return true; }

		// The error appears when feature flag 18 is still unset or the caller forces it, and the
		// flag is then set. ConfigurePacking passes true, so it always shows the error.
		if (!LicenseStatusConsumer.GetFeatureFlag18() || showFeatureNotice)
		{
			LicenseManager.ShowErrorDialog(Translator.GetString("You need a valid license to use this feature!"));
			LicenseStatusConsumer.SetFeatureFlag18(true);
		}
		return false;
	}
}
