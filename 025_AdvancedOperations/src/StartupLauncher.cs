/*
 * At startup it registers four item property handler types in the shared property type map, keyed
 * by each type's own id. It then defers the rest until the main form is shown. At that point it
 * installs a search box layout as the workbook's widget for when no pages are open and keeps that
 * layout in sync with form events.
 */
using System;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
[Mono.Addins.Extension("/Warehouse/Presentation/StartUp")]
internal sealed class AdvancedOperationsStartupLauncher : IStartupLauncher
{
    public void Launch(Action<string> progressCallback)
    {
        // These assignments run at launch, before the main form appears, so the property types are
        // mapped before any form is shown.
        ItemProperty.AllPropertyTypes[ItemPropertyHandler.PropertyGuid] = typeof(ItemPropertyHandler);
		ItemProperty.AllPropertyTypes[CustomItemProperty.PropertyTypeId] = typeof(CustomItemProperty);
		ItemProperty.AllPropertyTypes[DueDateItemProperty.ItemPropertyGuid] = typeof(DueDateItemProperty);
		ItemProperty.AllPropertyTypes[ItemWeightProperty.StaticTypeId] = typeof(ItemWeightProperty);

        PresentationDomain.MainFormShown += OnMainFormShown;
    }

    void OnMainFormShown(object sender, EventArgs e)
    {
        SearchBoxLayout overview = new SearchBoxLayout(false);
        overview.Show();
        // The layout is shown before assignment so it is visible as soon as the workbook displays
        // it.
        PresentationDomain.MainForm.WorkBook.NoPagesWidget = overview;

        // Restriction reloads, shortcut refreshes and string initialization each reset the search,
        // so the layout reflects the form's current state.
        PresentationDomain.MainForm.RestrictionsReloaded += (o, args) => { overview.ResetSearch(); };
        PresentationDomain.MainForm.MenuShortcutsRefreshed += (o, args) => { overview.ResetSearch(); };
        PresentationDomain.MainForm.StringsInitialized += (o, args) => { overview.ResetSearch(); };

        // Requests to show hidden setup cards refresh the cards with true.
        PresentationDomain.MainForm.ShowHiddenSetupCardsRequested += (o, args) => { overview.RefreshCards(true); };
        // Window focus in and out switch the layout's active state on and off.
        PresentationDomain.MainForm.Window.FocusInEvent += (o, args) => { overview.SetActive(true); };
        PresentationDomain.MainForm.Window.FocusOutEvent += (o, args) => { overview.SetActive(false); };
    }
}
