/*
 * Plugs four pieces into the Warehouse add-in system: a customizable "MAIN" fullscreen login
 * dialog, an editable Observations column for operation detail grids, a search provider for
 * write-off documents, and two JSON wrapper types. The login part reads and writes dark fullscreen
 * appearance settings through the configuration. The Observations column keeps its text in an
 * OperationProperty under the key "OBSERVATIONS" on each OperationDetail, creating that property
 * when it is first needed. The search provider filters write-offs by number and builds printable
 * results whose details are loaded only when a description is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.Widgets;
using Warehouse.Widgets;
using Warehouse.AdvancedOperations;

[Extension("/Warehouse/Presentation/Dialogs/UserLogin")]
sealed class DarkFullscreenUserLogin : IUserLogin
{
    public int Order => 4000;

    public string Type => "MAIN";

    public string TypeFriendlyName => Translator.GetString("Principal", "UserLoginType");

    public bool IsCustomizable => true;

    /// <summary>
    /// Only the Login action is supported; every other action returns false.
    /// </summary>
    public bool SupportsLoginAction(UserLoginBase.LoginAction action)
    {
        return action == UserLoginBase.LoginAction.Login;
    }

    public UserLoginBase CreateDialog(UserLoginBase.LoginAction action)
    {
        return new UserLoginDialog(action, true);
    }

    public Image CreatePreview()
    {
        return ComponentHelper.LoadImage(typeof(UserLoginDialog).Assembly, "Warehouse");
    }

    /// <summary>
    /// Current settings and the workstation id seed the dialog. Settings change only when the user
    /// answers OK; any other response leaves them as they were. The finally block disposes the
    /// dialog even if Run or a save throws.
    /// </summary>
    public void ShowCustomization(ConfigurationHolder config, Workstation workstation)
    {
        FullscreenSettingsAddin settings = FullscreenSettingsAddin.GetAddin(config);
        CustomizationDialog dialog = new CustomizationDialog("Warehouse", "Customizations", settings.DarkFullscreenUpperImage, settings.DarkFullscreenCentralImage, settings.DarkFullscreenLowerImage, settings.DarkFullscreenBackgroundImage, settings.DarkFullscreenBackgroundColor, settings.DarkFullscreenShowVersion, workstation.Id);
        try {
            if ((ResponseType) dialog.Run() == ResponseType.Ok) {
                settings.DarkFullscreenUpperImage = dialog.UpperImageState();
                settings.DarkFullscreenCentralImage = dialog.CentralImageState();
                settings.DarkFullscreenLowerImage = dialog.LowerImageState();
                settings.DarkFullscreenBackgroundImage = dialog.BackgroundImageState();
                settings.DarkFullscreenBackgroundColor = dialog.BackgroundColorState();
                settings.DarkFullscreenShowVersion = dialog.ShowVersion();
                // All six values are assigned before any is saved, and each is persisted by its
                // own call, with the lambda picking the property to store.
                config.SaveSetting(() => settings.DarkFullscreenUpperImage, settings);
                config.SaveSetting(() => settings.DarkFullscreenCentralImage, settings);
                config.SaveSetting(() => settings.DarkFullscreenLowerImage, settings);
                config.SaveSetting(() => settings.DarkFullscreenBackgroundImage, settings);
                config.SaveSetting(() => settings.DarkFullscreenBackgroundColor, settings);
                config.SaveSetting(() => settings.DarkFullscreenShowVersion, settings);
            }
        }
        finally {
            ((System.IDisposable)dialog)?.Dispose();
        }
    }
}

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class OperationPropertyGridEditor : OperationPropertyEditor
{
    /// <summary>
    /// Set by Initialize and used by the column's button-press handler, so Initialize must run
    /// before the grid is clicked.
    /// </summary>
    WbpOperationBase _instance;
    /// <summary>
    /// Set by GetColumn and read by SetCellValue and key handling, so the column must be built
    /// before edits arrive.
    /// </summary>
    GridNavigator _navigator;

    public override bool AppliesToDetailsGrid => true;

    public override string Key => "OBSERVATIONS";

    public override string Name => Translator.GetString("Observations");

    public override int Order => 21;

    /// <summary>
    /// The column is offered for every operation type except Work.
    /// </summary>
    public override bool CheckAvailableFor(OperationType type)
    {
        return type != OperationType.Work;
    }

    public override void Initialize(WbpOperationBase operation, List<Gtk.Button> buttons)
    {
        _instance = operation;
    }

    public override Column GetColumn(GridNavigator navigator)
    {
        this._navigator = navigator;

        // One handler supplies both the display text and the edit text, so editing starts from
        // exactly what is shown.
        CellText cell = new CellText(String.Empty) { IsEditable = true };
        cell.ObjectToStringRequest += Cell_ObjectToStringRequest;
        cell.ObjectToEditStringRequest += Cell_ObjectToStringRequest;

        // The column takes a tenth of the width, but never less than 70.
        Column col = new Column(Translator.GetString("Observations"), cell, 1.0 / 10) {
            MinWidth = 70
        };
        // The current column is re-evaluated first, then editing starts on the pressed cell.
        col.ButtonPressEvent += (sender, e) => {
            _instance.CurrentColumnEvaluate();
            _instance.EditGridCell(e.Cell.Row, e.Cell.Column);
        };
        col.CellEditEnd+= Cell_EditEnd;
        col.KeyPressEvent += Column_KeyPressEvent;

        return col;
    }

    /// <summary>
    /// Reading a row is not side-free: a detail with no OBSERVATIONS property gets an empty one
    /// added. A null StringValue is shown as an empty string.
    /// </summary>
    void Cell_ObjectToStringRequest(object sender, TextRequestEventArgs args)
    {
        OperationDetail od = ((OperationDetail)args.Obj);
        var property = od.Properties.FirstOrDefault(p => p.Key == Key);
        if (property == null) {
            property = new OperationProperty() { Key = Key };
            od.Properties.Add(property);
        }
        args.Text = property.StringValue ?? String.Empty;
    }

    /// <summary>
    /// Uses the same find-or-add rule as the display handler, but finds the detail by row index in
    /// the grid model. A null value is stored as empty, and the result is always true, so every
    /// edit is accepted.
    /// </summary>
    bool SetCellValue(CellPosition pos, string value)
    {
        OperationDetail op = ((OperationDetail)_navigator.Grid.Model[pos.Row]);
        var property = op.Properties.FirstOrDefault(p => p.Key == Key);
        if (property == null) {
            property = new OperationProperty() { Key = Key };
            op.Properties.Add(property);
        }
        property.StringValue = value ?? String.Empty;
        return true;
    }

    void Column_KeyPressEvent(object o, CellKeyPressEventArgs e)
    {
        // Key presses go to the navigator, which calls SetCellValue back to store typed text.
        this._navigator.ColumnKeyPress(e, SetCellValue);
    }

    public override void OnSetReadOnly(Column col)
    {
        // When read-only is applied, this cell stays editable, so observations can still be
        // entered.
        col.ListCell.IsEditable = true;
    }

    void Cell_EditEnd(object o, CellEditEndEventArgs e)
    {
        // A null new value becomes an empty string before it is converted and stored.
        e.Result = SetCellValue(e.Cell, (e.NewValue ?? String.Empty).ToString());
    }
}


sealed class WriteOffSearchProvider2 : SearchProviderBase
{
    public override SearchResult[] Search(String src, int limit)
    {
        // Terms that fail the id-term check get an empty array without querying.
        if(!SearchProviderBase.CanDoSearchForIdTerm(src)) {
            return System.Array.Empty<SearchResult>();
        }
        DataQuery dq = ReportProvider.CreateDataQuery();
        // The limit is applied after the filter and sort, before the projection that follows.
        var wos = Warehouse.AdvancedOperations.Business.Operations.WriteOff.GetAll(dq);
        wos.FilterProperties.Add(Warehouse.AdvancedOperations.Business.Operations.WriteOff.NUMBER_COLUMN_NAME);
        wos.SetFilter(src);
        // Highest document numbers come first.
        wos.Sort(Warehouse.AdvancedOperations.Business.Operations.WriteOff.NUMBER_COLUMN_NAME, SortDirection.Descending);
        // Each title joins "Write off", the formatted number and the formatted date with single
        // spaces.
        return wos.Take(limit).Select(o => new SearchResult(
            String.Concat(Translator.GetString("Write off"), " ", o.FormattedOperationNumber, " ", BusinessDomain.GetFormattedDate(o.Date))
            )
            .SetAction(Translator.GetString("Print"), delegate {
                // Printing uses the write-off id captured for this result.
                EntityPrinter.PrintOperations(OperationType.WriteOff, o.Id);
            })
            .SetDescription(() => {
                // Details load only when the description is requested, before the total is read.
                // The array alternates label and value; Location or User is null when its id is
                // not in the cache.
                o.LoadDetails();
                return new[] { Translator.GetString("Value"), Warehouse.Business.Entities.Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType)
                , Translator.GetString("Document number"), o.FormattedOperationNumber
                , Translator.GetString("Date"), BusinessDomain.GetFormattedDate(o.Date)
                , Translator.GetString("Location"), Location.Cache.GetById(o.LocationId)?.Name
                , Translator.GetString("User"), Warehouse.Business.Entities.User.Cache.GetById(o.UserId)?.Name
                };
            })
        ).ToArray();
    }
}

/// <summary>
/// Holds the array found under the JSON key "Customers".
/// </summary>
sealed class CustomerListPayload
{
    [JsonProperty("Customers")]
    public GuestProfile[] Customers { get; set; }
}

/// <summary>
/// Holds the object found under the JSON key "Enterprise".
/// </summary>
sealed class EnterprisePayload
{
    [JsonProperty("Enterprise")]
    public CurrencyListData Enterprise { get; set; }
}
