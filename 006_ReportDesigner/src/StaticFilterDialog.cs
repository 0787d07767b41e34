using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Reporting;
using Warehouse.ReportDesigner;
using Warehouse.ReportDesigner.Locale;

/// <summary>
/// Pantalla para editar un nuevo filtro estatico.
/// </summary>
internal sealed class StaticFilterDialog : DialogBase
{
	#region Widgets
	#pragma warning disable 0649 // Disable warning CS0649

    [Widget] private Dialog dlgEditNewStaticFilter; 
    [Widget] private Button btnOK; 
    [Widget] private Button btnCancel; 
    [Widget] private Label lblStaticCombineLogic;
    [Widget] private ComboBox cboStaticCombineLogic; 
    [Widget] private Label lblStaticFilterType; 
    [Widget] private ComboBox cboStaticFilterType; 
    [Widget] private Label lblStaticFilterLogic; 
    [Widget] private ComboBox cboStaticFilterLogic;
    [Widget] private Label lblStaticFilterValues;
    [Widget] private Alignment algStaticFilterValues; 

#pragma warning restore 0649
	#endregion

	/// <summary>
    /// Filtro estatico (siendo editado).
    /// </summary>
    private readonly StaticFilter _staticFilter;

    /// <summary>
    /// Valores del filtro estatico.
    /// </summary>
    private ReportFilterBase _staticFilterValues;

    /// <summary>
    /// Indica si está presionada la tecla Enter
    /// </summary>
    private bool _pressTheEnterKey;

	/// <summary>
	/// Inicializa por primera vez la instancia de la ventana.
    /// </summary>
    /// <param name="staticFilter">Filtro a ser editado.</param>
    /// <exception cref="ArgumentNullException"><paramref name="staticFilter" /> es null.</exception>
	public StaticFilterDialog(StaticFilter staticFilter)
	{
		_staticFilter = staticFilter
            ?? throw new ArgumentNullException(nameof(staticFilter));

		Initialize();
	}

    #region Overrides
    /// <summary>
    /// Ventana.
    /// </summary>
    public override Dialog DialogControl
    {
        get { return dlgEditNewStaticFilter; }
    }

    /// <summary>
    /// Indica si se deben guardar o no las dimensiones y las propiedades de una ventana.
    /// </summary>
    protected override bool SaveDialogSettings
    {
        get { return false; }
    }

    /// <summary>
    /// Ruta del archvo de ayuda.
    /// </summary>
    public override string HelpFile => HelpLocale.EditStaticFilter;

    /// <summary>
    /// Inicializar la apariencia general de la ventana.
    /// </summary>
    protected override void InitializeForm()
    {
		ComponentHelper.LoadLocalGlade(this, "formEditStaticFilter.glade", "dlgEditNewStaticFilter");

		// Cargar imagenes
		btnOK.SetChildImage(FormHelper.LoadImage("accept.png"));
		btnCancel.SetChildImage(FormHelper.LoadImage("cancel.png"));

		// Cargar combos (Combinacion y Tipo - Logica y Tipo - Valores)
		cboStaticCombineLogic.Load(
            ReportFieldCatalog.GetCombineLogicLabels(),
            textMember: OrdenDataTable.VAR_NAME,
            valueMember: OrdenDataTable.DISPLAY_NAME,
            selected: _staticFilter.CombineLogic);

		// Only the first filtered field decides which filter types are offered, and an empty field
		// list fails on this index.
		var filterTypes = ReportFieldCatalog.GetFilterTypesFor(_staticFilter.FilteredFields[0])
			.Select(type => new KeyValuePair<string, FilterType>(ReportFieldCatalog.GetFilterTypeLabels()[type], type))
			.ToList();

		cboStaticFilterType.Load(filterTypes,
			textMember: OrdenDataTable.DISPLAY_NAME,
			valueMember: OrdenDataTable.VAR_NAME,
			selected: _staticFilter.Type);
		// Solo habilitar si hay opciones
		cboStaticFilterType.Sensitive = filterTypes.Count > 1;

		// The widgets are filled in before the Changed handlers are attached, so this initial load
		// does not trigger the handlers a second time.
		CboStaticFilterTypeChange();
		// This builds the value editor for the starting logic. When the type is Compare,
		// DateTimeCompare or OperationTypeCategories, the editor gets built twice on open, once on
		// each line.
		CboStaticFilterLogicChange();

		cboStaticFilterType.Changed += CboStaticFilterType_Changed;
		cboStaticFilterLogic.Changed += CboStaticFilterLogic_Changed;
        btnOK.AccelCanActivate += BtnOK_AccelCanActivate;
        btnOK.Clicked += BtnOK_Clicked;
        btnCancel.AccelCanActivate += BtnCancel_AccelCanActivate;
        // The Enter-on-AutoComplete flag is checked here as well, because the accelerator
        // pre-handler sets it for Cancel just as it does for OK.
        btnCancel.Clicked += (sender, args) =>
        {
            // Si se cierra la ventana por motivo del Enter en un AutoComplete ignore el evento.
            if (_pressTheEnterKey)
            {
                // The flag is reset on the click it blocks, so the next real click goes through.
                _pressTheEnterKey = false;
                return;
            }
            dlgEditNewStaticFilter.Respond(ResponseType.Cancel);
        };


		// Base initialization runs only after the Glade widgets are loaded and wired, because it
		// works on DialogControl, which is null until the widgets are loaded.
		base.InitializeForm();
		InitializeFormStrings();
    }

