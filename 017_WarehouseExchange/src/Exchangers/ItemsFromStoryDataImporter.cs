/*
 * Imports warehouse items from a folder of .dbf tables: every .dbf beside the chosen file is
 * parsed by hand (header, column descriptors, fixed-width rows), and its rows are routed by file
 * name. ITEMS.DBF rows become items, NOM2.DBF rows add barcodes keyed by item row position,
 * TIPYCEN.DBF gives category names, and NOM.DBF gives a parent-linked group tree that is flattened
 * into "A / B" paths. Column positions read from headers are kept in locals shared across the file
 * loop and used after it. That later pass renumbers items with long or clashing codes through
 * FindNextFreeItemCode and tags them. GetObject and Read turn raw column bytes into ints, doubles,
 * dates and strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;
using Mono.Addins;
using Warehouse.Business.Exchange;
using Warehouse.Licensing;
using Warehouse.Business.Licensing;

namespace Warehouse.Exchange.Exchangers
{
    [Extension("/Warehouse/Business/Exchange")]
    internal partial class ItemsFromStoryDataImporter : ExchangerBase, IDataImporter
    {
        public ItemsFromStoryDataImporter()
        {
        }

        #region ExchangeBase properties

        /// <summary>
        /// Read turns single bytes that newSymbols does not list into characters through this code
        /// page.
        /// </summary>
        private static readonly Encoding newEncoding = Encoding.GetEncoding(866);
        /// <summary>
        /// Read checks this table before the code page, so a byte listed here always yields its
        /// mapped character.
        /// </summary>
        private static readonly Dictionary<byte, char> newSymbols = new Dictionary<byte, char> {
                { 176, 'р' }, { 177, 'с' },{ 178, 'т' },{ 179, 'у' },{ 180, 'ф' },{ 181, 'х' },{ 182, 'ц' },{ 183, 'ч' },
                { 184, 'ш' }, { 185, 'щ' },{ 186, 'ъ' },{ 187, 'ы' },{ 188, 'ь' },{ 189, 'э' },{ 190, 'ю' },{ 191, 'я' }
            };

        /// <summary>
        /// ExchangeId and ExchangeType both return the same identifier string.
        /// </summary>
        public override string ExchangeId
        {
            get
            {
                return
                "C7EE0E4F-C36E-45FE-A976-26F888DEA9A0";
            }
        }

        public override string ExchangeType
        {
            get
            {
                return
                "C7EE0E4F-C36E-45FE-A976-26F888DEA9A0";
            }
        }

        /// <summary>
        /// Only .dbf files are offered, but Import then reads every .dbf in the chosen file's
        /// folder, not just the chosen file.
        /// </summary>
        public override string[] FileMasks
        {
            get
            {
                return new string[] { "*.dbf" };
            }
        }

        public override string DefaultFileExtension
        {
            get
            {
                return ".dbf";
            }
        }

        /// <summary>
        /// False here goes with GetDataHeaders and ImportWithPropertyMap throwing
        /// NotSupportedException, so only Import is used.
        /// </summary>
        public bool UsesPropertyMap
        {
            get
            {
                return false;
            }
        }

        public bool UsesEncoding
        {
            get
            {
                return false;
            }
        }

        public override bool UsesEmail
        {
            get
            {
                return false;
            }
        }

        public override bool UsesEmailMessage
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region ExchangeBase methods

        /// <summary>
        /// Accepts Item and any type derived from it.
        /// </summary>
        public override bool SupportsType(Type type)
        {
            return typeof(Item).IsAssignableFrom(type);
        }

        #endregion

        #region IDataImporter implementation

        public string[] GetDataHeaders(ImportSettings settings)
        {
            throw new NotSupportedException();
        }

        public void ImportWithPropertyMap(ImportSettings settings, out string[][] data)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads all tables first, then builds items only when at least one ITEMS.DBF row and one
        /// NOM2.DBF barcode entry were collected; otherwise data is an empty array.
        /// </summary>
        public void Import(ImportSettings settings, out object[] data)
        {
            // Stops before any file is opened when the license status is Invalid; the message
            // joins the translated demo-mode text and the helper's addon.
            if (LicenseConsumer.Current.Status == LicenseConsumerStatus.Invalid)
            {
                throw new LicenseLimitationException(string.Format(Translator.GetString("For working with {0} in demo mode, you must have 3 or more stocks and don't have more than 20 units for each product.", null), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
            }

            // The name checks here and in the loop use case-sensitive Contains, so a file whose
            // name is in lower case matches none of the branches.
            var from = Directory.GetFiles(Path.GetDirectoryName(settings.FileName), "*.dbf");
            // Each guard fires when every .dbf in the folder contains the given name, meaning the
            // companion table is absent, and asks for another file. An empty folder makes All
            // true, so the first message is shown.
            if (from.All(name => name.Contains("ITEMS.DBF")))
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("You should select file {0}", null), "NOM2.DBF"), ErrorSeverity.Error);
                data = Array.Empty<object>();
                return;
            }
            if (from.All(name => name.Contains("NOM2.DBF")))
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("You should select file {0}", null), "ITEMS.DBF"), ErrorSeverity.Error);
                data = Array.Empty<object>();
                return;
            }
            if (from.All(name => name.Contains("TIPYCEN.DBF")))
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("You should select file {0}", null), "NOM.DBF"), ErrorSeverity.Error);
                data = Array.Empty<object>();
                return;
            }
            if (from.All(name => name.Contains("NOM.DBF")))
            {
                MessageError.ShowDialog(string.Format(Translator.GetString("You should select file {0}", null), "NOMENKL.DBF"), ErrorSeverity.Error);
                data = Array.Empty<object>();
                return;
            }

            // One buffer is reused for the header, each descriptor and each column value, so
            // GetObject must consume a value before the next Read overwrites it.
            var buffer = new byte[1024];
            var lstItemsInternal = new List<Item>();

            // Every ITEMS.DBF row in file order; its position is the row ID stored in the code and
            // barcode maps and used as the key of dicItemsBarCodes.
            var lstItemsRowsInternal = new List<List<object>>();
            // code -> IDs
            var dicItemsCodes1 = new Dictionary<string, List<int>>();

            // barcode -> IDs
            var dicItemsCodes2 = new Dictionary<string, List<int>>();

            // ID (row number) -> barcodes
            var dicItemsBarCodes = new Dictionary<int, List<string>>();

            // TIPYCEN.DBF 0-based row number to its CATNAME value, looked up later by an item's
            // CATEGORY value.
            var dicItemsGroups = new Dictionary<int, string>();
            // NOM.DBF 0-based row number to (parent row number, name); a parent of -1 marks a
            // root.
            var dicGroupsTree = new Dictionary<int, ObjectsContainer<int, string>>();

            // Stay -1 when the column is absent. They live outside the file loop because the
            // item-building pass after it still needs them.
            int idxName = -1;
            int idxCode = -1;
            int idxMeasureUnit = -1;
            int idxRetailPrice = -1;
            int idxQuantity = -1;
            int idxBarCode = -1;
            int idxCost = -1;
            int idxPriceGroup1 = -1;
            int idxName2 = -1;
            int idxTagNames = -1;
            int idxGroupId = -1;

            int idxGroupName = -1;
            int idxGroupIdInGroups = -1;

            foreach (var filename in from)
            {
                using (var f = File.OpenRead(filename))
                {
                    // Bytes 0x0a-0x0b give recordCount as a little-endian 16-bit value and bytes
                    // 0x0e-0x11 give the data offset as a little-endian 32-bit value; e.g.
                    // 0x03,0x00 gives 3.
                    f.Read(buffer, 0, 0x12);
                    int recordCount = buffer[0x0a];
                    recordCount += buffer[0x0b] << 8;

                    int dataOffset = buffer[0x0e];
                    dataOffset += buffer[0x0f] << 8;
                    dataOffset += buffer[0x10] << 16;
                    dataOffset += buffer[0x11] << 24;

                    // recordCount is used both as the number of column descriptors and as the
                    // number of values in each row.
                    var headers = new string[recordCount];
                    var recordSizes = new int[recordCount];
                    var recordTypes = new RecordType[recordCount];
                    for (int i = 0; i < recordCount; i++)
                    {
                        // Each descriptor is a 32-byte name followed by 6 bytes: byte 1 is the
                        // type code and bytes 2-5 are a little-endian size.
                        f.Read(buffer, 0, 0x20);
                        headers[i] = Read(buffer, 0, 0x20);
                        f.Read(buffer, 0, 0x06);

                        // Type codes not listed stay Undefined, which GetObject renders as a hex
                        // string.
                        var recordType = RecordType.Undefined;
                        switch (buffer[0x01])
                        {
                            case 0x00:
                                recordType = RecordType.TypeFloat;
                                break;

                            case 0x01:
                                recordType = RecordType.Integer;
                                break;

                            case 0x03:
                                recordType = RecordType.Double;
                                break;

                            case 0x08:
                                recordType = RecordType.Number;
                                break;

                            case 0x09:
                                recordType = RecordType.String;
                                break;

                            case 0x0a:
                                recordType = RecordType.Byte;
                                break;

                            case 0x0b:
                                recordType = RecordType.Date;
                                break;

                            case 0x0c:
                                recordType = RecordType.DateTime;
                                break;

                            case 0x0e:
                                recordType = RecordType.Logical;
                                break;
                        }
                        recordTypes[i] = recordType;

                        // E.g. bytes 0x08,0x00,0x00,0x00 give a size of 8.
                        int recordSize = buffer[0x02];
                        recordSize += buffer[0x03] << 8;
                        recordSize += buffer[0x04] << 16;
                        recordSize += buffer[0x05] << 24;
                        recordSizes[i] = recordSize;
                    }

                    // Header lookups are exact matches against names already trimmed of spaces by
                    // Read, so a header in other case leaves its index at -1.
                    if (filename.Contains("ITEMS.DBF"))
                    {
                        idxName = Array.IndexOf(headers, "NAME");
                        idxCode = Array.IndexOf(headers, "CODE");
                        idxName2 = Array.IndexOf(headers, "NAME2");

                        // NUMBER_0 wins over PRICE when both exist; NUMBER_1 and COST follow the
                        // same fallback.
                        idxRetailPrice = Array.FindIndex(headers, s => s == "NUMBER_0");
                        if (idxRetailPrice == -1)
                        {
                            idxRetailPrice = Array.FindIndex(headers, s => s == "PRICE");
                        }
                        idxQuantity = Array.FindIndex(headers, s => s == "REST");

                        idxCost = Array.FindIndex(headers, s => s == "NUMBER_1");
                        if (idxCost == -1)
                        {
                            idxCost = Array.FindIndex(headers, s => s == "COST");
                        }

                        idxPriceGroup1 = Array.FindIndex(headers, s => s == "NUMBER_2");

                        idxMeasureUnit = Array.FindIndex(headers, s => s == "IZM");
                        idxBarCode = Array.FindIndex(headers, s => s == "SHTRIHCOD");

                        // KOD holds the item's group row in NOM.DBF and is matched against
                        // dicGroupNames later.
                        idxGroupIdInGroups = Array.FindIndex(headers, s => s == "KOD");

                        idxTagNames = Array.FindIndex(headers, s => s == "SPEC");

                        // CATEGORY holds a TIPYCEN.DBF row number.
                        idxGroupId = Array.FindIndex(headers, s => s == "CATEGORY");
                    }
                    else if (filename.Contains("TIPYCEN.DBF"))
                    {
                        idxGroupName = Array.FindIndex(headers, s => s == "CATNAME");
                    }

                    // Rows are read back to back from the data offset, and each column takes
                    // exactly its descriptor size.
                    f.Seek(dataOffset, SeekOrigin.Begin);
                    int rowId = 0;
                    bool eof = false;

                    // row is reused across iterations, which is why the ITEMS.DBF branch stores a
                    // copy.
                    var row = new List<object>();
                    do
                    {
                        row.Clear();
                        rowId++;
                        for (int i = 0; i < recordCount; i++)
                        {
                            int recordSize = recordSizes[i];
                            // A short read marks the end. At a clean end the first column already
                            // comes up short, the row stays empty, and the Count checks below skip
                            // it.
                            if (f.Read(buffer, 0, recordSize) < recordSize)
                            {
                                eof = true;
                                break;
                            }

                            // idxCode already holds this file's CODE position, set by the header
                            // block above, so integer-type ITEMS.DBF codes come back as strings.
                            row.Add(GetObject(recordTypes, i, buffer, recordSize, filename, idxCode));
                        }

                        if (filename.Contains("NOM2.DBF") && row.Count > 1)
                        {
                            // Column 1 is taken as the ITEMS.DBF row position the barcode belongs
                            // to and must be an integer-type column, or the cast throws.
                            int id = (int)row[1];
                            if (!dicItemsBarCodes.TryGetValue(id, out var rowBarCodes))
                            {
                                rowBarCodes = new List<string>();
                                dicItemsBarCodes[id] = rowBarCodes;
                            }

                            // Only the text inside the first TAG element of column 0 is kept; a
                            // row without one still creates an empty list for its ID.
                            var filterTags = @"<TAG .*?>(.*?)<\/TAG>";  //filter for tag 
                            var m = Regex.Match((string)row[0], filterTags);
                            if (m.Success)
                            {
                                rowBarCodes.Add(m.Groups[1].Value);
                            }
                        }
                        else if (filename.Contains("ITEMS.DBF") && row.Count > 0)
                        {
                            lstItemsRowsInternal.Add(row.ToList());

                            // Both columns must be strings for these casts. A repeated code or
                            // barcode only adds another row position to its list, which later
                            // marks the clash.
                            if (dicItemsCodes1.TryGetValue((string)row[idxCode], out var list))
                            {
                                list.Add(lstItemsRowsInternal.Count - 1);
                            }
                            else
                            {
                                list = new List<int> { lstItemsRowsInternal.Count - 1 };
                                dicItemsCodes1[(string)row[idxCode]] = list;
                            }

                            if (dicItemsCodes2.TryGetValue((string)row[idxBarCode], out list))
                            {
                                list.Add(lstItemsRowsInternal.Count - 1);
                            }
                            else
                            {
                                list = new List<int> { lstItemsRowsInternal.Count - 1 };
                                dicItemsCodes2[(string)row[idxBarCode]] = list;
                            }
                        }
                        else if (filename.Contains("TIPYCEN.DBF") && row.Count > 0)
                        {
                            // A second file whose name contains TIPYCEN.DBF would repeat these
                            // keys and make Add throw.
                            dicItemsGroups.Add(rowId - 1, (string)row[idxGroupName]);
                        }
                        else
                        {
                            // Any other file, or a NOM.DBF row with fewer than five columns, ends
                            // reading of that file at that row.
                            if (!filename.Contains("NOM.DBF") || row.Count <= 4)
                            {
                                break;
                            }

                            // Column 3 must be an integer parent row number and column 4 the group
                            // name.
                            dicGroupsTree[rowId - 1] = new ObjectsContainer<int, string>((int)row[3], (string)row[4]);
                        }
                    } while (!eof);
                }
            }

            if (lstItemsRowsInternal.Count > 0 && dicItemsBarCodes.Count > 0)
            {
                var dicGroupNames = new Dictionary<string, string>();
                // Roots keep their own name and other nodes get their full path. E.g. row 0 "Food"
                // with parent -1 and row 2 "Milk" with parent 0 give key "2" the value "Food /
                // Milk".
                foreach (var kvp in dicGroupsTree)
                {
                    var c = kvp.Value;
                    if (c.Value1 == -1)
                    {
                        dicGroupNames[kvp.Key.ToString(CultureInfo.InvariantCulture)] = c.Value2;
                    }
                    else
                    {
                        var sb = new StringBuilder(c.Value2);
                        // Walks up until a negative parent index. A parent index missing from
                        // the tree throws KeyNotFoundException, and a loop in the parents never
                        // ends.
                        while (c.Value1 >= 0)
                        {
                            c = dicGroupsTree[c.Value1];
                            sb.Insert(0, c.Value2 + " / ");
                        }

                        dicGroupNames[kvp.Key.ToString(CultureInfo.InvariantCulture)] = sb.ToString();
                    }
                }

                // Collects row positions whose code cannot be kept and must be replaced with a
                // generated number.
                var hsWithTagsInNames = new HashSet<int>();
                var ItemsRowInternalID = 0;
                while (ItemsRowInternalID < lstItemsRowsInternal.Count)
                {
                    var row = lstItemsRowsInternal[ItemsRowInternalID];
                    var barCode = (string)row[idxBarCode];
                    var code = (string)row[idxCode];
                    // E.g. code "123456" is flagged. Otherwise a non-blank barcode used by another
                    // row flags the row, so both rows sharing it get flagged. A blank barcode
                    // flags the row when its code equals another row's barcode.
                    if (code.Length > 5)
                    {
                        hsWithTagsInNames.Add(ItemsRowInternalID);
                    }
                    else if (!string.IsNullOrWhiteSpace(barCode) && dicItemsCodes2.TryGetValue(barCode, out var list) && list.Any(j => j != ItemsRowInternalID))
                    {
                        hsWithTagsInNames.Add(ItemsRowInternalID);
                    }
                    else if (string.IsNullOrWhiteSpace(barCode) && dicItemsCodes2.TryGetValue(code, out list) && list.Any(j => j != ItemsRowInternalID))
                    {
                        hsWithTagsInNames.Add(ItemsRowInternalID);
                    }

                    ItemsRowInternalID++;
                }

                int ItemCodeIncrementer = 0;
                for (int itemRowID = 0; itemRowID < lstItemsRowsInternal.Count; itemRowID++)
                {
                    var itemsRow = lstItemsRowsInternal[itemRowID];

                    // Extra barcodes from NOM2.DBF for this row, keeping only those of 8 or more
                    // characters, joined with ';'.
                    var barCodes = dicItemsBarCodes.TryGetValue(itemRowID, out var rowBarCodes) ? string.Join(";", rowBarCodes.Where(s => s.Length >= 8)) : string.Empty;

                    var barCode = (string)itemsRow[idxBarCode];
                    var tags = new List<string>();
                    if (idxTagNames >= 0)
                    {
                        // The SPEC value becomes a tag whenever that column exists.
                        tags.Add("Тип цен: " + itemsRow[idxTagNames]);
                    }

                    // The barcode is the preferred code, and a blank barcode falls back to the
                    // CODE value.
                    var itemCode = barCode;
                    if (string.IsNullOrWhiteSpace(itemCode))
                    {
                        itemCode = (string)itemsRow[idxCode];
                    }

                    if (hsWithTagsInNames.Contains(itemRowID))
                    {
                        // The incrementer carries over between flagged rows, so generated codes
                        // keep rising: if "1" is another row's code and "2" is free, the first
                        // flagged row gets 2 and the next search starts at 3.
                        ItemCodeIncrementer = FindNextFreeItemCode(ItemCodeIncrementer, dicItemsCodes1, dicItemsCodes2, itemRowID);
                        itemCode = ItemCodeIncrementer.ToString();
                        tags.Add("Наменклатура перемещена в группу 'Штрихкоды'");
                    }


                    // CATEGORY must be an integer-type column; a value with no matching
                    // TIPYCEN.DBF row adds no tag.
                    if (idxGroupId >= 0 && dicItemsGroups.TryGetValue((int)itemsRow[idxGroupId], out var categoryName))
                    {
                        tags.Add($"Категория: {categoryName}");
                    }

                    var measureUnit = (string)itemsRow[idxMeasureUnit];
                    // For a row with a barcode, the CODE value passed through Str.PadOrTrimLeft
                    // with width 5 and '0' is wrapped in a TAG element and put first in the
                    // barcode list. The element is marked with_additional when the measure unit
                    // holds a ';'.
                    if (!string.IsNullOrWhiteSpace(barCode))
                    {
                        var b = measureUnit.Contains(";");
                        var strTag = (b ? "<TAG with_additional>" : "<TAG>") + Str.PadOrTrimLeft((string)itemsRow[idxCode], 5, '0') + (b ? "</TAG with_additional>" : "</TAG>") + $"{Environment.NewLine}";
                        if (string.IsNullOrWhiteSpace(barCodes))
                        {
                            barCodes = strTag;
                        }
                        else
                        {
                            barCodes = strTag + ";" + barCodes;
                        }
                    }

                    // A missing group path leaves groupName null; KOD must be an integer-type
                    // column.
                    dicGroupNames.TryGetValue(((int)itemsRow[idxGroupIdInGroups]).ToString(CultureInfo.InvariantCulture), out var groupName);
                    var itemRow = new Item
                    {
                        Code = itemCode,
                        Name = (string)itemsRow[idxName],
                        Name2 = (string)itemsRow[idxName2],
                        MUnit = NormalizeCommon(measureUnit),
                        BarCode = barCodes,
                        TagNames = string.Join(";", tags),
                        GroupName = groupName
                    };

                    // Set quantity only if such field is present
                    if (idxQuantity >= 0)
                    {
                        // Unboxing to double needs the column to be of a float or number type; any
                        // other type throws InvalidCastException. The same holds for the three
                        // casts below.
                        itemRow.Quantity = (double)itemsRow[idxQuantity];
                    }

                    // Set retail price only if such field is present
                    if (idxRetailPrice >= 0)
                    {
                        itemRow.RetailPrice = (double)itemsRow[idxRetailPrice];
                    }

                    // Set cost only if such field is present
                    if (idxCost >= 0)
                    {
                        itemRow.Cost = (double)itemsRow[idxCost];
                    }

                    // Set price 1 only if such field is present
                    if (idxPriceGroup1 >= 0)
                    {
                        itemRow.PriceGroup1 = (double)itemsRow[idxPriceGroup1];
                    }

                    lstItemsInternal.Add(itemRow);
                }
            }

            // Empty when the item-building pass was skipped.
            data = lstItemsInternal.Cast<object>().ToArray();
        }

        #endregion

        /// <summary>
        /// Returns the first number after lastIncrementor whose text is neither another ITEMS.DBF
        /// row's code nor any row's barcode; a code held only by the given row does not block it.
        /// Returns int.MaxValue when nothing below 1000000000 is free.
        /// </summary>
        private static int FindNextFreeItemCode(int lastIncrementor, Dictionary<string, List<int>> dicItemsCodes1, Dictionary<string, List<int>> dicItemsCodes2, int ItemsRowInternalID)
        {
            for (int i = lastIncrementor + 1; i < 1000000000; i++)
            {
                if (dicItemsCodes1.TryGetValue(i.ToString(CultureInfo.InvariantCulture), out var list))
                {
                    if (list.Any(j => j != ItemsRowInternalID))
                    {
                        continue;
                    }
                }
                if (dicItemsCodes2.TryGetValue(i.ToString(CultureInfo.InvariantCulture), out list))
                {
                    // Barcode lists are created with one entry and only grow, so a number found as
                    // a barcode is always skipped.
                    if (!list.Any())
                    {
                        return i;
                    }
                }
                else
                {
                    return i;
                }

            }
            return int.MaxValue;
        }

        /// <summary>
        /// The item's measure from the MU field: the main measure, before a ';' that adds others,
        /// trimmed.
        /// </summary>
        private static string NormalizeCommon(string measureUnit)
        {
            // E.g. "kg;box" gives "kg", and null gives an empty string.
            return (measureUnit ?? string.Empty).Split(';')[0].Trim();
        }

        private static object GetObject(RecordType[] recordTypes, int index, byte[] bytes, int size, string filename, int idxCode)
        {
            // Converts one column's bytes, taken from the start of the shared buffer, into a value
            // chosen by its descriptor type.
            switch (recordTypes[index])
            {
                case RecordType.Integer:
                case RecordType.Double:
                case RecordType.Logical:
                    // Little-endian over up to four bytes: 0x2A,0x01 with size 2 give 298, and in
                    // the ITEMS.DBF code column this becomes the string "299".
                    int intValue = bytes[0];
                    if (size > 1)
                    {
                        intValue += bytes[1] << 8;
                        if (size > 2)
                        {
                            intValue += bytes[2] << 16;
                            if (size > 3)
                            {
                                intValue += bytes[3] << 24;
                            }
                        }
                    }
                    if (index == idxCode && filename.Contains("ITEMS.DBF"))
                    {
                        return (intValue + 1).ToString(CultureInfo.InvariantCulture);
                    }
                    return intValue;

                case RecordType.TypeFloat:
                case RecordType.Number:
                    // Reads eight bytes from the buffer start, whatever the column size.
                    return BitConverter.ToDouble(bytes, 0);

                case RecordType.String:
                    return Read(bytes, 0, size);

                case RecordType.Date:
                    // Gives only a time of day on 1 January of year 1: byte 2 is hours, byte 1
                    // minutes and byte 0 seconds.
                    return new DateTime(1, 1, 1, bytes[2], bytes[1], bytes[0]);

                case RecordType.Byte:
                    // The bytes are day, month, then a little-endian 16-bit year; any zero part
                    // gives DateTime.MinValue instead of a date.
                    var year = bytes[2] + (bytes[3] << 8);
                    byte month = bytes[1];
                    byte day = bytes[0];
                    if (year > 0 && month > 0 && day > 0)
                    {
                        return new DateTime(year, month, day);
                    }
                    return DateTime.MinValue;

                case RecordType.DateTime:
                    // The bytes are seconds, minutes, hours, day, month, then a 16-bit year.
                    year = bytes[5] + (bytes[6] << 8);
                    month = bytes[4];
                    day = bytes[3];
                    if (year > 0 && month > 0 && day > 0)
                    {
                        return new DateTime(year, month, day, bytes[2], bytes[1], bytes[0]);
                    }
                    return DateTime.MinValue;

                default:
                    // Undefined types come out as hyphen-separated hex, e.g. bytes 0x01,0xFF give
                    // "01-FF".
                    return BitConverter.ToString(bytes, 0, size);
            }
        }

        /// <summary>
        /// Decodes up to count single bytes into a string, one byte at a time, using newSymbols or
        /// the code page.
        /// </summary>
        private static string Read(byte[] bytes, int offset, int count)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                byte b = bytes[i + offset];
                // A zero byte ends the string, so padding after the text is dropped.
                if (b == 0)
                {
                    break;
                }
                if (newSymbols.TryGetValue(b, out var c))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append(newEncoding.GetChars(new byte[] { b }));
                }
            }

            // Only spaces are trimmed, from both ends.
            return sb.ToString().Trim(' ');
        }
    }
}
