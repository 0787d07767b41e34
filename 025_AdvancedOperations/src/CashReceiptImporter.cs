/*
 * Watches a configured folder on a background thread for receipt XML files, turns each accepted
 * file into a Sale with details and payments, and prints it through the receipt printer in a
 * silent finalize operation. StartWatcher first takes an exclusive lock file in the temp folder,
 * so only one process watches, and then starts the worker. StopWatcher releases the lock and
 * signals and joins the worker, so the two calls go in pairs. Every second the worker hands each
 * *.xml file to ProcessFile, which deletes a file once HandleFile reports success and otherwise
 * remembers its write time. WriteConfigFile separately checks folders and VAT mappings and writes
 * a config file built from an embedded template.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Utils;
using Warehouse.Presentation.Dialogs;
using static Warehouse.Business.BusinessDomain;

internal static class CashReceiptImporter
{
    /// <summary>
    /// Lowest receipt version HandleFile accepts. WriteConfigFile also writes it into the template
    /// as the ---VERSION--- value, so both sides use the same number.
    /// </summary>
    private static readonly Version MinimumSoftwareVersion = new Version(18, 8, 9, 1);
 
    /// <summary>
    /// Held open with FileShare.None while the watcher runs. Another process that tries to open the
    /// same lock file fails and does not start its own worker.
    /// </summary>
    private static FileStream _stream;
    private static Thread _thread;
    /// <summary>
    /// Starts unset. StopWatcher sets it, which ends the worker's one-second wait and also its
    /// loop.
    /// </summary>
    private static readonly ManualResetEvent ThreadSignal = new ManualResetEvent(false);
    /// <summary>
    /// Maps a file path to the LastWriteTime the file had when HandleFile last declined it. Only
    /// the worker thread reads or changes it, through ProcessFile.
    /// </summary>
    private static readonly Dictionary<string, DateTime> FilesModificationCache = new Dictionary<string, DateTime>();

    public static void StartWatcher(bool force)
    {
        // A worker that is running, or that ended on its own without StopWatcher, blocks a
        // restart.
        if (_thread != null)
            return;

        if (!WorkflowManager.AllowCashReceiptWithoutSale)
            return;

        // Unless the caller forces it, an active payment processor keeps the watcher off.
        if (!force && PaymentProcessorProvider.GetCurrent().IsActive())
            return;

        // The lock file path is the temp folder plus ProductName plus ".LOCK", so every instance
        // of the product competes for the same file.
        var file = Path.Combine(Path.GetTempPath(), DataHelper.ProductName + ".LOCK");
        try
        {
            // OpenOrCreate with FileShare.None makes the open handle the lock, not the file's
            // existence. A file left over from an earlier run therefore does not block a start.
            _stream = File.Open(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (Exception)
        {
            // The lock is held elsewhere or cannot be opened, so no worker is started.
            _stream = null;
            return;
        }

        // Resetting before the start means a Set left by an earlier StopWatcher cannot end the new
        // worker after its first pass.
        ThreadSignal.Reset();
        _thread = new Thread(Work);
        _thread.Start();
    }

    public static void StopWatcher()
    {
        if (_stream != null)
        {
            // Closing the stream releases the lock so another process may take over.
            _stream.Close();
            _stream = null;
        }

        if (_thread != null)
        {
            ThreadSignal.Set();
            // Join waits for the current pass over the folder to finish, including any printer
            // command already under way.
            _thread.Join();
            _thread = null;
        }
    }

    private static void Work()
    {
        // The configuration object is read once, but its CashReceiptsFolder property is read again
        // on each pass.
        var addin = HotelLinkConfiguration.Addin;
        do
        {
            if (!Directory.Exists(addin.CashReceiptsFolder))
            {
                ErrorHandling.LogError
                (
                    "Looking folder '" +
                    addin.CashReceiptsFolder +
                    "' to process fiscal receipts, but this folder doesn't exist. Please correct configuration settings!",
                    ErrorSeverity.Error
                );
                // A missing folder turns the feature off in the saved settings and ends the
                // thread. _thread is still non-null afterwards, so StartWatcher does nothing until
                // StopWatcher has run.
                // The setting is stored as it is set.
                addin.PrintCashReceiptsEnabled = false;
                break;
            }

            // Files are handled one at a time on this thread, in the order GetFiles returns them.
            foreach (var file in Directory.GetFiles(addin.CashReceiptsFolder, "*.xml"))
                ProcessFile(file);
        } while (!ThreadSignal.WaitOne(1000));
    }

    private static void ProcessFile(string file)
    {
        // A cached file is skipped while its write time still matches the value saved when it was
        // declined. For example, a file declined and left unchanged is skipped on every later
        // pass. Once it is rewritten, the entry is dropped and HandleFile runs again.
        if (FilesModificationCache.TryGetValue(file, out var previousModificationDate))
        {
            var fileInfo = new FileInfo(file);
            var fileModificationDate = fileInfo.LastWriteTime;
            if (fileModificationDate == previousModificationDate)
                return;

            FilesModificationCache.Remove(file);
        }

        // True means the receipt was consumed: printed, or rejected for lacking details, payments
        // or a printable payment type. The file is then deleted. False keeps the file and caches
        // its write time.
        var fileHandled = HandleFile(file);
        if (!fileHandled)
        {
            var fileInfo = new FileInfo(file);
            FilesModificationCache[file] = fileInfo.LastWriteTime;
            return;
        }

        try
        {
            // A failed delete is only logged. No cache entry is added in that case, so the file
            // goes to HandleFile again on the next pass.
            File.Delete(file);
        }
        catch (Exception e)
        {
            ErrorHandling.LogException(e, null, ErrorSeverity.Error);
        }
    }

    private static bool HandleFile(string file)
    {
        // Without a valid secondary license status, every file is declined and cached until it
        // changes.
        if (LicenseStatusConsumer.GetInstance().GetSecondaryStatus() != LicenseConsumerStatus.Valid)
            return false;


        var name = Path.GetFileName(file);
        // The pattern is case-sensitive and needs "receipt" somewhere before a final ".xml"; "_*"
        // also allows no underscore. So "room12_receipt_5.xml" and "receipt.xml" match, while
        // "Receipt.xml" and "bill.xml" do not.
        if (name == null || !Regex.IsMatch(name, @"^.*receipt_*.*\.xml$"))
            return false;

        XDocument document;
        try
        {
            // The file is decoded with code page 1251 (Windows-1251). A read or XML parse error is
            // logged and the file is declined.
            document = XDocument.Parse(File.ReadAllText(file, Encoding.GetEncoding(1251)));
        }
        catch (Exception e)
        {
            ErrorHandling.LogException(e, null, ErrorSeverity.Error);
            return false;
        }

        // The root element must be fiscal_receipt and carry version and total attributes. If one
        // is missing, the problem is logged and the file is declined.
        var root = document.Element("fiscal_receipt");
        if (root == null)
        {
            ErrorHandling.LogError("Looking file '" + file + "', but it doesn't have REQUEST tag. Maybe file is corrupted or from different operation system!",
                ErrorSeverity.Error);
            return false;
        }

        var attr = root.Attribute("version");
        if (attr == null)
        {
            ErrorHandling.LogError("Looking file '" + file + "', but it doesn't have MINVER parameter. Maybe file is corrupted or from different operation system!",
                ErrorSeverity.Error);
            return false;
        }

        // Only receipts whose version attribute is at least MinimumSoftwareVersion are processed.
        // Any other value leaves the file in place and cached.
        if (!Version.TryParse(attr.Value, out var receiptVersion) || receiptVersion < MinimumSoftwareVersion)
            return false;

        // The text of total is stored as PartnerName2 as it stands. It is neither parsed nor
        // compared with the item sums.
        attr = root.Attribute("total");
        if (attr == null)
        {
            ErrorHandling.LogError("Looking file '" + file + "', but it doesn't have TOTAL parameter. Maybe file is corrupted or from different operation system!",
                ErrorSeverity.Error);
            return false;
        }

        // Both maps are built again for each file. VAT lookups use the raw attribute text, while
        // payment lookups use lower-cased keys.
        var vatGroups = HotelLinkConfiguration.Addin.BuildVatGroupMap();
        var paymentTypes = HotelLinkConfiguration.Addin.BuildPaymentTypeMap();

        var cashReceiptSale = new Sale
        {
            PartnerName2 = attr.Value,
        };

        // An item is skipped without a log when name, price, quantity or type is missing, or when
        // price or quantity does not parse in the invariant culture. For example, price="12.50"
        // parses to 12.5.
        foreach (var child in root.Elements("item"))
        {
            attr = child.Attribute("name");
            if (attr == null)
                continue;
            var itemName = attr.Value;

            attr = child.Attribute("price");
            if (attr == null)
                continue;
            if (!double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var itemPrice))
                continue;

            attr = child.Attribute("quantity");
            if (attr == null)
                continue;
            if (!double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var itemQuantity))
                continue;

            attr = child.Attribute("type");
            if (attr == null)
                continue;

            // type="payment" becomes a payment. Any other type value becomes a sale detail.
            if (attr.Value == "payment")
            {
                attr = child.Attribute("label");
                if (attr == null)
                    continue;

                // The payment type is matched by the item name first, then by the label. If both
                // are unmapped, the whole file is declined. The warning dialog appears only when a
                // saved user is logged in.
                if (!paymentTypes.TryGetValue(itemName.ToLowerInvariant(), out var paymentType))
                {
                    if (!paymentTypes.TryGetValue(attr.Value.ToLowerInvariant(), out paymentType))
                    {
                        if (LoggedInUser.IsSaved)
                        {
                            MessageError.ShowDialog(
                                string.Format(Translator.GetString("Не е съпоставен начинът на плащане, зададен от хотелски софтуер '{0}'. Моля, добавете такъв и го съпоставете правилно!"), attr.Value),
                                ErrorSeverity.Warning,
                                null,
                                MessageButtons.Ok);
                        }

                        return false;
                    }
                }

                // The payment's Quantity carries the item price as the paid amount. The parsed
                // quantity attribute is not used for payments.
                cashReceiptSale.Payments.Add(new Payment {Quantity = itemPrice, TypeId = (int) paymentType});
            }
            else
            {
                attr = child.Attribute("vatGroup");
                if (attr == null)
                    continue;

                // An unmapped VAT group declines the whole file, even after earlier items were
                // collected. The file is then cached and tried again only after it changes.
                if (!vatGroups.TryGetValue(attr.Value, out var vatGroup))
                {
                    if (LoggedInUser.IsSaved)
                    {
                        MessageError.ShowDialog(
                            string.Format(Translator.GetString("Не е съпоставена данъчната група, зададена от хотелски софтуер '{0}'. Моля, добавете такава и я съпоставете правилно!"), attr.Value),
                            ErrorSeverity.Warning,
                            null,
                            MessageButtons.Ok);
                    }

                    return false;
                }

                // Every detail uses ItemId 1 with the name taken from the file, so lines are not
                // tied to stored items.
                var detail = new SaleDetail
                {
                    ItemId = 1,
                    ItemName = itemName,
                    Quantity = itemQuantity,
                    OriginalPriceOut = itemPrice,
                    VatGroup = vatGroup
                };

                cashReceiptSale.Details.Add(detail);
            }
        }

        // Returning true here gets the file deleted instead of cached, so incomplete receipts are
        // not retried.
        if (cashReceiptSale.Details.Count == 0 || cashReceiptSale.Payments.Count == 0)
        {
            ErrorHandling.LogError(
                "Файлът '" +
                "' не съдържа достатъчно данни, за да бъде извършена касова операция. Броят открити детайли е " +
                cashReceiptSale.Details.Count +
                ", а броят за начини на плащане е " +
                cashReceiptSale.Payments.Count +
                ". Проверете настройките на софтуера за хотели!",
                ErrorSeverity.Error);
            return true;
        }

        var allowedPaymentTypes = HotelLinkConfiguration.Addin.GetPrintablePaymentTypes();
        // The file is rejected only when none of its payments is printable; one printable payment
        // is enough to go on. The true result likewise deletes the file.
        if (cashReceiptSale.Payments.All(o => !allowedPaymentTypes.Contains((BasePaymentType)o.TypeId)))
        {
            ErrorHandling.LogError(
                "Прочетени са най-малко едно плащане от '" +
                "', но типот на плащане " +
                string.Join(", ", cashReceiptSale.Payments.Select(o => o.Type.Name + " '" + o.Quantity)) +
                ". Проверете настройките на софтуера за хотели!",
                ErrorSeverity.Error);
            return true;
        }

        // The callback finalizes the sale with SaveAndPrint in silent mode. The bool result
        // decides deletion: false leaves the file cached until it changes.
        var printed = BusinessDomain.DeviceManager.TryReceiptPrinterCommand
        (recResponse => BusinessDomain.DeviceManager.FinalizeOperation(new FinalizeOperationOptions
            {
                CashReceiptSale = cashReceiptSale,
                FinalPayments = cashReceiptSale.Payments,
                Action = FinalizeAction.SaveAndPrint,
                SilentMode = true
            })
            , false, true, MessageButtons.All);

        // A feedback event is tracked only for receipts that were printed.
        if (printed)
            BusinessDomain.FeedbackProvider.TrackEvent(TrackingConstants.EventCategory, "FiscalCashReceipts", null);

        return printed;
    }

    /// <summary>
    /// Checks the settings in order, showing a warning dialog and returning false at the first
    /// problem. It returns true only after the config file has been written.
    /// </summary>
    public static bool WriteConfigFile()
    {
        var addin = HotelLinkConfiguration.Addin;
        var cashReceiptsFolder = addin.CashReceiptsFolder;
        if (string.IsNullOrWhiteSpace(cashReceiptsFolder) || !Directory.Exists(cashReceiptsFolder))
        {
            MessageError.ShowDialog(Translator.GetString("Не сте задали правилна фирмена папка за отпечатване на реални касови бонове или фирменият е недостъпна. Моля, корегирайте тази информация!"), ErrorSeverity.Warning, null, MessageButtons.Ok);
            return false;
        }

        var cardXSoftwareFolder = addin.HotelSoftwareBaseFolder;
        // The base folder must exist and also contain the www subfolder chain ending in bin, where
        // the file is written.
        if (string.IsNullOrWhiteSpace(cardXSoftwareFolder) || !Directory.Exists(cardXSoftwareFolder) || !Directory.Exists(Path.Combine(cardXSoftwareFolder, "www", "cardXonline", "bin")))
        {
            MessageError.ShowDialog(Translator.GetString("Указали сте невалиден адрес към инсталационната папка на хотелския софтуер или инсталацията е провалена. Моля, повторете инсталационните стъпки коректно!"), ErrorSeverity.Warning, null, MessageButtons.Ok);
            return false;
        }

        // For each of the groups A to D that has a mapping set, a VAT group with that code must
        // exist in the cache. Unmapped groups are not checked.
        if (!string.IsNullOrWhiteSpace(addin.VATGroupAMapping))
        {
            var test = VATGroup.Cache.GetByCode("A", OperationType.Any);
            if (test == null)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("Добавили сте съпоставяне '{0}' в хотелския софтуер, но тази данъчна група не е създадена или дезактивирана в {1}. Моля, проверете тази информация!"), "A", DataHelper.ProductName), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return false;
            }
        }

        if (!string.IsNullOrWhiteSpace(addin.VATGroupBMapping))
        {
            var test = VATGroup.Cache.GetByCode("B", OperationType.Any);
            if (test == null)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("Добавили сте съпоставяне '{0}' в хотелския софтуер, но тази данъчна група не е създадена или дезактивирана в {1}. Моля, проверете тази информация!"), "B", DataHelper.ProductName), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return false;
            }
        }

        if (!string.IsNullOrWhiteSpace(addin.VATGroupCMapping))
        {
            var test = VATGroup.Cache.GetByCode("C", OperationType.Any);
            if (test == null)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("Добавили сте съпоставяне '{0}' в хотелския софтуер, но тази данъчна група не е създадена или дезактивирана в {1}. Моля, проверете тази информация!"), "C", DataHelper.ProductName), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return false;
            }
        }

        if (!string.IsNullOrWhiteSpace(addin.VATGroupDMapping))
        {
            var test = VATGroup.Cache.GetByCode("D", OperationType.Any);
            if (test == null)
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("Добавили сте съпоставяне '{0}' в хотелския софтуер, но тази данъчна група не е създадена или дезактивирана в {1}. Моля, проверете тази информация!"), "D", DataHelper.ProductName), ErrorSeverity.Warning, null, MessageButtons.Ok);
                return false;
            }
        }

        var addinFolder = Path.Combine(cardXSoftwareFolder, "www", "cardXonline", "bin");
        string fileData;
        var addinFile = Path.Combine(addinFolder, "warehouse.cfg");
        // The template is an embedded resource named after this class's namespace plus
        // ".warehouse.cfg". If it is missing, the method returns false without a dialog.
        var resourceStream = typeof(CashReceiptImporter).Assembly.GetManifestResourceStream(typeof(CashReceiptImporter).Namespace + ".warehouse.cfg");
        if (resourceStream == null)
            return false;
        using (var streamReader = new StreamReader(resourceStream))
            fileData = streamReader.ReadToEnd();

        fileData = fileData.Replace("---HW_FULLPATH---", Assembly.GetEntryAssembly().Location);
        fileData = fileData.Replace("---CASH_RECEIPTS_PATH---", cashReceiptsFolder);
        fileData = fileData.Replace("---VERSION---", Constants.TagStartCharacter + MinimumSoftwareVersion + Constants.TagEndCharacter);
        try
        {
            // WriteAllText replaces any existing warehouse.cfg. A failure is shown with its
            // exception, and the method returns false.
            File.WriteAllText(addinFile, fileData);
        }
        catch (Exception e)
        {
            MessageError.ShowDialog(string.Format(Translator.GetString("Не може да бъде създаден конфигурационен файл '{0}', който да обвърже хотелският софтуер с програмата и да докара автоматично всички транзакции от фронт-офиса. Моля, уверете се, че инсталационният софтуер е стартиран с правилните привилегии!"), addinFolder), ErrorSeverity.Warning, e, MessageButtons.Ok);
            return false;
        }

        return true;
    }
}