    /// <summary>
    /// Inicializar la apariencia general de la ventana según la traducción y localización.
    /// </summary>
    protected override void InitializeFormStrings()
    {
		base.InitializeFormStrings();

		btnOK.SetChildLabelText(Translator.GetString("Accept"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));

		// Ventana
		dlgEditNewStaticFilter.Title = Translator.GetString("Static Filter");

        // Label
        lblStaticCombineLogic.SetText(Translator.GetString("Combine logic"));
        lblStaticFilterType.SetText(Translator.GetString("Filter Type"));
        lblStaticFilterLogic.SetText(Translator.GetString("Filter Logic"));
        lblStaticFilterValues.SetText(Translator.GetString("Values"));
    }
    #endregion

    /// <summary>
    /// Se ha decidido modificar el tipo de filtro.
    /// </summary>
    /// <param name="sender">Emisor del evento.</param>
    /// <param name="e">Información del evento.</param>
    private void CboStaticFilterType_Changed(object sender, EventArgs e)
    {
        CboStaticFilterTypeChange();
    }

    /// <summary>
    /// Modificar el tipo de filtro.
    /// </summary>
    private void CboStaticFilterTypeChange()
    {
        var filterType = (FilterType)cboStaticFilterType.GetSelectedValue();
        // These three types take no separate logic choice. The logic combo is hidden, and
        // CreateFilterValues then falls back to the stored logic.
        if (filterType == FilterType.Compare
            || filterType == FilterType.DateTimeCompare
            || filterType == FilterType.OperationTypeCategories)
        {
            lblStaticFilterLogic.Visible = false;
            cboStaticFilterLogic.Visible = false;

            // This call is made directly, because the logic combo is not reloaded for these types
            // and so its Changed event never fires to rebuild the editor.
            CreateFilterValues();

            // Minimizar. Igual se redimensiona
            dlgEditNewStaticFilter.Resize(10, 10);
        }
        else
        {
            lblStaticFilterLogic.Visible = true;
            cboStaticFilterLogic.Visible = true;

            // Reloading this combo can raise its Changed event, and that event is what rebuilds
            // the value editor for the other types.
            var filterLogics = ReportFieldCatalog.GetFilterLogicsFor(filterType)
                .Select(ft => new KeyValuePair<string, DataFilterLogic>(ReportFieldCatalog.GetFilterLogicLabels()[ft], ft)).ToList();

            cboStaticFilterLogic.Load(filterLogics,
                textMember: OrdenDataTable.DISPLAY_NAME,
                valueMember: OrdenDataTable.VAR_NAME,
                selected: _staticFilter.Logic);
            cboStaticFilterLogic.Sensitive = filterLogics.Count > 1; // Solo habilitar si hay opciones
        }
    }

    /// <summary>
    /// Se ha decidido modificar la lógica del filtro.
    /// </summary>
    /// <param name="sender">Emisor del evento.</param>
	/// <param name="e">Información del evento.</param>
    private void CboStaticFilterLogic_Changed(object sender, EventArgs e)
    {
        CboStaticFilterLogicChange();
    }

    /// <summary>
    /// Modificar la lógica del filtro.
    /// </summary>
    private void CboStaticFilterLogicChange()
    {
        CreateFilterValues();
    }

