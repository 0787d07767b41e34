using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.BarcodePrinter.Entities
{
    // Defines the settings required to print barcodes directly from the sale toolbox button without a preview
    public class QuickBarcodePrintSetup : XmlEntityBase<QuickBarcodePrintSetup>, IStrongEntity
    {
        // Defines the database category used for workstation-specific persistence
        public const string DATABASE_CATEGORY = "barcode_quick_print";

        // Defines the last retrieved workstation ID
        private static long? _lastDatabaseWorkstationId;
        // Defines the global entity cache used to minimize repeated database retrievals
        private static QuickBarcodePrintSetup[] _entityCache;
        // Defines the cache expiration timestamp
        private static DateTime? _cacheRefreshAt;
        // Defines the debouncer used for lazy commits
        private static DebounceHelper _commitDebouncer;

        // Defines the name of the barcode label to use
        private string _labelName;
        // Defines the name of the sheet layout to use
        private string _sheetName;
        // Defines the name of the printer to send the job to
        private string _printerName;

        // Defines a single shared instance used for the entity operations
        private static readonly QuickBarcodePrintSetup _entity = new QuickBarcodePrintSetup();
        // Defines a thread-safe locking mechanism for modifying cache
        private static readonly object _cacheLock = new object();
        // Defines a thread-safe locking mechanism for strictly managing concurrent write requests
        private static readonly object _writeLock = new object();

        // Specifies validation error codes
        public enum ValidationCodes
        {
            SheetNameEmpty,
            LabelNameEmpty,
            PrinterNameEmpty,
            DuplicateSetupExists
        }

        // Initializes a new instance of the <see cref="QuickBarcodePrintSetup" /> class
        public QuickBarcodePrintSetup()
        {
        }

        // Defines the database category used for workstation-specific persistence
        protected override string DatabaseCategory => DATABASE_CATEGORY;

        // Indicates whether we should use a new entry for each workstation
        protected override bool WorkstationSpecific => true;

        // Gets the last retrieved workstation ID
        protected override long? LastDatabaseWorkstationId { get => _lastDatabaseWorkstationId; set => _lastDatabaseWorkstationId = value; }

        // Gets or sets the global entity cache
        protected override QuickBarcodePrintSetup[] EntityCache
        {
            get
            {
                // The cache is read through the base class helper under the same lock the setter
                // uses, so a refresh timestamp is never paired with a different array.
                lock (_cacheLock)
                    return GetEntityCache(_entityCache, _cacheRefreshAt);
            }

            set
            {
                lock (_cacheLock)
                {
                    // The array and its refresh time are replaced together under the lock; setting
                    // the cache always restarts the expiry window.
                    _entityCache = value;
                    _cacheRefreshAt = GetNextCacheRefresh();
                }
            }
        }

        // Gets the lock used for thread-safe write operations
        protected override object WriteLock => _writeLock;

        // Indicates whether to use lazy writing using a background thread
        protected override bool LazyCommit => true;

        // Gets or sets the debouncer used for lazy commits
        protected override DebounceHelper CommitDebouncer { get => _commitDebouncer; set => _commitDebouncer = value; }

        // Gets the display name combining the label, sheet and printer names
        [JsonIgnore]
        [XmlIgnore]
        public string Name
        {
            // Both validation and GetByName match on this combined text, so two setups with the
            // same label, sheet and printer produce the same name and count as duplicates.
            get => _labelName + " - " + _sheetName + " - " + _printerName;
        }

        // Gets or sets the name of the barcode label to use
        public string LabelName
        {
            get => _labelName;

            set
            {
                // Assigning an equal value raises no change notification.
                if (_labelName == value)
                    return;

                _labelName = value;
                OnPropertyChanged(nameof(LabelName));
            }
        }

        // Gets or sets the name of the sheet layout to use
        public string SheetName
        {
            get => _sheetName;

            set
            {
                if (_sheetName == value)
                    return;

                _sheetName = value;
                OnPropertyChanged(nameof(SheetName));
            }
        }

        // Gets or sets the name of the printer to send the job to
        public string PrinterName
        {
            get => _printerName;

            set
            {
                if (_printerName == value)
                    return;

                _printerName = value;
                OnPropertyChanged(nameof(PrinterName));
            }
        }

        // Commits the entity changes to database / file storage
        public override QuickBarcodePrintSetup CommitChanges()
        {
            try
            {
                // The write lock is taken here as well as inside the base commit, so the commit
                // and its log entry are written as one step with no other write between them.
                System.Threading.Monitor.Enter(_writeLock);
                // This is read before the base commit, because an entity that is still unsaved has
                // a negative Id until the commit assigns one.
                var isNew = Id < 0;
                base.CommitChanges();
                // The log entry is written only when the base commit returns without throwing.
                ApplicationLogEntry.AddNew(isNew ? string.Format(Translator.GetString("A new barcode print setup was <strong>added</strong>: {0}."), Name) : string.Format(Translator.GetString("A barcode print setup was <strong>edited</strong>: {0}."), Name));
                return this;
            }
            finally
            {
                System.Threading.Monitor.Exit(_writeLock);
            }
        }

        // Deletes this entity from database / file storage
        public void Delete()
        {
            Delete(Id);
        }

        // Deletes the entity from database / file storage with the specified ID
        public static void Delete(long id)
        {
            // Zero and negative IDs belong to entities that were never stored, so they are
            // ignored.
            if (id > 0L)
                _entity.DeleteEntity(id);
        }

        // Gets all entities stored
        public static IEnumerable<QuickBarcodePrintSetup> GetAll()
        {
            return _entity.GetAllEntities();
        }

        // Gets a saved job entity by the ID
        public static QuickBarcodePrintSetup GetById(long id)
        {
            // The true argument is passed to the base lookup here as it is in GetByName; GetAll
            // calls it without it.
            return _entity.GetAllEntities(true).FirstOrDefault(o => o.Id == id);
        }

        // Gets a saved job entity by the name
        public static QuickBarcodePrintSetup GetByName(string name)
        {
            // The match is an exact, case-sensitive comparison against the combined label, sheet
            // and printer name.
            return _entity.GetAllEntities(true).FirstOrDefault(o => o.Name == name);
        }

        // Flushes the global cache
        public static void Flush()
        {
            _entity.FlushCache();
        }

        // Validates a specified object for correctness
        // Callback to invoke upon validation errors
        public bool Validate(ValidateCallback callback, StateHolder state)
        {
            if (callback is null)
                throw new ArgumentNullException(nameof(callback));

            // The checks stop at the first failure in this order: sheet, then label, then printer,
            // so the callback receives at most one empty-field error.
            if (string.IsNullOrWhiteSpace(_sheetName))
            {
                Invoke((int)ValidationCodes.SheetNameEmpty, Translator.GetString("Please select a sheet template name."));
                return false;
            }

            if (string.IsNullOrWhiteSpace(_labelName))
            {
                Invoke((int)ValidationCodes.LabelNameEmpty, Translator.GetString("Please select a barcode label name."));
                return false;
            }

            if (string.IsNullOrWhiteSpace(_printerName))
            {
                Invoke((int)ValidationCodes.PrinterNameEmpty, Translator.GetString("Please select a printer name."));
                return false;
            }

            // A match with the same Id is this setup itself, for example when an existing entry is
            // edited, so it is not reported.
            var duplicate = GetByName(Name);
            // A duplicate has medium severity, and the callback decides the result: if it returns
            // true, validation passes despite the duplicate.
            if (duplicate is not null && duplicate.Id != Id && !Invoke((int)ValidationCodes.DuplicateSetupExists, Translator.GetString("The specified setup already exists. Please specify the minimum parameters required to generate the expected quick barcode setup."), ErrorSeverity.Medium, duplicate))
                return false;

            return true;

            // Invokes the specified callback with the provided parameters
            bool Invoke(int validationCode, string error, ErrorSeverity errorSeverity = ErrorSeverity.High, object source = null)
            {
                return callback(new ValidationErrorArgs(error, errorSeverity, validationCode, state, source));
            }
        }

        // Prints a specific operation entity
        public void Print(Sale operation)
        {
            // The print document is disposed when the method exits, after Run has sent the job.
            using var printer = new Component.Printing.GtkFormPrintDocument(new Component.Documenting.Form());
            // The job gets a factory that always returns the same print document, so every label
            // is added to this single document before it runs.
            var incorporator = new LabelPrintJob(() => printer, _sheetName, _labelName);
            incorporator.PrintSaleLabels(operation, _printerName);
            printer.Run(Gtk.PrintOperationAction.Print);
        }
    }
}
