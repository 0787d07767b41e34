using System;
using System.Collections.Generic;

using Gtk;
using Glade;
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

    /// <summary>
    /// Settings page for choosing the label printer and the prompt and quantity defaults used when
    /// barcodes are printed.
    /// </summary>
    [Extension("/Warehouse/Presentation/Settings")]
    class BarcodeSettingsPage: SettingsPage
    {
		#region Fields (14)

        [Widget] private Alignment algRoot;
        [Widget] private CheckButton chkUseDefaultPrinter;
        [Widget] private Alignment algPrinter;
        [Widget] private Label lblPrinter;
        [Widget] private ComboBox cboPrinter;
        [Widget] private Alignment algAskToGenerate;
        [Widget] private Label lblAskToGenerate;
        [Widget] private ComboBox cboAskToGenerate;
        [Widget] private Alignment algAskToPrintOnItemSalePriceChange;
        [Widget] private Label lblAskToPrintOnItemSalePriceChange;
        [Widget] private ComboBox cboAskToPrintOnItemSalePriceChange;
        [Widget] private Alignment algDefaultQttyForBarcodes;
        [Widget] private Label lblDefaultQttyForBarcodes;
        [Widget] private ComboBox cboDefaultQttyForBarcodes;

		#endregion Fields

        #region Constructors (1)

        public BarcodeSettingsPage()
        {
            ComponentHelper.LoadLocalGlade(this, "BarcodePrinter.BarcodePrinterConfigurationPage.glade", "algRoot");
            Add(algRoot);
        }

		#endregion Constructors

		#region Properties (2)

        public override string PageTitle
        {
            get { return Translator.GetString("Barcode printer"); }
        }

        public override int Priority
        {
            get
            {
                return 40;
            }
        }

		#endregion Properties

		#region Methods (4)

		#region Public methods (3)

        public override void InitializeStrings(Warehouse.Presentation.Dialogs.Settings settings)
        {
            settings.AddToSearchIndexAndSetLabel(chkUseDefaultPrinter, Translator.GetString("Use the system default barcode printer"));
            lblPrinter.SetText(Translator.GetString("Barcode printer"));
            settings.AddToSearchIndex(algPrinter, Translator.GetString("Barcode printer"));
            lblAskToGenerate.SetText(Translator.GetString("Ask before print generation"));
            settings.AddToSearchIndex(algAskToGenerate, Translator.GetString("Ask before print generation"));
            lblAskToPrintOnItemSalePriceChange.SetText(Translator.GetString("Ask for printing on item sale price change"));
            settings.AddToSearchIndex(algAskToPrintOnItemSalePriceChange, Translator.GetString("Ask for printing on item sale price change"));
            lblDefaultQttyForBarcodes.SetText(Translator.GetString("Default quantity for barcodes"));
            settings.AddToSearchIndex(algDefaultQttyForBarcodes, Translator.GetString("Default quantity for barcodes"));
        }

        public override void LoadSettings(ConfigurationHolder settingsContainer, Workstation workstation)
        {
            BarcodePrinterConfig configuration = BarcodePrinterConfig.GetAddin(settingsContainer);
            chkUseDefaultPrinter.Active = configuration.UseDefaultPrinter;
            List<string> printersList = PrinterHelper.GetAllInstalledPrinters();
            // With the default-printer option on, the combo preselects the system default printer
            // rather than the stored one, so what the page shows matches what will actually be
            // used.
            string printer = configuration.UseDefaultPrinter ? PrinterHelper.GetDefaultPrinterName() : configuration.BarcodePrinter;
            cboPrinter.Load(printersList, null, null, printer);

            cboAskToGenerate.Load(Translator.GetAskDialogStates(), "Key", "Value", (int)configuration.AskBeforeBarcodeGeneration);
            cboAskToPrintOnItemSalePriceChange.Load(Translator.GetAskDialogStates(), "Key", "Value", (int)configuration.AskToPrintOnItemSalePriceChange);

            // Only two choices are offered, so the saved default quantity is always either Empty
            // or One.
            KeyValuePair<int, string>[] defaultQttyList = new KeyValuePair<int, string>[] {
                    new KeyValuePair<int, string>((int)DefaultQuantityValue.Empty, Translator.GetString("Empty")),
                    new KeyValuePair<int, string>((int)DefaultQuantityValue.One, Translator.GetString("One"))
                    };
            cboDefaultQttyForBarcodes.Load(defaultQttyList, "Key", "Value", (int)configuration.DefaultQttyForBarcodes);
        }

        public override bool SaveSettings(ConfigurationHolder settingsContainer)
        {
            BarcodePrinterConfig configuration = BarcodePrinterConfig.GetAddin(settingsContainer);

            // The selected printer is stored even when the default-printer option is on, so
            // turning that option off later brings back the last choice.
            configuration.BarcodePrinter = (string)cboPrinter.GetSelectedValue();
            configuration.UseDefaultPrinter = chkUseDefaultPrinter.Active;
            configuration.AskBeforeBarcodeGeneration = (AskDialogState)cboAskToGenerate.GetSelectedValue();
            configuration.AskToPrintOnItemSalePriceChange = (AskDialogState)cboAskToPrintOnItemSalePriceChange.GetSelectedValue();
            configuration.DefaultQttyForBarcodes = (DefaultQuantityValue)cboDefaultQttyForBarcodes.GetSelectedValue();

            return true;
        }

		#endregion Public methods

		#region Private methods (1)

        /// <summary>
        /// Greys out the printer combo while the system default is in use. This takes effect only
        /// if the handler is wired to the check button's toggle signal in the glade file.
        /// </summary>
        private void chkDefaultDocumentPrinter_Toggled(object o, EventArgs e)
        {
            cboPrinter.Sensitive = !chkUseDefaultPrinter.Active;
        }

		#endregion Private methods

		#endregion Methods
    }