    /// <summary>
    /// Crear el filtro de valores.
    /// </summary>
    private void CreateFilterValues()
    {
        // Opciones de filtro
        var filterType = (FilterType)cboStaticFilterType.GetSelectedValue();
        DataFilterLogic logic;
        // The visibility of the combo shows whether the current type uses a user-chosen logic. A
        // hidden combo may still hold a value left over from an earlier type.
        if (cboStaticFilterLogic.Visible)
        {
            logic = (DataFilterLogic)cboStaticFilterLogic.GetSelectedValue();
        }
        else
        {
            logic = _staticFilter.Logic;
        }

        // The values from the editor about to be replaced are saved into _staticFilter first. This
        // lets them carry over to the new editor, for example when only the logic changes.
        if (_staticFilterValues != null)
        {
            _staticFilter.Values = _staticFilterValues.GetDataFilter().Values;
        }
        var columnSettings = new ColumnSettings() {
            Fields = _staticFilter.FilteredFields, Type = filterType, Logic = logic
        };
        var columnFilter = columnSettings.CreateFilter();
        _staticFilterValues = ReportFilterBase.CreateFromFilterBase(columnFilter);
        _staticFilterValues.SetDataFilter(new DataFilter() {
            FilteredFields = _staticFilter.FilteredFields, Values = _staticFilter.Values, Logic = logic
        });

        // Eliminar widget
        for (var i = algStaticFilterValues.Children.Length - 1; i >= 0; i--)
        {
            var widget = algStaticFilterValues.Children[i];
            algStaticFilterValues.Remove(widget);
            widget.Destroy();
        }

        // Crear nuevo widget
        algStaticFilterValues.Add(_staticFilterValues.EntryWidget);
        // ShowAll is needed because a newly added widget is hidden until it is shown.
        algStaticFilterValues.ShowAll();
    }

    /// <summary>
    /// Obtener el filtro estatico.
    /// </summary>
    /// <returns>Filtro estatico.</returns>
    public StaticFilter CreateStaticFilter()
    {
		var filterType = (FilterType)cboStaticFilterType.GetSelectedValue();
		var dataFilter = _staticFilterValues.GetDataFilter();

		// A new filter is built and _staticFilter is left as it was. It is only changed for
		// carrying values across editor rebuilds.
		var staticFilter = new StaticFilter()
        {
            FilteredFields = _staticFilter.FilteredFields,
            CombineLogic = (ConditionCombineLogic)cboStaticCombineLogic.GetSelectedValue(), Type = filterType,
            // Aqui aparece la lógica del filtro
            Logic = cboStaticFilterLogic.Visible ? (DataFilterLogic)cboStaticFilterLogic.GetSelectedValue() : dataFilter.Logic,
            Values = dataFilter.Values
        };

        return staticFilter;
    }

	#region Enter-Button
	/// <summary>
    /// Mensaje que indica que hay un AutoComplete escribir.
    /// </summary>
    /// <param name="o">Botón de quien se llama.</param>
    /// <param name="args">Evento de tecla presionada.</param>
	[GLib.ConnectBefore]
    private void BtnOK_AccelCanActivate(object o, AccelCanActivateArgs args)
    {
        // ConnectBefore makes this run ahead of Clicked. An open completion popup (Gtk's) takes
        // Enter itself, so a click that comes here is the button's own.
        _pressTheEnterKey = false;
    }

    /// <summary>
    /// Botón Ok.
    /// </summary>
    /// <param name="sender">Emisor del evento.</param>
    /// <param name="e">Información del evento.</param>
    private void BtnOK_Clicked(object sender, EventArgs e)
    {
        // Si se cierra la ventana por motivo del Enter en un AutoComplete ignore el evento.
        if (_pressTheEnterKey)
        {
            _pressTheEnterKey = false;
            return;
        }

		var dataFilter = _staticFilterValues.GetDataFilter();
		// The dialog stays open until the values pass validation. Invalid values show an
		// information message and return without a response.
		if (!dataFilter.IsValid)
		{
			MessageError.ShowDialog(Translator.GetString("Filter values is not valid"), ErrorSeverity.Information,
				null, MessageButtons.OK);
			return;
		}
        dlgEditNewStaticFilter.Respond(ResponseType.Ok);
    }

    /// <summary>
    /// Mensaje que indica que hay un AutoComplete escribir.
    /// </summary>
    /// <param name="o">Botón de quien se llama.</param>
    /// <param name="args">Evento de tecla presionada.</param>
	[GLib.ConnectBefore]
    private void BtnCancel_AccelCanActivate(object o, AccelCanActivateArgs args)
    {
        // An open completion popup (Gtk's) takes Escape itself, so it never cancels the dialog.
        _pressTheEnterKey = false;
    }
	#endregion
}
