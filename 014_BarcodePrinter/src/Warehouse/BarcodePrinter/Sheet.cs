/*
 * Describes one label-sheet layout (paper size, orientation, rows, columns, paddings and margins),
 * stores saved sheets through the XmlEntityBase machinery, and offers a built-in catalogue of
 * common commercial layouts. Saved sheets live in one XML file and share a static cache that
 * carries an expiry time, guarded by its own lock, with commits deferred through a shared
 * debouncer. Static helpers list the paper sizes of the barcode printer in millimetres, and the
 * name constructor fills an instance from a saved sheet of that name, or else from the predefined
 * one. GetLabelSize then divides the usable paper area into the grid of single labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Data;

namespace Warehouse.BarcodePrinter
{
    // Defines a sheet on which a number of barcode labels are printed
    public class Sheet : XmlEntityBase<Sheet>
    {

        // PERSISTENCE

        private static Sheet[] _entityCache;
        /// <summary>
        /// Time after which GetEntityCache no longer serves the cached array; it is reset every
        /// time the cache is assigned.
        /// </summary>
        private static DateTime? _cacheRefreshAt;
        private static DebounceHelper _commitDebouncer;
        private static readonly object _cacheLock = new object();
        private static readonly object _writeLock = new object();

        /// <summary>
        /// Saved sheets go to a single shared file under the common application data folder, so
        /// every user of the machine sees the same sheets.
        /// </summary>
        protected override string EntitiesFile => Path.Combine(StoragePaths.CommonAppDataFolder, "Warehouse.BarcodePrinter", "LabelSheets.xml");
        protected override Sheet[] EntityCache
        {
            get
            {
                // The cache array and its refresh time are read and written under the same lock,
                // so a reader never pairs a new array with an old expiry or the reverse.
                lock (_cacheLock)
                    return GetEntityCache(_entityCache, _cacheRefreshAt);
            }

            set
            {
                lock (_cacheLock)
                {
                    _entityCache = value;
                    _cacheRefreshAt = GetNextCacheRefresh();
                }
            }
        }
        protected override object WriteLock => _writeLock;
        protected override bool LazyCommit => true;
        protected override DebounceHelper CommitDebouncer
        {
            get => _commitDebouncer;
            set => _commitDebouncer = value;
        }
        /// <summary>
        /// Category and key passed to the base class to identify where sheet entries are kept.
        /// </summary>
        protected override string DatabaseCategory => "labels";
        protected override string DatabaseKey => "Sheets";

        // CONSTRUCTION

        private string _name;
        /// <summary>
        /// A new sheet starts as a 10 row by 5 column grid with no padding.
        /// </summary>
        private int _rows = 10;
        private int _columns = 5;
        private int _rowPadding;
        private int _columnPadding;
        /// <summary>
        /// The private field is what JSON reads and writes under the name PaperSize, while the
        /// public property is ignored, so JSON never runs the millimetre conversion in the getter.
        /// </summary>
        [JsonProperty("PaperSize")]
        private PaperSize _paperSize;
        private bool _paperSizeInMm;
        private PaperOrientation _pageOrientation;
        /// <summary>
        /// Default margins are zero in pixels, while the predefined catalogue uses millimetre
        /// margins from CreateMargins.
        /// </summary>
        private MarginsI _margins = new MarginsI(0, 0, 0, 0, UnitType.Pixels);
        /// <summary>
        /// Shared instance behind the static lookups; its empty name makes the constructor skip the
        /// lookup by name, so building it does not recurse into GetByName.
        /// </summary>
        private static readonly Sheet _entity = new Sheet(string.Empty, true);

        public Sheet() : this(string.Empty, false)
        {
        }
        public Sheet(bool paperSizeInMm) : this(string.Empty, paperSizeInMm)
        {
        }
        public Sheet(string lastSheet, bool paperSizeInMm)
        {
            _name = lastSheet;
            PaperSizeInMm = paperSizeInMm;
            // A saved sheet wins over a predefined one of the same name; when neither exists, the
            // instance keeps its defaults but still carries the given name.
            var predefinedLastUsed = !string.IsNullOrEmpty(_name) ? GetByName(_name) ?? GetPredefinedByName(_name) : null;
            if (predefinedLastUsed != null)
                CopyFrom(predefinedLastUsed);
        }

        // STATIC

        private static List<KeyValuePair<string, List<Sheet>>> _predefinedSheets;
        /// <summary>
        /// Printer for which the cached paper size list was built; passing a different printer
        /// rebuilds the list.
        /// </summary>
        private static string _lastBarcodePrinter;
        private static List<PaperSize> _paperSizes;

        // Gets a list of paper sizes
        public static List<PaperSize> GetPaperSizes(string barcodePrinter)
        {
            // An empty or blank printer name falls back to the barcode printer set in the add-in
            // configuration.
            if (string.IsNullOrWhiteSpace(barcodePrinter))
                barcodePrinter = BarcodePrinterConfig.Addin.BarcodePrinter;

            if (_paperSizes is null || barcodePrinter != _lastBarcodePrinter)
            {
                // The "Automatic" entry of 10 x 10 always comes first, so the list has at least
                // one item even when the printer query fails.
                _paperSizes = new List<PaperSize> { new PaperSize(Translator.GetString("Automatic"), 10, 10) };

                try
                {
                    // The printer name is applied only when that printer is installed; otherwise
                    // PrinterSettings keeps its default printer.
                    var printerFound = !string.IsNullOrWhiteSpace(barcodePrinter) && PrinterHelper.GetAllInstalledPrinters().Any(o => o == barcodePrinter);
                    var settings = new PrinterSettings();
                    if (printerFound)
                        settings.PrinterName = barcodePrinter;
                    // PrinterSettings reports sizes in hundredths of an inch, and multiplying by
                    // 0.254 and flooring gives whole millimetres: 827 x 1169 becomes 210 x 296.
                    // Entries with a zero side are dropped and the rest are sorted by name.
                    _paperSizes.AddRange(
                        settings.PaperSizes.Cast<PaperSize>()
                            .Where(o => o.Width != 0 && o.Height != 0)
                            .Select(o => new PaperSize(o.PaperName, (int)Math.Floor(o.Width * 0.254), (int)Math.Floor(o.Height * 0.254)))
                            .OrderBy(o => o.PaperName));
                }
                catch (Exception ex)
                {
                    // A failure is logged and the list keeps whatever was added before it, at
                    // least the "Automatic" entry.
                    ErrorHandling.LogException(ex);
                }

                // The printer is recorded even after a failure, so later calls for the same
                // printer return the same list without querying again.
                _lastBarcodePrinter = barcodePrinter;
            }

            return _paperSizes;
        }

        // Gets all paper rotations
        public static KeyValuePair<int, string>[] GetAllPaperRotations()
        {
            // A new array is built on every call, so the labels follow the current translation;
            // keys are the PaperOrientation values as integers.
            return new KeyValuePair<int, string>[]
            {
                new KeyValuePair<int, string>((int)PaperOrientation.Portrait, Translator.GetString("Portrait")),
                new KeyValuePair<int, string>((int)PaperOrientation.PortraitReversed, Translator.GetString("Portrait Reversed")),
                new KeyValuePair<int, string>((int)PaperOrientation.Landscape, Translator.GetString("Landscape")),
                new KeyValuePair<int, string>((int)PaperOrientation.LandscapeReversed, Translator.GetString("Landscape Reversed")),
            };
        }

        // PROPERTIES

        // Gets predefined barcode sheets typically used commercially
        public static List<KeyValuePair<string, List<Sheet>>> PredefinedSheets
        {
            get
            {
                // The catalogue is built on first use and then reused until Cleanup clears it.
                var output = _predefinedSheets;
                if (output is null)
                {
                    output = new List<KeyValuePair<string, List<Sheet>>>();

                    // Catalogue sheets use the millimetre constructor with no name, so building
                    // them does no lookup; the thermal paper names are translated and the first
                    // sheet's name is not.
                    output.Add(new KeyValuePair<string, List<Sheet>>(Translator.GetString("Miscellaneous"), new List<Sheet>
                    {
                        new Sheet(true) { _name = "A4 Sheet", _columns = 1, _rows = 1, PaperSize = new PaperSize("Automatic", 210, 297) },
                        new Sheet(true) { _name = Translator.GetString("Thermal Paper") + " (WxH) - 99 x 72mm", _columns = 1, _rows = 1, PaperSize = new PaperSize("Automatic", 72, 99), PageOrientation = PaperOrientation.LandscapeReversed },
                        new Sheet(true) { _name = Translator.GetString("Thermal Paper") + " (WxH) - 75 x 50mm", _columns = 1, _rows = 1, PaperSize = new PaperSize("Automatic", 75, 50) },
                        new Sheet(true) { _name = Translator.GetString("Thermal Paper") + " (WxH) - 70 x 38mm", _columns = 1, _rows = 1, PaperSize = new PaperSize("Automatic", 70, 38) },
                        new Sheet(true) { _name = Translator.GetString("Thermal Paper") + " (WxH) - 38 x 25mm", _columns = 1, _rows = 1, PaperSize = new PaperSize("Automatic", 38, 25) },
                    }));

                    // In this group only rows, columns and some margins are set, so these sheets
                    // take the default A4 size from the PaperSize getter on first read.
                    // CreateMargins passes each of its two numbers twice, in millimetres, and
                    // sheets without it keep zero pixel margins.
                    output.Add(new KeyValuePair<string, List<Sheet>>("A4 / A3", new List<Sheet>
                    {
                        new Sheet(true) { _name = "99.1 x 38.1mm (13L x 5R)", _columns = 5, _rows = 13, _margins = CreateMargins(10, 11) },
                        new Sheet(true) { _name = "97.0 x 33.9 mm (16L x 4R)", _columns = 4, _rows = 16, _margins = CreateMargins(8, 13) },
                        new Sheet(true) { _name = "97.0 x 42.3mm (16L x 4R)", _columns = 4, _rows = 16, _margins = CreateMargins(8, 22) },
                        new Sheet(true) { _name = "97.0 x 46.5mm (14L x 4R)", _columns = 4, _rows = 14 },
                        new Sheet(true) { _name = "97.0 x 67.7mm (10L x 4R)", _columns = 4, _rows = 10 },
                        new Sheet(true) { _name = "106.0 x 29.5mm (17L x 3R)", _columns = 3, _rows = 17, _margins = CreateMargins(0, 5) },
                        new Sheet(true) { _name = "99.1 x 38.1mm (11L x 3R)", _columns = 3, _rows = 11, _margins = CreateMargins(0, 9) },
                        new Sheet(true) { _name = "99.1 x 46.5mm (10L x 3R)", _columns = 3, _rows = 10 },
                        new Sheet(true) { _name = "99.1 x 54.9mm (9L x 3R)", _columns = 3, _rows = 9, _margins = CreateMargins(0, 5) },
                        new Sheet(true) { _name = "99.1 x 67.7mm (8L x 3R)", _columns = 3, _rows = 8, _margins = CreateMargins(0, 13) },
                        new Sheet(true) { _name = "99.1 x 72.5mm (8L x 3R)", _columns = 3, _rows = 8, _margins = CreateMargins(0, 8) },
                        new Sheet(true) { _name = "99.1 x 75.0mm (8L x 3R)", _columns = 3, _rows = 8, _margins = CreateMargins(0, 4) },
                        new Sheet(true) { _name = "99.1 x 84.6mm (8L x 3R)", _columns = 3, _rows = 8 },
                        new Sheet(true) { _name = "97.5 x 106.1mm (8L x 3R)", _columns = 3, _rows = 8, _margins = CreateMargins(8, 13) },
                        new Sheet(true) { _name = "106.0 x 61.0mm (7L x 3R)", _columns = 3, _rows = 7, _margins = CreateMargins(0, 5) },
                        new Sheet(true) { _name = "105.8 x 70.0mm (7L x 3R)", _columns = 3, _rows = 7 },
                        new Sheet(true) { _name = "105.8 x 99.1mm (5L x 3R)", _columns = 3, _rows = 5, _margins = CreateMargins(0, 21) },
                        new Sheet(true) { _name = "99.1 x 123.2mm (4L x 3R)", _columns = 3, _rows = 4, _margins = CreateMargins(0, 13) },
                        new Sheet(true) { _name = "99.1 x 38.1mm (8L x 2R)", _columns = 2, _rows = 8, _margins = CreateMargins(0, 13) },
                        new Sheet(true) { _name = "105.3 x 42.3mm (8L x 2R)", _columns = 2, _rows = 8, _margins = CreateMargins(0, 8) },
                        new Sheet(true) { _name = "99.1 x 48.3mm (8L x 2R)", _columns = 2, _rows = 8 },
                        new Sheet(true) { _name = "105.3 x 62.1mm (7L x 2R)", _columns = 2, _rows = 7, _margins = CreateMargins(0, 5) },
                        new Sheet(true) { _name = "99.1 x 67.7mm (7L x 2R)", _columns = 2, _rows = 7 },
                        new Sheet(true) { _name = "99.1 x 88.9mm (6L x 2R)", _columns = 2, _rows = 6, _margins = CreateMargins(0, 4) },
                        new Sheet(true) { _name = "97.8 x 105.0mm (6L x 2R)", _columns = 2, _rows = 6, _margins = CreateMargins(8, 22) },
                        new Sheet(true) { _name = "106.7 x 101.6mm (5L x 2R)", _columns = 2, _rows = 5, _margins = CreateMargins(0, 6) },
                        new Sheet(true) { _name = "105.3 x 123.0mm (4L x 2R)", _columns = 2, _rows = 4, _margins = CreateMargins(0, 8) },
                        new Sheet(true) { _name = "105.3 x 149.0mm (4L x 2R)", _columns = 2, _rows = 4 },
                        new Sheet(true) { _name = "96.5 x 151.5mm (4L x 2R)", _columns = 2, _rows = 4, _margins = CreateMargins(8, 13) },
                        new Sheet(true) { _name = "97.0 x 286.0mm (2L x 2R)", _columns = 2, _rows = 2 },
                        new Sheet(true) { _name = "177.8 x 139.7mm (7L x 1R)", _columns = 1, _rows = 7, _margins = CreateMargins(9, 15) },
                        new Sheet(true) { _name = "139.7 x 266.7mm (4L x 1R)", _columns = 1, _rows = 4, _margins = CreateMargins(9, 26) },
                        new Sheet(true) { _name = "195.1 x 143.5mm (2L x 1R)", _columns = 1, _rows = 2 },
                        new Sheet(true) { _name = "199.6 x 289.2mm (1L x 1R)", _columns = 1, _rows = 1 },
                        new Sheet(true) { _name = "209.6 x 297.0mm (1L x 1R)", _columns = 1, _rows = 1 },
                    }));

                    _predefinedSheets = output;
                }

                return output;
            }
        }

        // Gets or sets the name of the paper size
        public string Name { get => _name; set => _name = value; }
        // Gets or sets the Paper Size of the sheet
        [JsonIgnore]
        public PaperSize PaperSize
        {
            get
            {
                // The default is the printer's A4 size, or a 210 x 297 A4 size when the printer
                // does not offer one.
                _paperSize ??= (GetPaperSizes(null).FirstOrDefault(o => o.PaperName == "A4") ?? new PaperSize("A4", 210, 297));
                // When the size is not yet marked as millimetres, the getter scales it by 0.254
                // once and sets the flag, so a stored 827 x 1169 becomes 210 x 296. The flag keeps
                // later reads from scaling again, and the change is made on the stored object
                // itself.
                if (!PaperSizeInMm)
                {
                    _paperSize.Width = (int)(_paperSize.Width * 0.254);
                    _paperSize.Height = (int)(_paperSize.Height * 0.254);
                    PaperSizeInMm = true;
                }

                return _paperSize;
            }

            set
            {
                // The change test raises each side to at least 10, so a 5 x 20 value compares as
                // 10 x 20. The stored object is the value passed in, with its own sides as given,
                // and PaperSizeInMm is left untouched.
                var width = Math.Max(value.Width, 10);
                var height = Math.Max(value.Height, 10);
                if (_paperSize is null || _paperSize.Width != width || _paperSize.Height != height)
                {
                    _paperSize = value;
                    OnPropertyChanged(nameof(PaperSize));
                }
            }
        }
        // Gets or sets the value that indicates whether the PaperSize is in millimetres or inches
        public bool PaperSizeInMm { get => _paperSizeInMm; set => _paperSizeInMm = value; }
        // Denotes the page orientation
        public PaperOrientation PageOrientation { get => _pageOrientation; set { if (_pageOrientation == value) return; _pageOrientation = value; OnPropertyChanged(nameof(PageOrientation)); } }
        // Gets or sets the number of rows in the sheet
        public int Rows
        {
            // Rows and Columns are divisors in GetLabelSize, so zero in either makes that integer
            // division throw DivideByZeroException.
            get => _rows;
            set
            {
                if (_rows != value)
                {
                    _rows = value;
                    OnPropertyChanged(nameof(Rows));
                }
            }
        }

        // Gets or sets the number of columns in the sheet
        public int Columns
        {
            get => _columns;
            set
            {
                if (_columns != value)
                {
                    _columns = value;
                    OnPropertyChanged(nameof(Columns));
                }
            }
        }

        // Gets or sets the amount of padding between stickers (AKA space before the next row assuming a uniform height) in a major dimension (in pixels)
        public int RowPadding { get => _rowPadding; set { if (_rowPadding != value) { _rowPadding = value; OnPropertyChanged(nameof(RowPadding)); } } }
        // Gets or sets the amount of padding between stickers (AKA space before the next column assuming a uniform width) in a minor dimension (in pixels)
        public int ColumnPadding { get => _columnPadding; set { if (_columnPadding != value) { _columnPadding = value; OnPropertyChanged(nameof(ColumnPadding)); } } }

        // Gets or sets the containing margin (in mm)
        public MarginsI Margins { get => _margins; set { if (_margins != value) { _margins = value; OnPropertyChanged(nameof(Margins)); } } }

        // METHODS

        // Copies all of the sheet's parameters to the current instance
        // Sheet to copy from
        public void CopyFrom(Sheet sheet)
        {
            // This is the overloaded ==, which compares layout fields but not the name or
            // orientation. A sheet with an equal layout therefore copies nothing, not even its
            // name.
            if (this == sheet)
                return;

            _name = sheet._name;
            // Reading sheet.PaperSize first converts the source to millimetres and sets its flag,
            // so the flag copied below matches this new, unshared PaperSize; RawKind is not
            // carried over.
            _paperSize = new PaperSize(sheet.PaperSize.PaperName, sheet.PaperSize.Width, sheet.PaperSize.Height);
            _pageOrientation = sheet._pageOrientation;
            _rows = sheet._rows;
            _columns = sheet._columns;
            _rowPadding = sheet._rowPadding;
            _columnPadding = sheet._columnPadding;
            // Margins are copied value by value into this instance's own margins object rather
            // than taking the source's object.
            _margins.Top = sheet._margins.Top;
            _margins.Bottom = sheet._margins.Bottom;
            _margins.Left = sheet._margins.Left;
            _margins.Right = sheet._margins.Right;
            _margins.UnitType = sheet._margins.UnitType;

            PaperSizeInMm = sheet.PaperSizeInMm;
            // The empty property name is the usual INotifyPropertyChanged way of saying that every
            // property may have changed.
            OnPropertyChanged(string.Empty);
        }

        // Cleans all cache
        public static void Cleanup()
        {
            // Only the predefined catalogue is dropped and then rebuilt with the current
            // translations on next access; the paper size list and the saved sheet cache stay.
            _predefinedSheets = null;
        }

        // Gets all saved sheet entities
        public static IEnumerable<Sheet> GetAll()
        {
            return _entity.GetAllEntities();
        }

        // Deletes the entity from database / file storage
        public void Delete()
        {
            // Removal goes through the shared instance using this sheet's Id.
            _entity.DeleteEntity(Id);
        }
        public override Sheet CommitChanges()
        {
            // The storage folder may not exist yet, so it is created before the base class writes
            // the file.
            Directory.CreateDirectory(Path.GetDirectoryName(EntitiesFile));
            // Any saved sheet with the same name is deleted first, so committing replaces it and
            // saved names stay unique.
            var existingSheet = GetByName(_name);
            if (existingSheet is not null)
                existingSheet.Delete();
            return base.CommitChanges();
        }

        // Gets a saved sheet entity by its name
        public static Sheet GetByName(string name)
        {
            // The match on name is exact and case-sensitive; a missing name gives null without
            // touching sizes.
            var output = _entity.GetAllEntities(true).FirstOrDefault(o => o._name == name);
            if (output is null)
                return null;

            // Reading PaperSize here may first convert the stored size to millimetres. Sides below
            // 10 are raised to 10 on the cached entity, and RawKind 0 marks the size as custom
            // rather than a standard kind.
            if (output.PaperSize.Width < 10)
            {
                output.PaperSize.RawKind = 0;
                output.PaperSize.Width = 10;
            }

            if (output.PaperSize.Height < 10)
            {
                output.PaperSize.RawKind = 0;
                output.PaperSize.Height = 10;
            }

            return output;
        }

        // Gets a specific predefined sheet by its name
        public static Sheet GetPredefinedByName(string name)
        {
            // Groups are searched in catalogue order and the first exact match wins; the thermal
            // sheets can only be found by their names in the current language.
            return PredefinedSheets.SelectMany(o => o.Value.Where(sheet => sheet.Name == name)).FirstOrDefault();
        }

        // Gets the dimension of the label based on the specified parameters
        public SizeI GetLabelSize()
        {
            // retrieve the size of the current label to leave out the margins and paddings and calculate the size of a single label
            var currentLabelWidthMetric = (PaperSize.Width - Margins.Left - Margins.Right - ((Columns - 1) * ColumnPadding)) / Columns;
            // Height follows the same rule as width: A4 at 210 x 297 with zero margins, 3 columns
            // and 8 rows gives 70 x 37. With 5 columns and a column padding of 2, the width is
            // (210 - 8) / 5 = 40. Margins and paddings are subtracted as plain integers, whatever
            // their unit.
            var currentLabelHeightMetric = (PaperSize.Height - Margins.Top - Margins.Bottom) - ((Rows - 1) * RowPadding);
            currentLabelHeightMetric /= Rows;
            return new SizeI(currentLabelWidthMetric, currentLabelHeightMetric);
        }

        // Gets the margins based on the specified parameters
        private static MarginsI CreateMargins(int left, int right)
        {
            // The first number fills the first two MarginsI arguments and the second fills the
            // last two, both in millimetres.
            return new MarginsI(left, left, right, right, UnitType.Millimeters);
        }

        // OBJECT RELEVANCE

        // Indicates whether the current object is equal to another object of the same type
        public bool Equals(Sheet other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Name and orientation are not compared, so two sheets with the same grid, paper size
            // and margins but different names are equal.
            return Equals(other._paperSize, _paperSize) && other.PaperSizeInMm == PaperSizeInMm && other._rows == _rows && other._rowPadding == _rowPadding && other._columns == _columns && other._columnPadding == _columnPadding && Equals(other._margins, _margins);
        }

        // Determines whether the specified Object is equal to the current Object
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact type must match, so an instance of a derived type is never equal to a
            // Sheet.
            if (obj.GetType() != typeof(Sheet))
                return false;

            return Equals((Sheet)obj);
        }

        // Serves as the default hash function
        public override int GetHashCode()
        {
            unchecked
            {
                // Fields are combined by multiplying the running value by 397 and XOR-ing the next
                // one in; unchecked lets the multiplication wrap around instead of throwing on
                // overflow.
                var hashCode = (_name != null ? _name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_paperSize != null ? _paperSize.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)PageOrientation;
                hashCode = (hashCode * 397) ^ _rows;
                hashCode = (hashCode * 397) ^ _rowPadding;
                hashCode = (hashCode * 397) ^ _columns;
                hashCode = (hashCode * 397) ^ _columnPadding;
                hashCode = (hashCode * 397) ^ (_margins != (MarginsI)null ? _margins.GetHashCode() : 0);
                return hashCode;
            }
        }

        // Checks the value of the first parameter against the other using a built-in comparer
        public static bool operator ==(Sheet left, Sheet right)
        {
            // object.Equals returns true when both sides are null and false when only one is, and
            // otherwise calls the Equals override, so == compares layout values, not references.
            return object.Equals(left, right);
        }

        // Checks the value of the first parameter against the other using a built-in comparer
        public static bool operator !=(Sheet left, Sheet right)
        {
            return !(left == right);
        }

        // Flushes the global cache
        public static void Flush()
        {
            // Empties the shared saved-sheet cache, so the next lookup reads storage again.
            _entity.FlushCache();
        }
    }
}
