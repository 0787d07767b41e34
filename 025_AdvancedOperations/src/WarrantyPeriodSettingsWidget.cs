/*
 * Adds a row to the operations settings where the default sales warranty period is edited as free
 * text. The constructor builds a label and an entry inside an alignment. LoadSettings copies the
 * value from the add-in configuration for the given provider. SaveSettings writes back the trimmed
 * text and always reports success.
 */
using Mono.Addins;

using Warehouse.Business;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

using Gtk;

[Extension("/Warehouse/Presentation/SettingsOperationsWidget")]
sealed class WarrantyPeriodSettingsWidget : SettingsOperationsWidget
{
    readonly Entry entWarrantyPeriod;
    readonly Alignment mainWidget;

    public WarrantyPeriodSettingsWidget()
    {
        // This local HBox hides the field of the same name, so inside the constructor "mainWidget"
        // means the box and "this.mainWidget" means the alignment.
        HBox mainWidget = new HBox() { Spacing = 10 };

        HBox box = mainWidget;
        box.PackStart(new Label(Translator.GetString("SalesDefaultWarrantyPeriod")) { Xalign = 0 }, true, true, 0);
        entWarrantyPeriod = new Entry { WidthRequest = 180 };
        mainWidget.PackStart(entWarrantyPeriod, false, true, 0);

        // The alignment fills the available space, and the box is placed inside it.
        this.mainWidget = new Alignment(0, 0, 1, 1);
        this.mainWidget.Add(mainWidget);
        this.mainWidget.ShowAll();
    }

    public override Gtk.Widget Widget
    {
        get
        {
            return mainWidget;
        }
    }

    public override int Priority
    {
        get { return 10; }
    }

    public override void InitializeStrings(Warehouse.Presentation.Dialogs.Settings settings)
    {
        // Indexes the whole widget, including the label text set in the constructor, for the
        // settings search.
        settings.AddToSearchIndex(mainWidget);
    }

    public override void LoadSettings(ConfigurationProvider config)
    {
        Configuration Configuration = Configuration.GetAddinForConfig(config);
        entWarrantyPeriod.Text = Configuration.DefaultWarrantyPeriod;
    }

    public override bool SaveSettings(ConfigurationProvider config)
    {
        Configuration Configuration = Configuration.GetAddinForConfig(config);
        // Surrounding spaces are removed, and no other validation is done, so any text is saved.
        Configuration.DefaultWarrantyPeriod = entWarrantyPeriod.Text.Trim();
        return true;
    }
}
