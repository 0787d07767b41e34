/*
 * Prints the rows of an export data set on a customer order printer instead of writing a file.
 * GetCustomWidget puts one check button per column header into the export window, and toggling
 * them keeps the unchecked header texts in _unmarkedFields. Export shows a progress dialog and
 * runs a printer command that picks a cash receipt printer or a kitchen printer. Either path
 * builds labelled text pairs with GetNoFiscalTextRows and fits each to the printer's line width
 * with GetRow. Row building sets _doesExportExceedLicenseLimitations, which Export reads after
 * printing to raise a license exception.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Gtk;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business.Licensing;
using Warehouse.Business.Exchange;
using Warehouse.Business.Devices;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Exchangers
{
    /// <summary>
    /// Експортер для друкування грошової квитанції.
    /// </summary>
    [Extension(Path = "/Warehouse/Business/Exchange")]
    internal partial class NonFiscalDataExporter : ExchangerBase, IDataExporter
    {
        /// <summary>
        /// Exists only during Export: it is created before the printer command, updated by
        /// ShowProgress, and disposed and reset to null in the finally block.
        /// </summary>
        private MessageProgress _progressDialog;
        private Table _tableForSelectingFields;
        /// <summary>
        /// Header texts of the unchecked fields. They live on the instance, so a rebuilt widget
        /// restores the same choices. CheckButtonToggled updates the list and GetNoFiscalTextRows
        /// filters columns by it.
        /// </summary>
        private readonly List<string> _unmarkedFields = new List<string>();
        /// <summary>
        /// Reset and set by GetNoFiscalTextRows while printing; Export checks it only after the
        /// printer command returns.
        /// </summary>
        private bool _doesExportExceedLicenseLimitations;

        public NonFiscalDataExporter()
        {
        }

        public override string ExchangeId
        {
            get { return "non_fiscal_exchanger"; }
        }

        public override string ExchangeType
        {
            get { return Translator.GetString("Printer"); }
        }

        /// <summary>
        /// No masks and no extension, which matches UsesFile being false.
        /// </summary>
        public override string[] FileMasks
        {
            get { return new string[0]; }
        }

        public override string DefaultFileExtension
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Визначає доступність данного обмінника
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                // Unavailable when the config switch is off, when connecting leaves no printer,
                // when the printer's last error state holds any warning, or when connecting or
                // reading throws, since the catch turns any exception into false.
                if (!BusinessDomain.AppConfiguration.CustomerOrdersPrinterEnabled) return false;
                try
                {
                    var deviceManager = BusinessDomain.DeviceManager;
                    deviceManager.ConnectCustomerOrderPrinter();
                    var device = deviceManager.CustomerOrderPrinter;
                    if (device == null) return false;
                    return device.LastErrorState.Warnings.Count == 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Визначає, що з експортером не треба використовувати файл при операції експорту.
        /// </summary>
        public override bool UsesFile
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Визначає, що даний експортер не потребує відкриття експортованого файла.
        /// </summary>
        public override bool AllowExportedFileOpen
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Визначає, що даний експортер не потребує використовувати/вибирати файл.
        /// </summary>
        public override bool AllowFileFormat
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Визначає, що даний експортер не потребує використовувати email-адреси
        /// </summary>
        public override bool UsesEmail
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Визначає, що даний експортер не потребує використовувати email-повідомлення
        /// </summary>
        public override bool UsesEmailMessage
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Через цю function можна вставляти у вікно експорту специфічні обмінникові елементи.
        /// </summary>
        public override object GetCustomWidget(DataExchangeSet data)
        {
            var table = new Table(1, 1, false) { RowSpacing = 2};
            // Row 0 holds the bold caption, and row 1 below it gets the scrolled list of fields.
            table.Attach(new Label { Markup = (new PangoStyle { Bold = true, Text = Translator.GetString("Fields to receipt:") }) }, 0, 1, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 2);
            _tableForSelectingFields = new Table(1, 1, false){ RowSpacing = 2 };
            var headers = data.GetStringHeaderValues().ToArray();
            for (uint i = 0; i < headers.Length; i++)
            {
                var header = headers[i];
                // A button starts checked unless its header text is already in _unmarkedFields.
                // Header i goes into row i, so the list follows the header order.
                var checkButton = new CheckButton(header){Active = !_unmarkedFields.Contains(header)};
                checkButton.Toggled += CheckButtonToggled;
                _tableForSelectingFields.Attach(checkButton, 0, 1, i, i + 1, AttachOptions.Expand | AttachOptions.Shrink | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            }

            var tableFieldsList = new Alignment(0, 0, 1, 1) { LeftPadding = 4, RightPadding = 4, TopPadding = 4, BottomPadding = 4 };
            {
                tableFieldsList.Add(_tableForSelectingFields);
                var viewport = new Viewport { ShadowType = ShadowType.None };
                viewport.Add(tableFieldsList);
                // A long list of headers scrolls vertically; the horizontal scrollbar is never
                // shown.
                var scrolledWindow = new ScrolledWindow { VscrollbarPolicy = PolicyType.Automatic, HscrollbarPolicy = PolicyType.Never };
                scrolledWindow.Add(viewport);
                table.Attach(scrolledWindow, 0, 1, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 2);
            }

            var tableAlign = new Alignment(0, 0, 1, 1) { LeftPadding = 4, RightPadding = 4, TopPadding = 4, BottomPadding = 4 };
            tableAlign.Add(table);

            var container = new EventBox();
            container.Add(tableAlign);
            container.ShowAll();
            return container;
        }

        private void CheckButtonToggled(object sender, EventArgs e)
        {
            // The label text is the key, so headers with identical text share one entry in
            // _unmarkedFields. The Contains check keeps an entry from being added twice.
            var checkButton = sender as ToggleButton;
            if (checkButton == null) return;
            string label = checkButton.Label;
            if (checkButton.Active)
                _unmarkedFields.Remove(label);
            else if (!_unmarkedFields.Contains(label))
                _unmarkedFields.Add(label);
        }

        /// <summary>
        /// Експорт
        /// </summary>
        public void Export(ExportSettings settings, DataExchangeSet exportData)
        {
            // An empty data set only shows an error dialog: nothing is printed and no exception is
            // thrown.
            if (exportData.Contents.Rows.Count == 0)
            {
                MessageError.ShowDialog(Translator.GetString("There is no appropriate data to export."));
                return;
            }

            DisplayLicenseLimitationWarning();

            try
            {
                _progressDialog = new MessageProgress(Translator.GetString("Export"),null,null,false);
                _progressDialog.Show();
                // A cash receipt printer controller is tried first and gets a non-fiscal receipt.
                // Otherwise a kitchen printer controller gets free text and a paper cut. A printer
                // that is neither prints nothing.
                BusinessDomain.DeviceManager.TryReceiptPrinterCommand(error =>
                                                                      {
                                                                          var deviceManager = BusinessDomain.DeviceManager;
                                                                          var cashReceiptPrinterController = deviceManager.CustomerOrderPrinter as ICashReceiptPrinterController;
                                                                          if (cashReceiptPrinterController != null)
                                                                          {
                                                                              OpenNonFiscalReceipt(deviceManager, cashReceiptPrinterController, exportData);
                                                                              return;
                                                                          }

                                                                          var kitchenPrinterController = deviceManager.CustomerOrderPrinter as IKitchenPrinterController;
                                                                          if (kitchenPrinterController != null)
                                                                              PrintFlatReceipt(deviceManager, kitchenPrinterController, exportData);
                                                                      },false,true);
            }
            finally
            {
                // The dialog is disposed even when printing throws.
                _progressDialog.Dispose();
                _progressDialog = null;
            }

            // Raised after the limited rows have already been printed, so the caller gets both a
            // partial receipt and the exception.
            if(_doesExportExceedLicenseLimitations)
                throw new LicenseLimitationException(string.Format(Translator.GetString("An attempt to export records in excess of the limitations of the unregistered version of the {0}.\nPlease purchase the application to export the entire list."),DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
        }

        private void ShowProgress(double progress)
        {
            // The progress value is set through ComponentHelper.Invoke rather than directly,
            // because the printing loops inside the printer command call this method.
            ComponentHelper.Invoke(() =>
                                       {
                                           _progressDialog.Progress = progress;
                                       },true,false);
        }

        private KeyValuePair<string, string>[] GetNoFiscalTextRows(DataExchangeSet exportData)
        {
            // Despite its name, indexesToSkip collects the indexes of headers that are not in
            // _unmarkedFields, which are the checked columns, and those are the ones printed. For
            // example, with headers Name, Qty and Price and Qty unchecked, the list is [0, 2].
            var fieldHeaders = exportData.GetStringHeaderValues().ToArray();
            var indexesToSkip = new List<int>();
            for (int i = 0; i < fieldHeaders.Length; i++)
            {
                if (_unmarkedFields.All(j => fieldHeaders[i] != j))
                    indexesToSkip.Add(i);
            }

            int rowIndex = 0;
            _doesExportExceedLicenseLimitations = false;
            var rows = new List<KeyValuePair<string, string>>();
            int count = exportData.Contents.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                // Without a valid license only 10 data rows are built. A missing current consumer
                // also counts as unlicensed, because the null-conditional yields null, which is
                // not Valid. At i = 10 rowIndex is already 10, so the flag is set and the loop
                // stops, which also drops a footer row beyond that point.
                if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid && rowIndex >= 10)
                {
                    _doesExportExceedLicenseLimitations = true;
                    break;
                }

                var values = exportData.GetStringRowValues(exportData.Contents.Rows[i]).ToList();
                bool doesEmptyRowToBePrinted = false;
                // When the set has a footer, its last row is the footer. A "Footer:" title and a
                // separator come first, and blank footer values are left out.
                if (exportData.HasFooter && i == count - 1)
                {
                    rows.Add(new KeyValuePair<string, string>(Translator.GetString("Footer:"), string.Empty));
                    rows.Add(new KeyValuePair<string, string>("-","-"));
                    doesEmptyRowToBePrinted = true;
                }
                // Columns print in header order, one pair per value. The header becomes the key
                // and gets a trailing colon if it lacks one.
                foreach (int index in indexesToSkip)
                {
                    string value = values[index];
                    if(doesEmptyRowToBePrinted && string.IsNullOrWhiteSpace(value))
                        continue;
                    var header = fieldHeaders[index];
                    if(!header.EndsWith(":"))
                        header = header + ":";
                    rows.Add(new KeyValuePair<string, string>(header, value));
                }
                // A "-" pair after every data row tells GetRow to print a separator line.
                rows.Add(new KeyValuePair<string, string>("-","-"));
                rowIndex++;
            }
            return rows.ToArray();
        }

        /// <summary>
        /// Prints the rows on a non-fiscal receipt of the cash receipt printer, a line each on the
        /// printer's non-fiscal line width.
        /// </summary>
        private void OpenNonFiscalReceipt(DeviceManager deviceManager, ICashReceiptPrinterController printer, DataExchangeSet exportData)
        {
            KeyValuePair<string, string>[] rows = GetNoFiscalTextRows(exportData);
            printer.OpenNonFiscal(false);
            for (int i = 0; i < rows.Length; i++)
            {
                printer.PrintTextNonFiscal(GetRow(rows[i].Key, rows[i].Value, printer.NonFiscalTextCharsPerLine));
                // The progress runs from 100/n up to 100 over n lines; for 4 lines it reads 25,
                // 50, 75 and 100. rows.Length is at least 1 inside the loop, so the division is
                // never by zero.
                ShowProgress(100.0 * (i + 1) / rows.Length);
            }
            printer.CloseNonFiscal();
        }

        /// <summary>Prints the rows as free text on the order printer, a line each on its line width, and cuts the paper.</summary>
        private void PrintFlatReceipt(DeviceManager deviceManager, IKitchenPrinterController printer, DataExchangeSet exportData)
        {
            // Unlike the cash printer path there is no open/close pair; the paper cut ends the
            // receipt.
            KeyValuePair<string, string>[] rows = GetNoFiscalTextRows(exportData);
            for (int i = 0; i < rows.Length; i++)
            {
                printer.PrintFreeText(GetRow(rows[i].Key, rows[i].Value, printer.TextCharsPerLine));
                ShowProgress(100.0 * (i + 1) / rows.Length);
            }
            printer.PaperCut();
        }

        /// <summary>
        /// Builds one printed line: the header on the left and the value right-aligned in the
        /// remaining width. The value is cut when it is too long.
        /// </summary>
        private static string GetRow(string header, string value, int totalLength)
        {
            // A separator pair becomes "-" aligned left across the whole line width by
            // DriverBase.GetAlignedString; its value is ignored.
            if (header == "-")
                return DriverBase.GetAlignedString("-", totalLength, DriverBase.TextAlign.Left);
            // With totalLength 20 and header "Total:" (6 chars), 14 chars remain. "12.50" is
            // padded on the left to 14 chars, giving a 20-char line, while a 16-char value keeps
            // only its first 14 chars.
            var remainingTextChars = totalLength - header.Length;
            // A header wider than the line leaves no room, so the value is cut to an empty string
            // and the header alone is returned, longer than the line.
            if (remainingTextChars < 0)
                remainingTextChars = 0;
            value = value.Length > remainingTextChars
                        ? value.Substring(0, remainingTextChars)
                        : value.PadLeft(remainingTextChars);
            return header + value;
        }
    }
}
