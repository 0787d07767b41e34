/*
 * Exports warehouse reference data and operations into one UTF-8 XML exchange file laid out for a
 * 1C trade configuration. WriteXml opens the root element and copies an embedded header fragment
 * into it. It then calls the catalog writers in a fixed order: price types, VAT rates, VAT modes,
 * units, currencies, item and partner groups, partners, locations, items, and finally documents.
 * Every object takes the next value of a shared counter as its reference number, and each catalog
 * writer stores a ready-made reference fragment under the source code in its own dictionary. Later
 * writers and documents embed those fragments by code, so a writer has to run after every catalog
 * it refers to; documents are built in a side buffer and copied into the file only when complete.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Exchange.Properties;
using Warehouse.Presentation;

namespace Warehouse.Exchange.Accounting.To1C.v7
{
    /// <summary>
    /// Holds the state of one export. objectsCounter is never reset, so a second WriteXml call on
    /// the same instance continues numbering from where the first stopped, while each writer
    /// recreates its own code dictionary when it starts.
    /// </summary>
    class XmlWriter7_7
    {
        /// <summary>
        /// Supplies what varies per run: the operations filter and its period, the prefix added to
        /// partner, location, item and group codes, the set of document types to export, and the
        /// UseInternalID switch read by GetCorrectCode.
        /// </summary>
        private readonly AccountingExporter1C exporter;
        /// <summary>
        /// Running number shared by all writers. It is incremented before each object start
        /// element, so the first object gets 1 and every object in the file, each document
        /// included, gets a distinct reference number.
        /// </summary>
        private int objectsCounter;
        /// <summary>
        /// Main file writer, created in WriteXml. The catalog writers write straight into it, while
        /// WriteDocument builds its text elsewhere and copies it in with WriteRaw.
        /// </summary>
        private XmlWriter xmlWriter;
        /// <summary>
        /// This and the other ExportedCodes dictionaries map a source code to a raw XML fragment,
        /// &lt;Ref&gt;, the object number, &lt;/Ref&gt;, and then the exported code, which later
        /// objects embed through WritePropertyRaw. Each writer recreates its dictionary seeded with
        /// an empty key mapped to an empty string, so an empty code resolves to an empty reference
        /// instead of throwing.
        /// </summary>
        private Dictionary<string, string> vatsExportedCodes = null;
        private Dictionary<string, string> currenciesExportedCodes = null;
        private Dictionary<string, string> itemsGroupsExportedCodes = null;
        private Dictionary<string, string> partnersGroupsExportedCodes = null;
        private Dictionary<string, string> partnersExportedCodes = null;
        private Dictionary<string, string> locationsExportedCodes = null;
        private Dictionary<string, string> itemsExportedCodes = null;
        private Dictionary<string, string> documentsExportedCodes = null;
        private Dictionary<string, string> measuresExportedCodes = null;
        private Dictionary<string, string> vatModeExportedCodes = null;
        private Dictionary<string, string> pricesExportedCodes = null;
        /// <summary>
        /// Chooses the object kind for each document type. Several types share one kind, for
        /// example SALE, WASTE and CONSIGNMENT_SALE, and a type that has no entry here makes the
        /// lookup in WriteDocument throw, which drops that document.
        /// </summary>
        private Dictionary<OperationType, string> objectTypeByDocumentType;
        /// <summary>
        /// First step of a two-step lookup. A type name, often a Type1C constant, gives a kind key,
        /// and propsTypes turns that key into the second name passed to WriteObjectStartElement.
        /// </summary>
        private Dictionary<string, string> objectTypes;
        /// <summary>
        /// Second step of the lookup. Every value objectTypes returns, and every document kind from
        /// objectTypeByDocumentType, is a key here; adding a kind to either table without adding it
        /// here makes WriteObjectStartElement calls throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> propsTypes;
        /// <summary>
        /// Static, so all instances share it. Each constructor replaces it with an empty
        /// dictionary, so GetFieldName works only once an instance exists, and then it returns its
        /// argument unchanged.
        /// </summary>
        private static Dictionary<string, string> adaptedFieldNames;

        /// <summary>
        /// Builds the lookup tables at once; nothing is written until WriteXml is called.
        /// </summary>
        public XmlWriter7_7(AccountingExporter1C exporter1C)
        {
            exporter = exporter1C;
            InitializeDictionaries();
        }

        /// <summary>
        /// Looks the name up in adaptedFieldNames and falls back to the name itself. With the empty
        /// table the constructor sets up, every name comes back as given; before any constructor
        /// has run, the table is null and the call throws.
        /// </summary>
        public static string GetFieldName(string fieldName)
        {
            if (!adaptedFieldNames.TryGetValue(fieldName, out string result))
                return fieldName;
            return result;
        }

        private void InitializeDictionaries()
        {
            // Keys are the kind names produced by objectTypes and objectTypeByDocumentType; each
            // value is the second type name the object's start element receives.
            propsTypes = new Dictionary<string, string>
            {
                {"Валюта", "Валюта"},
                {"ДоговорыКонтрагентов", "ДоговорКонтрагента"},
                {"Value", "Значение"},
                {"Boolean", "Булево"},
                {"Контрагенты", "Контрагент"},
                {"Склады", "ПодразделениеОрганизаций"},
                {"СтавкиНДС", "СтавкиНДС"},
                {"ТМЦ", "НоменклатурнаяГруппа"},
                {"ВидыНДС", "ВидНДС"},
                {"ЕдиницыИзмерения", "ЕдиницыИзмерения"},
                {"ВидыЦен", "ВидЦен"},
                {"Расходники", "Расходник"},
                {"Номенклатура", "Номенклатура"},
                {"ДатаВремя", "ДатаПотребления"},
                {"ГруппыНоменклатуры", "НоменклатурнаяГруппа"},
                {"ВидыОпераций", "ВидОперации"},
                {"Property", "Свойство"},
                {"ОтражениеВУчетеРозничныхПродаж", "ОтчетОРозничныхПродажах"},
                {"ПеремещениеДенежныхСредств", "ОтражениеВУчетеПеремещенияДенежныхСредств"},
                {"ОтражениеВУчетеПоставки", "ПоступлениеТоваровУслуг"},
                {"ОтражениеВУчетеРеализации", "РеализацияТоваровУслуг"},
                {"ОтражениеВУчетеПеремещения", "ПеремещениеТоваров"},
                {"ОтражениеВУчетеВозврата", "ВозвратТоваров"},
                {"РасходныйКассовыйОрдер", "РасходныеКассовыеОрдера"},
                {"ПриходныйКассовыйОрдер", "ПриходныеКассовыеОрдера"},
                {"ОтражениеВУчетеСписания", "СписаниеТоваров"},
                {"ОтражениеВУчетеИнвентаризации", "ИнвентаризацияТоваров"},
                {"ОтражениеВУчетеПроизводства", "КомплектацияНоменклатуры"},
                {"Счета", "Счет"},
                {"EnumRef.DivisionType", "ТипПодразделения"},
                {"Организации", "Организация"},
                {"МестаХранения", "МестоХранения"},
                {"Кассы", "Касса"}
            };
            // Several operation types share one kind: RETURN is written as a purchase-kind object
            // and WASTE as a sale-kind object. WriteDocument still picks the header fields and the
            // line layout by the operation type itself.
            objectTypeByDocumentType = new Dictionary<OperationType, string>
            {
                {OperationType.PURCHASE, "ОтражениеВУчетеПоставки"},
                {OperationType.SALE, "ОтражениеВУчетеРеализации"},
                {OperationType.WASTE, "ОтражениеВУчетеРеализации"},
                {OperationType.STOCK_TAKING, "ОтражениеВУчетеИнвентаризации"},
                {OperationType.TRANSFER, "ОтражениеВУчетеПеремещения"},
                {OperationType.APPROVAL, "ОтражениеВУчетеРозничныхПродаж"},
                {OperationType.WRITE_OFF, "ОтражениеВУчетеПроизводства"},
                {OperationType.RETURN, "ОтражениеВУчетеПоставки"},
                {OperationType.CONSIGNMENT_SALE, "ОтражениеВУчетеРеализации"},
                {OperationType.PAY_IN, "ПриходныйКассовыйОрдер"},
                {OperationType.PAY_OUT, "РасходныйКассовыйОрдер"},
                {OperationType.PRODUCTION, "ОтражениеВУчетеПроизводства"}
            };
            // Keys mix Type1C constants with literal names, and the writers index it with both. A
            // Type1C value equal to none of the keys here makes the writer that uses it throw.
            objectTypes = new Dictionary<string, string>
            {
                {Type1C.Валюта, "Валюта"},
                {"ДоговорКонтрагента", "ДоговорыКонтрагентов"},
                {"ЭлементСправочника", "Value"},
                {"Булево", "Boolean"},
                {Type1C.Контрагент, "Контрагенты"},
                {Type1C.ПодразделениеОрганизаций, "Склады"},
                {Type1C.СтавкаНДС, "СтавкиНДС"},
                {"Справочник", "ТМЦ"},
                {Type1C.ВидНДС, "ВидыНДС"},
                {Type1C.ЕдиницаИзмерения, "ЕдиницыИзмерения"},
                {Type1C.ВидЦен, "ВидыЦен"},
                {"Документ", "Расходники"},
                {Type1C.Номенклатура, "Номенклатура"},
                {"ИтогиПоЗаписямРегистра", "ДатаВремя"},
                {"ПредопределенноеЗначение", "ГруппыНоменклатуры"},
                {"Вариант", "ВидыОпераций"},
                {"Перечисление", "Property"},
                {Type1C.Счет, "Счета"},
                {"ТипПодразделения", "EnumRef.DivisionType"},
                {"Организация", "Организации"},
                {"Склад", "МестаХранения"},
                {"Касса", "Кассы"}
            };
            // Recreated on each construction, replacing any table an earlier instance left in the
            // static field.
            adaptedFieldNames = new Dictionary<string, string>();
        }

        /// <summary>
        /// Writes the whole exchange file to the given path, replacing any existing file. The
        /// catalog calls inside the try must keep their order, because each later writer looks up
        /// codes stored by earlier ones. A missing code in a catalog writer throws out of this
        /// method, and the finally block still flushes and closes the file.
        /// </summary>
        public void WriteXml(string file)
        {
            // Encoding.UTF8 makes the writer emit a byte order mark at the start of the file.
            var settings = new XmlWriterSettings {Encoding = Encoding.UTF8, ConformanceLevel = ConformanceLevel.Auto};
            xmlWriter = XmlWriter.Create(file, settings);
            // Opens the root element in the exchange namespace. It stays open until the
            // WriteEndElement after WriteDocuments, so every object is written inside it.
            xmlWriter.WriteStartElement("V8Exch", "_1CV8Data", "http://www.1c.ru/V8/Exchange");
            xmlWriter.WriteAttributeString("xmlns", "V8Exch", null, "http://www.1c.ru/V8/Exchange");
            // The export time and both period bounds use the sortable s format,
            // yyyy-MM-ddTHH:mm:ss, with no offset.
            xmlWriter.WriteAttributeString("date", DateTime.Now.ToString("s"));
            var filter = exporter.OperationsFilter;
            // Values must be an object array whose first two entries are the period start and end,
            // each a DateTime or null. A null start becomes DateTime.MinValue and a null end
            // DateTime.MaxValue, so an open period is written as the full date range.
            var periodBegin = (DateTime) (((object[]) filter.Values)[0] ?? DateTime.MinValue);
            var periodEnd = (DateTime) (((object[]) filter.Values)[1] ?? DateTime.MaxValue);
            xmlWriter.WriteAttributeString("periodStart", periodBegin.ToString("s"));
            xmlWriter.WriteAttributeString("periodEnd", periodEnd.ToString("s"));
            xmlWriter.WriteAttributeString("configName", "Управление торговлей, редакция 7.7");
            xmlWriter.WriteAttributeString("configVersion", "ed.7.7.01.97_Update.7.7.01.96");
            xmlWriter.WriteAttributeString("configPresentation", "Управление торговлей");
            xmlWriter.WriteAttributeString("defaultDataPresentation", string.Empty);
            xmlWriter.Flush();
            string rawData;
            // The header is an embedded resource read in full. If no resource has this name,
            // GetManifestResourceStream returns null and the StreamReader constructor throws
            // before any catalog is written.
            var name = string.Format("Warehouse.Exchange.Accounting.To1C.Xml.HeaderMessageNumber.xml");
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            using (stream)
            using (var reader = new StreamReader(stream))
            {
                rawData = reader.ReadToEnd();
            }
            // The header text goes in as is, with no escaping, right after the root's attributes,
            // so it has to be well-formed XML on its own.
            xmlWriter.WriteRaw(rawData);
            xmlWriter.Flush();
            try
            {
                // Price types come first because locations and sale and waste documents refer to
                // them.
                WritePriceTypes();
                // VAT rates must come before items, cash orders and retail payments, which look up
                // vatsExportedCodes.
                WriteVats();
                WriteVatCalculationModes();
                // Units and currencies must exist before WriteItems looks them up by unit name and
                // by currency code.
                WriteMeasures();
                WriteCurrencies();
                // Groups come before partners and items because both resolve their Parent through
                // the group dictionaries.
                WriteGroups();
                WritePartners();
                WriteLocations();
                WriteItems();
                // Documents come last; they refer to partners, locations, items, currencies, VAT
                // rates, VAT modes and price types.
                WriteDocuments();
                xmlWriter.WriteEndElement();
            }
            finally
            {
                // Runs on success and on failure, so the file is closed even when a catalog lookup
                // throws.
                xmlWriter.Flush();
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// Writes the single price type under DEFAULT_PRICE_CODE. Locations and documents all use
        /// that code, so they all point to this one object.
        /// </summary>
        private void WritePriceTypes()
        {
            pricesExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var price1C = new PriceType1C
            {
                Code = ModelCodes.DEFAULT_PRICE_CODE,
                Name = "Основная цена"
            };
            WritePriceType(price1C);
        }

        /// <summary>
        /// Writes one price-type object whose Ref property carries both the code and the object's
        /// number. It then stores the reference fragment under the code; as the first object after
        /// the header it gets number 1, giving &lt;Ref&gt;1&lt;/Ref&gt; followed by the code.
        /// </summary>
        private void WritePriceType(PriceType1C price)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.ВидЦен],
                propsTypes[objectTypes[Type1C.ВидЦен]]);
            xmlObjectWritter.WriteProperty("Ссылка", "Item", price.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("ИзменениеЗапрещено", "Boolean", price.Name, null);
            xmlObjectWritter.WriteProperty("ВерсияДанных", "String", price.Name, null);
            xmlObjectWritter.WriteObjectEndElement();
            // Indexer assignment, so a repeated code replaces the earlier entry instead of
            // throwing.
            pricesExportedCodes[price.Code] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter.ToString(CultureInfo.InvariantCulture), price.Code);
        }

        /// <summary>
        /// Writes the single VAT calculation mode under DEFAULT_PRICE_CODE. Purchase, sale, return
        /// and waste documents refer to it through that code.
        /// </summary>
        private void WriteVatCalculationModes()
        {
            vatModeExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var vatCalculationMode1C = new VATCalculationMode1C
            {
                Code = ModelCodes.DEFAULT_PRICE_CODE,
                Name = "НДС Выделить в документах",
                VATIncluded = ModelCodes.DEFAULT_PRICE_CODE
            };
            WriteVatCalculationMode(vatCalculationMode1C);
        }

        /// <summary>
        /// Writes the mode object with a link block that holds its number and two properties. It
        /// then records a fragment that carries both the Ref number and the VATIncluded value.
        /// </summary>
        private void WriteVatCalculationMode(VATCalculationMode1C vatCalc)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.ВидНДС], propsTypes[objectTypes[Type1C.ВидНДС]]);
            xmlObjectWritter.WriteLinkStartElement(objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("Вид", objectTypes[Type1C.СтавкаНДС], null, null);
            xmlObjectWritter.WriteProperty("Выделять", "Boolean", vatCalc.VATIncluded, null);
            xmlObjectWritter.WriteLinkEndElement();
            xmlObjectWritter.WriteProperty("Код", "Boolean", vatCalc.Code, null);
            xmlObjectWritter.WriteProperty("Наименование", "String", vatCalc.Name, null);
            xmlObjectWritter.WriteObjectEndElement();
            // Add, unlike the indexer the other writers use, throws on a repeated code; this
            // writer is reached once per export.
            vatModeExportedCodes.Add(vatCalc.Code, string.Format("<Ref>{0}</Ref><Included_x0020_VAT>{1}</Included_x0020_VAT>", objectsCounter.ToString(CultureInfo.InvariantCulture), vatCalc.VATIncluded));
        }

        /// <summary>
        /// Writes every partner after the partner groups exist. Address joins City and Address with
        /// a comma, so a null City gives a value starting with ", ". Parent is the prefix plus
        /// |GroupId| + 100000; for example, GroupId -3 gives the prefix followed by 100003.
        /// </summary>
        private void WritePartners()
        {
            partnersExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            // Union merges the two queries and drops entries that compare equal under Partner's
            // equality.
            foreach (var uni in Partner.GetAll(null, null, false).Union(Partner.GetAll(int.MinValue, null, false)))
                WriteObjectPartners(new Partner1C
                {
                    Address = $"{uni.City}" + ", " + uni.Address,
                    Code = exporter.Prefix + GetCorrectCode(uni.Id, uni.Code),
                    FullName = uni.Name2,
                    MainContract = string.Empty,
                    Name = uni.Name,
                    Parent = exporter.Prefix + (Math.Abs(uni.GroupId) + 100000).ToString(CultureInfo.InvariantCulture),
                    PartnerKind = "Поставщик",
                    Phone = uni.Telephone,
                    PostAddress = $"{uni.City2}" + ", " + uni.Address2
                });
        }

        /// <summary>
        /// Writes one partner object. Its Parent lookup needs the code derived from GroupId to be a
        /// key written by WritePartnersGroups; otherwise KeyNotFoundException escapes to WriteXml.
        /// </summary>
        private void WriteObjectPartners(Partner1C s)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.Контрагент],
                propsTypes[objectTypes[Type1C.Контрагент]]);
            xmlObjectWritter.WriteProperty("Code", "Item", s.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("Address", "String", s.Address, null);
            xmlObjectWritter.WriteProperty("ВидКонтрагента", objectTypes[Type1C.Счет], s.PartnerKind, null);
            xmlObjectWritter.WriteProperty("DocSetting", "Boolean", "", null);
            xmlObjectWritter.WriteProperty("EMail_Address", "String", "", null);
            xmlObjectWritter.WriteProperty("Site_Address", "String", "", null);
            xmlObjectWritter.WriteProperty("ФактАдресМагазина", "String", "", null);
            xmlObjectWritter.WriteProperty("ОсновнойДоговорКонтрагента", objectTypes["ДоговорКонтрагента"], s.MainContract, null);
            xmlObjectWritter.WriteProperty("НаименованиеПолное", "String", s.FullName, null);
            xmlObjectWritter.WriteProperty("Phone", "String", s.Phone, null);
            xmlObjectWritter.WriteProperty("PostAddress", "String", s.PostAddress, null);
            xmlObjectWritter.WriteProperty("Description", "String", s.Name, null);
            xmlObjectWritter.WriteProperty("ПометкаУдаления", "Boolean", "", null);
            xmlObjectWritter.WritePropertyRaw("Parent", objectTypes[Type1C.Контрагент], partnersGroupsExportedCodes[s.Parent]);
            xmlObjectWritter.WriteObjectEndElement();
            // Stored under the prefixed code that documents later build with GetCorrectCode. The
            // same exporter settings drive both, so the keys agree.
            partnersExportedCodes[s.Code] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter.ToString(CultureInfo.InvariantCulture), s.Code);
        }

        /// <summary>
        /// Writes one VAT rate per VAT group, keyed by the group Id as text. It then writes a fixed
        /// no-VAT rate under NO_VAT_CODE, which cash orders and retail payments refer to.
        /// </summary>
        private void WriteVats()
        {
            vatsExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var vats = VATGroup.GetAll();
            foreach (var vat in vats)
                WriteVat(new VAT1C
                {
                    Code = vat.Id.ToString(CultureInfo.InvariantCulture),
                    Name = vat.Name,
                    VATValue = vat.TotalVatValue.ToString(CultureInfo.InvariantCulture)
                });
            // Written last and with an empty rate, which WriteVat stores in a separate fragment
            // format.
            WriteVat(new VAT1C {Code = ModelCodes.NO_VAT_CODE, Name = ModelStrings.withoutVatGroup, VATValue = string.Empty});
        }

        /// <summary>
        /// Writes one rate object; its Ставка property carries the object's number.
        /// </summary>
        private void WriteVat(VAT1C vat)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.СтавкаНДС],
                propsTypes[objectTypes[Type1C.СтавкаНДС]]);
            xmlObjectWritter.WriteProperty("Ставка", "Decimal", vat.VATValue, objectsCounter.ToString(CultureInfo.InvariantCulture), true);
            xmlObjectWritter.WriteProperty("Code", "Item", vat.Code, null);
            xmlObjectWritter.WriteProperty("Description", "String", vat.Name, null);
            xmlObjectWritter.WriteObjectEndElement();
            // When VATValue is empty, as for the no-VAT rate, the object number fills both
            // elements; otherwise the amount element holds the rate text.
            vatsExportedCodes[vat.Code] = vat.VATValue == string.Empty ? string.Format("<Ref>{0}</Ref><VAT_x0020_amount>{0}</VAT_x0020_amount>", objectsCounter.ToString(CultureInfo.InvariantCulture)) : string.Format("<Ref>{0}</Ref><VAT_x0020_amount>{1}</VAT_x0020_amount>", objectsCounter.ToString(CultureInfo.InvariantCulture), vat.VATValue);
        }

        /// <summary>
        /// Writes every item of the Product and Good types as a catalog entry. Each one resolves
        /// its group, VAT rate, currency and unit from dictionaries filled earlier.
        /// </summary>
        private void WriteItems()
        {
            itemsExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var items = Item.GetAll(null, null, false, true, true, ItemType.Product, ItemType.Good);
            foreach (var item in items)
            {
                // MeasureCode is the unit name upper-cased the same way WriteMeasures builds its
                // keys. VATValue is the VAT group Id as text, matching the WriteVats keys. Items
                // with IsRecipe get a different nomenclature type.
                WriteItem(new Item1C()
                {
                    Code = exporter.Prefix + GetCorrectCode(item.Id, item.Code),
                    CurrencyCode = ModelCodes.DEFAULT_PRICE_CODE,
                    FullName = item.Name2,
                    IsGroup = "false",
                    ItemType = "Товар",
                    MeasureCode = item.MUnit.ToUpper(),
                    NomenclatureKind = string.Empty,
                    NomenclatureType = item.IsRecipe ? "ТоварКомиссионный" : "Товар",
                    Parent = exporter.Prefix + (Math.Abs(item.GroupId) + 100000).ToString(CultureInfo.InvariantCulture),
                    VATValue = item.VatGroupId.ToString(CultureInfo.InvariantCulture)
                });
            }
        }

        /// <summary>
        /// Writes one item object. The four raw lookups throw KeyNotFoundException when a
        /// referenced group, VAT rate, currency or unit is missing, and nothing in this path
        /// catches the exception.
        /// </summary>
        private void WriteItem(Item1C i)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.Номенклатура],
                propsTypes[objectTypes[Type1C.Номенклатура]]);
            xmlObjectWritter.WriteProperty("Ref", "Item", i.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("Description", "String", i.FullName, null);
            xmlObjectWritter.WriteProperty("IsFolder", "Boolean", i.IsGroup, null);
            // Items and item groups share one catalog kind, so an item's Parent is a folder
            // written by WriteGroup.
            xmlObjectWritter.WritePropertyRaw("Parent", objectTypes[Type1C.Номенклатура], itemsGroupsExportedCodes[i.Parent]);
            xmlObjectWritter.WriteProperty("ВидНоменклатуры", "Value", i.NomenclatureType, null);
            xmlObjectWritter.WriteProperty("ТипАртикула", "Value", i.ItemType, null);
            xmlObjectWritter.WritePropertyRaw("СтавкаНДС", objectTypes[Type1C.СтавкаНДС], vatsExportedCodes[i.VATValue]);
            xmlObjectWritter.WriteProperty("НаименованиеПолное", "String", i.FullName, null);
            // The currency is looked up under DEFAULT_PRICE_CODE, so it is the one whose source Id
            // text equals that code.
            xmlObjectWritter.WritePropertyRaw("Валюта", objectTypes[Type1C.Валюта], currenciesExportedCodes[i.CurrencyCode]);
            xmlObjectWritter.WritePropertyRaw("ЕдиницаИзмерения", objectTypes[Type1C.ЕдиницаИзмерения], measuresExportedCodes[i.MeasureCode]);
            xmlObjectWritter.WriteProperty("ВидНоменклатуры", "Value", i.NomenclatureKind, null);
            xmlObjectWritter.WriteObjectEndElement();
            // Document lines look items up by this prefixed code, built by the same GetCorrectCode
            // call from item Id and code.
            itemsExportedCodes[i.Code] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter.ToString(CultureInfo.InvariantCulture), i.Code);
        }

        /// <summary>
        /// Writes each location as an organisation division, and binds every one of them to the
        /// default price type.
        /// </summary>
        private void WriteLocations()
        {
            locationsExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var locations = Location.GetAll(null, null, true);
            foreach (var loc in locations)
                WriteObject(new Object1C
                {
                    Code = exporter.Prefix + GetCorrectCode(loc.Id, loc.Code),
                    Name = loc.Name,
                    Type = "Склад",
                    PriceType = ModelCodes.DEFAULT_PRICE_CODE
                });
        }

        /// <summary>
        /// Writes one location object; its price type must already be in pricesExportedCodes.
        /// </summary>
        private void WriteObject(Object1C o)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.ПодразделениеОрганизаций],
                propsTypes[objectTypes[Type1C.ПодразделениеОрганизаций]]);
            xmlObjectWritter.WriteProperty("Ref", "Item", o.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("Description", "String", o.Name, null);
            xmlObjectWritter.WriteProperty("ТипПодразделения", objectTypes["ТипПодразделения"], o.Type, null);
            xmlObjectWritter.WriteProperty("ЛКУПодразделение", objectTypes["Булево"], string.Empty, null);
            xmlObjectWritter.WritePropertyRaw("ВидЦены", objectTypes[Type1C.ВидЦен], pricesExportedCodes[o.PriceType]);
            xmlObjectWritter.WriteObjectEndElement();
            // Documents reach locations through ObjectID and, for transfers, also through
            // PartnerID. Both are built with GetCorrectCode from a location Id and code.
            locationsExportedCodes[o.Code] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter.ToString(CultureInfo.InvariantCulture), o.Code);
        }

        /// <summary>
        /// Writes one unit object per stored unit. The checks below run in sequence and each match
        /// overwrites Code and Name, so the last matching check wins. FullName keeps the whole
        /// upper-cased name, which items use as their lookup key.
        /// </summary>
        private void WriteMeasures()
        {
            measuresExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var measures = MeasUnit.GetAll();
            foreach (var meas in measures)
            {
                // Code, Name and FullName all start as the upper-cased name; a unit that matches
                // none of the checks keeps that name as its code.
                var o = new Measure1C {Code = meas.Name.ToUpper(), Name = meas.Name.ToUpper(), FullName = meas.Name.ToUpper()};
                // Each check lower-cases FullName again, so matching ignores the case of the
                // stored name.
                if (o.FullName.ToLower().Contains(ModelStrings.mUnitKgLowLev))
                {
                    o.Code = "ex-0";
                    o.Name = ModelStrings.mUnitKgLowLev;
                }
                if (o.FullName.ToLower().Contains("литр"))
                {
                    o.Code = "ex-1";
                    o.Name = "литр";
                }
                if (o.FullName.ToLower().Contains("пачка"))
                {
                    o.Code = "ex-2";
                    o.Name = "пачка";
                }
                if (o.FullName.ToLower().Contains("упак."))
                {
                    o.Code = "ex-3";
                    o.Name = "упак.";
                }
                if (o.FullName.ToLower().Contains("шт"))
                {
                    o.Code = "ex-4";
                    o.Name = "шт";
                }
                // This check also matches every name containing кв. м.; the next check overrides
                // it and gives such names ex-6.
                if (o.FullName.ToLower().Contains("м."))
                {
                    o.Code = "ex-5";
                    o.Name = "м.";
                }
                if (o.FullName.ToLower().Contains("кв. м."))
                {
                    o.Code = "ex-6";
                    o.Name = "кв. м.";
                }
                if (o.FullName.ToLower().Contains("une"))
                {
                    o.Code = "ex-1";
                    o.Name = "une";
                }
                if (o.FullName.ToLower().Contains(ModelStrings.mUnitKw))
                {
                    o.Code = "ex-8";
                    o.Name = ModelStrings.mUnitKw;
                }
                if (o.FullName.ToLower().Contains(ModelStrings.mUnitRulon))
                {
                    o.Code = "ex-9";
                    o.Name = ModelStrings.mUnitRulon;
                }
                WriteMeasure(o);
            }
        }

        /// <summary>
        /// Writes one unit and keys its fragment by FullName. If two stored names upper-case to the
        /// same text, only the last object written stays in the dictionary.
        /// </summary>
        private void WriteMeasure(Measure1C measure)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.ЕдиницаИзмерения],
                propsTypes[objectTypes[Type1C.ЕдиницаИзмерения]]);
            xmlObjectWritter.WriteProperty("Ref", "Item", measure.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("Description", "String", measure.Name, null);
            xmlObjectWritter.WriteProperty("НаименованиеПолное", "String", measure.FullName, null);
            xmlObjectWritter.WriteObjectEndElement();
            measuresExportedCodes[measure.FullName] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter, measure.Code);
        }

        /// <summary>
        /// Item groups and partner groups go into two separate dictionaries. The order between the
        /// two calls does not matter, but both must come before items and partners.
        /// </summary>
        private void WriteGroups()
        {
            WriteItemsGroups();
            WritePartnersGroups();
        }

        /// <summary>
        /// Writes the item-group tree in two passes. The first pass maps each group's hierarchical
        /// Code to its exported code, the prefix plus Id + 100000. The second writes the groups and
        /// finds each parent by cutting the last three characters off the child's Code.
        /// </summary>
        private void WriteItemsGroups()
        {
            itemsGroupsExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            // Local map from source group Code to exported code. It is seeded with an empty key so
            // that top-level groups, whose parent code is empty, get an empty Parent.
            var gExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var itemsGroups = ItemsGroup.GetAllFlat();
            // Add throws if two groups share the same Code.
            foreach (var zz in itemsGroups)
                gExportedCodes.Add(zz.Code, exporter.Prefix + (zz.Id + 100000).ToString());
            // Groups are written in GetAllFlat order, and WriteGroup looks the parent up among
            // groups already written, so a parent must come before its children. For example, a
            // group with Code 001002 and Id 7 gets the prefix followed by 100007, and its parent
            // code is 001.
            foreach (var z in ItemsGroup.GetAllFlat())
                WriteGroup(new Group1C
                {
                    Code = exporter.Prefix + (z.Id + 100000).ToString(),
                    Name = z.Name,
                    IsGroup = ModelCodes.DEFAULT_PRICE_CODE,
                    Parent = gExportedCodes[GetParentCode(z.Code)]
                });
        }

        /// <summary>
        /// Writes one group as a folder of the item catalog. Its code goes into
        /// itemsGroupsExportedCodes so that child groups and items can find it.
        /// </summary>
        private void WriteGroup(Group1C b)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.Номенклатура],
                propsTypes[objectTypes[Type1C.Номенклатура]]);
            xmlObjectWritter.WriteProperty("Ref", "Item", b.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("Description", "String", b.Name, null);
            xmlObjectWritter.WriteProperty("IsFolder", "Boolean", b.IsGroup, null);
            xmlObjectWritter.WritePropertyRaw("Parent", objectTypes[Type1C.Номенклатура], itemsGroupsExportedCodes[b.Parent]);
            xmlObjectWritter.WriteObjectEndElement();
            itemsGroupsExportedCodes[b.Code] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter.ToString(CultureInfo.InvariantCulture), b.Code);
        }

        /// <summary>
        /// Uses the same two-pass scheme as WriteItemsGroups for the partner catalog, and reads one
        /// query result for both passes.
        /// </summary>
        private void WritePartnersGroups()
        {
            partnersGroupsExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var gExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var groups = PartnersGroup.GetAllFlat();
            foreach (var g in groups)
                gExportedCodes.Add(g.Code, exporter.Prefix + (g.Id + 100000).ToString(CultureInfo.InvariantCulture));
            foreach (var g in groups)
                WriteGroupPartners(new Group1C
                {
                    Code = exporter.Prefix + (g.Id + 100000).ToString(CultureInfo.InvariantCulture),
                    Name = g.Name,
                    IsGroup = ModelCodes.DEFAULT_PRICE_CODE,
                    Parent = gExportedCodes[GetParentCode(g.Code)]
                });
        }

        /// <summary>
        /// Writes one partner group as a folder of the partner catalog; child groups and partners
        /// find it in partnersGroupsExportedCodes.
        /// </summary>
        private void WriteGroupPartners(Group1C g)
        {
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypes[Type1C.Контрагент],
                propsTypes[objectTypes[Type1C.Контрагент]]);
            xmlObjectWritter.WriteProperty("Ref", "Item", g.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("Description", "String", g.Name, null);
            xmlObjectWritter.WriteProperty("IsFolder", "Boolean", g.IsGroup, null);
            xmlObjectWritter.WritePropertyRaw("Parent", objectTypes[Type1C.Контрагент], partnersGroupsExportedCodes[g.Parent]);
            xmlObjectWritter.WriteObjectEndElement();
            partnersGroupsExportedCodes[g.Code] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter.ToString(CultureInfo.InvariantCulture), g.Code);
        }

        /// <summary>
        /// Writes every currency, initially coded by its Id as text.
        /// </summary>
        private void WriteCurrencies()
        {
            currenciesExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            var currencies = Currency.GetAll();
            foreach (var curency in currencies)
                WriteCurreny(new Currency1C
                {
                    Code = curency.Id.ToString(CultureInfo.InvariantCulture),
                    Name = curency.Name,
                    FullName = curency.Description
                });
        }

        /// <summary>
        /// Writes one currency. Two currencies recognised by name get their exported code, name and
        /// full name replaced. The dictionary key stays the original Id text captured before the
        /// switch, so items and documents go on looking currencies up by Id.
        /// </summary>
        private void WriteCurreny(Currency1C c)
        {
            var currencyCode = c.Code;
            switch (c.Name)
            {
                case ModelStrings.currency_uah:
                    c.Code = ModelCodes.UAH_CURENCY_CODE;
                    c.Name = ModelCodes.UAH_CURENCY_NAME;
                    c.FullName = ModelCodes.UAH_CURENCY_FULL_NAME;
                    break;
                case ModelStrings.currency_usd:
                    c.Code = "USD";
                    c.Name = ModelStrings.currency_usd;
                    break;
            }
            var xmlObjectWritter = new XMLObject(xmlWriter);
            xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture),
                objectTypes[Type1C.Валюта],
                propsTypes[objectTypes[Type1C.Валюта]]);
            xmlObjectWritter.WriteProperty("Ref", "Item", c.Code, objectsCounter.ToString(CultureInfo.InvariantCulture));
            xmlObjectWritter.WriteProperty("DefaultValuteSetting", "Boolean", string.Empty, null);
            xmlObjectWritter.WriteProperty("Description", "String", c.Name, null);
            xmlObjectWritter.WriteProperty("ДробнаяЧастьВНацПредставлении", "String", string.Empty, null);
            xmlObjectWritter.WriteProperty("НаименованиеПолное", "String", c.FullName, null);
            xmlObjectWritter.WriteObjectEndElement();
            // The key is the original Id; the value carries the code after the Ref number,
            // replaced if the switch matched.
            currenciesExportedCodes[currencyCode] = string.Format("<Ref>{0}</Ref>{1}", objectsCounter.ToString(CultureInfo.InvariantCulture), c.Code);
        }

        /// <summary>
        /// Returns a group's parent code by dropping its last three characters: 001002 gives 001,
        /// and 001 gives an empty string, meaning top level. Codes of three characters or fewer
        /// count as top level, and a null code throws.
        /// </summary>
        private string GetParentCode(string fullCode)
        {
            if (fullCode.Length > 3)
                return fullCode.Substring(0, (fullCode.Length - 3));
            return string.Empty;
        }

        /// <summary>
        /// Writes operation documents first, then cash entries and production when their types are
        /// selected; all three paths end in WriteDocument.
        /// </summary>
        private void WriteDocuments()
        {
            documentsExportedCodes = new Dictionary<string, string> {{string.Empty, string.Empty}};
            WriteOperationDocuments();
            // Only PAY_IN in the selection enables cash documents. The entries then written
            // include both income and outgoing ones, and each is typed by its own direction.
            if (exporter.DocumentTypesToExport.Contains(OperationType.PAY_IN))
                WriteCashBookDocuments();
            if (exporter.DocumentTypesToExport.Contains(OperationType.PRODUCTION))
                WriteComplexProductionDocuments();
        }

        /// <summary>
        /// Turns cash-book entries from the export period into cash orders, and skips every entry
        /// for which CheckExistsLocationForCashBookRecord returns true.
        /// </summary>
        private void WriteCashBookDocuments()
        {
            // Copies the logic, values and validity of the operations filter onto the cash entry
            // date field, so cash entries use the same period as operations.
            var filter = new DataFilter(exporter.OperationsFilter.Logic, (DbField) DataField.CashEntryDate)
            {
                Values = (object[]) exporter.OperationsFilter.Values,
                IsValid = exporter.OperationsFilter.IsValid
            };
            var cashBookEntrys = CashBookEntry.GetAll(new DataQuery(filter));
            foreach (var cashBookEntry in cashBookEntrys)
                if (!CheckExistsLocationForCashBookRecord(cashBookEntry))
                {
                    var doc = new Document1C {Items = new List<DocumentItem>()};
                    // Income entries become PAY_IN and all others become PAY_OUT. That choice sets
                    // both the object kind and the fields WriteDocument writes.
                    var direction = cashBookEntry.PaymentDirection == TurnoverDirection.Income
                        ? OperationType.PAY_IN
                        : OperationType.PAY_OUT;
                    // The number is the direction's integer value, an underscore and the entry
                    // number; a direction value of 5 and entry number 12 give 5_12.
                    doc.Number = ((int) direction).ToString("0") + cashBookEntry.Number.ToString("_0");
                    // The date part comes from Date and the time of day from TimeStamp, giving
                    // yyyy-MM-ddTHH:mm:ss.
                    doc.Date = cashBookEntry.Date.ToString("yyyy-MM-dd") + cashBookEntry.TimeStamp.ToString("'T'HH\\:mm\\:ss");
                    doc.Comments = cashBookEntry.Description;
                    doc.Contract = string.Empty;
                    doc.ObjectID = exporter.Prefix + GetCorrectCode(cashBookEntry.LocationId, cashBookEntry.LocationCode);
                    doc.OutgoingOperationType = "Реализация товаров и услуг";
                    // PAY_OUT orders look this PartnerID up in partnersExportedCodes, so the
                    // prefixed DEFAULT_PRICE_CODE must be a partner code; otherwise the document
                    // is dropped.
                    doc.PartnerID = exporter.Prefix + ModelCodes.DEFAULT_PRICE_CODE;
                    doc.PriceType = ModelCodes.DEFAULT_PRICE_CODE;
                    doc.Rate = ModelCodes.DEFAULT_PRICE_CODE;
                    doc.DocType = direction;
                    doc.Currency = ModelCodes.DEFAULT_PRICE_CODE;
                    // Amount is formatted with the invariant culture, so the cash sum uses a
                    // period as decimal separator. Operation lines, by contrast, use the current
                    // culture.
                    doc.Sum = cashBookEntry.Amount.ToString(CultureInfo.InvariantCulture);
                    WriteDocument(doc);
                }
        }

        /// <summary>
        /// Returns true, which makes the caller skip the entry, in two cases. The first is when the
        /// second comma-separated part of the description is the name of an existing partner. The
        /// second is when some space-separated word holds exactly ten digits that parse as an int,
        /// and either an operation with that number exists or the word itself is ten characters
        /// long.
        /// </summary>
        private static bool CheckExistsLocationForCashBookRecord(CashBookEntry cashBookEntry)
        {
            var partnerName = cashBookEntry.Description;
            // For example, the description "Payment, Supplier A" has Supplier A as its second
            // part, which is then looked up by name.
            if (partnerName.Split(',').Length > 1 && !string.IsNullOrEmpty(partnerName.Split(',')[1].Trim()))
            {
                var partner = Partner.GetByName(partnerName.Split(',')[1].Trim());
                if (partner != null)
                    return true;
            }
            // A null description throws at the first Split above; here each word is reduced to its
            // digits alone.
            foreach (var str in partnerName.Split(' '))
            {
                var strnumber = new string(str.Where(c => char.IsDigit(c)).ToArray());
                // Ten digits parse only up to 2147483647, the int maximum, so a word such as
                // 3000000000 fails TryParse and is not counted. A word like 12-34-567890 gives ten
                // digits and counts only if an operation with that Id exists, since the word
                // itself is twelve characters long.
                if (!string.IsNullOrEmpty(strnumber) && int.TryParse(strnumber, out int longResult) && strnumber.Length == 10)
                    if (Operation.CheckExistsById(null, longResult) || str.Length == 10)
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Collects the operations of each selected type through the export filter and turns each
        /// one into a Document1C with one line per detail. Only operations with at least one line
        /// are written.
        /// </summary>
        private void WriteOperationDocuments()
        {
            var documentsOperations = new List<Operation>();
            if (exporter.DocumentTypesToExport.Contains(OperationType.PURCHASE))
                documentsOperations.AddRange(Purchase.GetAll(new DataQuery(exporter.OperationsFilter), OperationDocumentState.Any));
            if (exporter.DocumentTypesToExport.Contains(OperationType.SALE))
                documentsOperations.AddRange(
                    Sale<SaleDetail>.GetAll(new DataQuery(exporter.OperationsFilter), OperationType.Any, OperationDocumentState.Any));
            if (exporter.DocumentTypesToExport.Contains(OperationType.WASTE))
                documentsOperations.AddRange(AdvancedOperations.Business.Operations.Waste.GetAll(new DataQuery(exporter.OperationsFilter)));
            if (exporter.DocumentTypesToExport.Contains(OperationType.STOCK_TAKING))
                documentsOperations.AddRange(StockTaking.GetAll(new DataQuery(exporter.OperationsFilter)));
            if (exporter.DocumentTypesToExport.Contains(OperationType.TRANSFER))
                documentsOperations.AddRange(Transfer.GetAll(new DataQuery(exporter.OperationsFilter)));
            if (exporter.DocumentTypesToExport.Contains(OperationType.WRITE_OFF))
                documentsOperations.AddRange(AdvancedOperations.Business.Operations.WriteOff.GetAll(new DataQuery(exporter.OperationsFilter)));
            if (exporter.DocumentTypesToExport.Contains(OperationType.RETURN))
                documentsOperations.AddRange(AdvancedOperations.Business.Operations.Return.GetAll(new DataQuery(exporter.OperationsFilter)));
            foreach (var operation in documentsOperations)
            {
                var direction = operation.OperationType;
                var operationNumber = operation.Id;
                // A transfer's goods enter its target location, which GetAll does not read; the
                // operation's own location is the one they leave.
                var target = operation is Transfer ? Location.GetById(Transfer.GetById(operation.Id).TargetLocationId) : null;
                // For a transfer, ObjectID is the target location and PartnerID the source
                // location, which WriteDocument writes as receiver and sender. Other types use the
                // operation's own location and its partner's code, the partner Id taken as
                // absolute.
                var doc = new Document1C
                {
                    Items = new List<DocumentItem>(),
                    Number = ((int) direction).ToString("0") + operationNumber.ToString("_0"),
                    Date = operation.Date.ToString("yyyy-MM-dd") + operation.TimeStamp.ToString("'T'HH\\:mm\\:ss"),
                    Comments = operation.Note,
                    Contract = string.Empty,
                    IncomingInvoivceDateAndNumber = "0001-01-01T00:00:00",
                    IncomingNumber = string.Empty,
                    IncomingOperationType = direction == OperationType.RETURN ? "Возврат товаров поставщиком" : "Реализация товаров и услуг",
                    OutgoingOperationType = direction == OperationType.WASTE ? "Возврат товаров поставщиком" : "Реализация товаров и услуг",
                    ObjectID = exporter.Prefix + (target != null ? GetCorrectCode(target.Id, target.Code) : GetCorrectCode(operation.LocationId, operation.LocationCode)),
                    PartnerID =
                        (direction == OperationType.TRANSFER_FROM_DIVISION_TO_DIVISION || direction == OperationType.TRANSFER)
                            ? exporter.Prefix + GetCorrectCode(operation.LocationId, operation.LocationCode)
                            : exporter.Prefix + GetCorrectCode(Math.Abs(operation.PartnerId), operation.PartnerCode),
                    VATCalculationMode = ModelCodes.DEFAULT_PRICE_CODE,
                    PriceType = ModelCodes.DEFAULT_PRICE_CODE,
                    Rate = ModelCodes.DEFAULT_PRICE_CODE,
                    DocType = direction,
                    Currency = ModelCodes.DEFAULT_PRICE_CODE
                };
                // sr totals the Sum column and svoz the SumOut column, each built from the rounded
                // line texts.
                double sr = 0;
                double preturn = 0;
                double svoz = 0;
                operation.LoadDetails(false, null);
                foreach (var s in operation.DetailsBase)
                {
                    // Prices and sums are formatted with the current culture. Sum uses PriceIn
                    // when Sign is 1 and PriceOut otherwise. For example, quantity 3, PriceIn 2.5,
                    // PriceOut 4 and Sign 1 give Sum 7.50, SumIn 7.50 and SumOut 12.00 in a
                    // culture with a period separator.
                    var item = new DocumentItem()
                    {
                        Code = exporter.Prefix + GetCorrectCode(s.ItemId, s.ItemCode),
                        CustomDeclaration = string.Empty,
                        PriceIn = s.PriceIn.ToString("0.00"),
                        PriceOut = s.PriceOut.ToString("0.00"),
                        Qtty = s.Quantity.ToString("0.000"),
                        Sum = ((s.Sign == 1 ? s.PriceIn : s.PriceOut) * s.Quantity).ToString("0.00"),
                        SumIn = (s.PriceIn * s.Quantity).ToString("0.00"),
                        SumOut = (s.PriceOut * s.Quantity).ToString("0.00"),
                        VATIn = (s.VatIn * s.Quantity).ToString("0.00"),
                        VATOut = (s.VatOut * s.Quantity).ToString("0.00")
                    };
                    doc.Items.Add(item);
                    sr = sr + Convert.ToDouble(item.Sum);
                    preturn = preturn + Convert.ToDouble(item.SumIn);
                    svoz = svoz + Convert.ToDouble(item.SumOut);
                }
                doc.Sum = sr.ToString("0.00");
                doc.SumOut = svoz.ToString("0.00");
                // An operation with no detail lines produces no document.
                if (doc.Items.Count > 0)
                    WriteDocument(doc);
            }
        }

        /// <summary>
        /// Writes each complex production as one document. Its product lines are scaled by the
        /// ratio of ingredient quantity to product quantity, and one more line is added for the
        /// produced item.
        /// </summary>
        private void WriteComplexProductionDocuments()
        {
            var complexOperations = ComplexProduction.GetAll(new DataQuery(exporter.OperationsFilter));
            foreach (ComplexProduction complexOperation in complexOperations)
            {
                var dtype = complexOperation.OperationType;
                double productsQuantity = complexOperation.Products.Sum(x => x.Quantity);
                // Operations whose products total zero, as judged by Number.IsZero, are skipped.
                // This keeps the division below from dividing by zero and ensures Products is not
                // empty when Products[0] is read.
                if (Number.IsZero(productsQuantity))
                    continue;

                var doc = new Document1C {Items = new List<DocumentItem>()};
                // The number is the prefix plus the Id padded to fifteen digits; Id 42 gives the
                // prefix followed by 000000000000042. Unlike other documents, it carries no type
                // value.
                var documentNumber = complexOperation.Id.ToString("000000000000000");
                doc.Number = exporter.Prefix + documentNumber;
                doc.Date = complexOperation.Date.ToString("yyyy-MM-dd") + complexOperation.TimeStamp.ToString("'T'HH\\:mm\\:ss");
                doc.Comments = complexOperation.Note;
                doc.Contract = string.Empty;
                doc.ObjectID = exporter.Prefix + GetCorrectCode(complexOperation.LocationId, complexOperation.LocationCode);
                doc.OutgoingOperationType = "Реализация товаров и услуг";
                doc.PartnerID = exporter.Prefix + ModelCodes.DEFAULT_PRICE_CODE;
                doc.PriceType = ModelCodes.DEFAULT_PRICE_CODE;
                doc.Rate = ModelCodes.DEFAULT_PRICE_CODE;
                doc.DocType = dtype;
                doc.Currency = ModelCodes.DEFAULT_PRICE_CODE;
                // The produced line takes the first product's item and the total ingredient
                // quantity; its price is filled in after the loop.
                var item = new DocumentItem
                {
                    Code = exporter.Prefix + GetCorrectCode(complexOperation.Products[0].ItemId, complexOperation.Products[0].ItemCode),
                    CustomDeclaration = "ПроизведенныйВЭтомДокументе",
                    Qtty = complexOperation.Ingredients.Sum(x => x.Quantity).ToString("0.000")
                };
                // K is total ingredients divided by total products. For example, products of 2 and
                // 3 with ingredients totalling 10 give K = 2, so a product of quantity 2 and
                // PriceIn 1.5 becomes a line of 4.000000 priced at 6.00.
                doc.K = complexOperation.Ingredients.Sum(x => x.Quantity) / productsQuantity;
                double sum = 0;
                foreach (var detail in complexOperation.Products)
                {
                    var item2 = new DocumentItem()
                    {
                        Code = exporter.Prefix + GetCorrectCode(detail.ItemId, detail.ItemCode), CustomDeclaration = "ИсходныйИзДругогоДокумента",
                        Qtty = (detail.Quantity * doc.K).ToString("0.000000"),
                        PriceIn = (detail.PriceIn * detail.Quantity * doc.K).ToString("0.00")
                    };
                    doc.Items.Add(item2);
                    sum = sum + Convert.ToDouble(item2.PriceIn);
                }
                // The produced line's price is the sum of the scaled product prices. It is added
                // last, so it follows the product lines in the table.
                item.PriceIn = (sum).ToString("0.00");
                doc.Items.Add(item);
                if (doc.Items.Count > 0)
                    WriteDocument(doc);
            }
        }

        /// <summary>
        /// Writes one document and its line table. The document is written to the file only once
        /// it is complete: any exception, for example a reference key missing from a code
        /// dictionary, drops the whole document, and the export continues with the next one.
        /// </summary>
        private void WriteDocument(Document1C d)
        {
            // Everything, the counter increment included, sits inside the try, so a dropped
            // document still uses up its object number.
            try
            {
                // COMPLEX_PRODUCTION has no entry of its own in the kind table, so it is written
                // as PRODUCTION.
                if (d.DocType == OperationType.COMPLEX_PRODUCTION)
                    d.DocType = OperationType.PRODUCTION;
                // The document is built in a string buffer with fragment conformance, so nothing
                // reaches the file until every lookup has succeeded.
                var buffer = new StringWriter();
                var documentWriter = XmlWriter.Create(buffer, new XmlWriterSettings {ConformanceLevel = ConformanceLevel.Fragment});
                var xmlObjectWritter = new XMLObject(documentWriter);
                xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture), objectTypeByDocumentType[d.DocType],
                    propsTypes[objectTypeByDocumentType[d.DocType]]);
                // The link block carries the object number together with the document's Номер and
                // Дата.
                xmlObjectWritter.WriteLinkStartElement(objectsCounter.ToString(CultureInfo.InvariantCulture));
                xmlObjectWritter.WriteProperty("Номер", "String", d.Number, null);
                xmlObjectWritter.WriteProperty("Дата", "Date", d.Date, null);
                xmlObjectWritter.WriteLinkEndElement();
                // Header fields depend on the type. Each raw lookup throws KeyNotFoundException
                // when the location, partner, currency, VAT mode or price type it needs was not
                // exported, and the catch below then drops the document.
                switch (d.DocType)
                {
                    case OperationType.PRODUCTION:
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        break;
                    case OperationType.PURCHASE:
                        xmlObjectWritter.WriteProperty("Договор", objectTypes["ДоговорКонтрагента"], d.Contract, null);
                        xmlObjectWritter.WriteProperty("Курс", "Decimal", d.Rate, null);
                        xmlObjectWritter.WritePropertyRaw("СтавкаНДСИтоги", objectTypes[Type1C.ВидНДС], vatModeExportedCodes[d.VATCalculationMode]);
                        xmlObjectWritter.WriteProperty("НомерНакладной", "String", d.IncomingNumber, null);
                        xmlObjectWritter.WriteProperty("ДатаИсходящегоДокумента", "String", d.IncomingInvoivceDateAndNumber, null);
                        xmlObjectWritter.WriteProperty("НаименованиеПоставщика", "String", string.Empty, null);
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                        // For purchases and returns, ВидОперации comes from IncomingOperationType,
                        // which WriteOperationDocuments chose by direction.
                        xmlObjectWritter.WriteProperty("ВидОперации", "EnumRef.DivisionType", d.IncomingOperationType, null);
                        xmlObjectWritter.WritePropertyRaw("Покупатель", objectTypes[Type1C.Контрагент], partnersExportedCodes[d.PartnerID]);
                        break;
                    case OperationType.SALE:
                        xmlObjectWritter.WriteProperty("Договор", objectTypes["ДоговорКонтрагента"], d.Contract, null);
                        xmlObjectWritter.WriteProperty("Курс", "Decimal", d.Rate, null);
                        xmlObjectWritter.WritePropertyRaw("СтавкаНДСИтоги", objectTypes[Type1C.ВидНДС], vatModeExportedCodes[d.VATCalculationMode]);
                        xmlObjectWritter.WritePropertyRaw("ВидЦены", objectTypes[Type1C.ВидЦен], pricesExportedCodes[d.PriceType]);
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                        // For sales and waste, ВидОперации comes from OutgoingOperationType, which
                        // WriteOperationDocuments chose by direction.
                        xmlObjectWritter.WriteProperty("ВидОперации", "EnumRef.DivisionType", d.OutgoingOperationType, null);
                        xmlObjectWritter.WritePropertyRaw("Покупатель", objectTypes[Type1C.Контрагент], partnersExportedCodes[d.PartnerID]);
                        xmlObjectWritter.WritePropertyRaw("Продавец", objectTypes[Type1C.Контрагент], partnersExportedCodes[d.PartnerID]);
                        break;
                    case OperationType.STOCK_TAKING:
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                        xmlObjectWritter.WriteProperty("ВидЦены", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WriteProperty("ХозОперация", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WriteProperty("ПодразделениеКомпании", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WriteProperty("ПодразделениеКомпанииОтправитель", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WriteProperty("ПодразделениеКомпанииПолучатель", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        break;
                    case OperationType.TRANSFER_FROM_DIVISION_TO_DIVISION:
                    case OperationType.TRANSFER:
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        // The sender comes from PartnerID and the receiver from ObjectID;
                        // WriteOperationDocuments set both as location codes.
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеОтправитель", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.PartnerID]);
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеПолучатель", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                        xmlObjectWritter.WriteProperty("ХозОперация", "Decimal", "Перемещение", null);
                        break;
                    case OperationType.RETURN:
                        xmlObjectWritter.WriteProperty("Договор", objectTypes["ДоговорКонтрагента"], d.Contract, null);
                        xmlObjectWritter.WriteProperty("Курс", "Decimal", d.Rate, null);
                        xmlObjectWritter.WritePropertyRaw("СтавкаНДСИтоги", objectTypes[Type1C.ВидНДС], vatModeExportedCodes[d.VATCalculationMode]);
                        xmlObjectWritter.WriteProperty("НомерНакладной", "String", d.IncomingNumber, null);
                        xmlObjectWritter.WriteProperty("ДатаИсходящегоДокумента", "String", d.IncomingInvoivceDateAndNumber, null);
                        xmlObjectWritter.WriteProperty("НаименованиеПоставщика", "String", string.Empty, null);
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                        xmlObjectWritter.WriteProperty("ВидОперации", "EnumRef.DivisionType", d.IncomingOperationType, null);
                        xmlObjectWritter.WritePropertyRaw("Покупатель", objectTypes[Type1C.Контрагент], partnersExportedCodes[d.PartnerID]);
                        break;
                    case OperationType.WASTE:
                        xmlObjectWritter.WriteProperty("Договор", objectTypes["ДоговорКонтрагента"], d.Contract, null);
                        xmlObjectWritter.WriteProperty("Курс", "Decimal", d.Rate, null);
                        xmlObjectWritter.WritePropertyRaw("СтавкаНДСИтоги", objectTypes[Type1C.ВидНДС], vatModeExportedCodes[d.VATCalculationMode]);
                        xmlObjectWritter.WritePropertyRaw("ВидЦены", objectTypes[Type1C.ВидЦен], pricesExportedCodes[d.PriceType]);
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                        xmlObjectWritter.WriteProperty("ВидОперации", "EnumRef.DivisionType", d.OutgoingOperationType, null);
                        xmlObjectWritter.WritePropertyRaw("Покупатель", objectTypes[Type1C.Контрагент], partnersExportedCodes[d.PartnerID]);
                        xmlObjectWritter.WritePropertyRaw("Продавец", objectTypes[Type1C.Контрагент], partnersExportedCodes[d.PartnerID]);
                        break;
                    case OperationType.APPROVAL:
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                        break;
                    case OperationType.WRITE_OFF:
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        break;
                    // Cash orders use the currency keyed by DEFAULT_PRICE_CODE, and the incoming
                    // order also uses the no-VAT rate. Сумма is the entry amount.
                    case OperationType.PAY_IN:
                        xmlObjectWritter.WritePropertyRaw("Валюта", objectTypes[Type1C.Валюта], currenciesExportedCodes[d.Currency]);
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WriteProperty("Назначение", "String", d.Comments, null);
                        xmlObjectWritter.WriteProperty("КорСчет", "String", string.Empty, null);
                        xmlObjectWritter.WriteProperty("Основание", "String", d.Comments, null);
                        xmlObjectWritter.WriteProperty("Сумма", "Decimal", d.Sum, null);
                        xmlObjectWritter.WritePropertyRaw("СтавкаНДС", objectTypes[Type1C.СтавкаНДС], vatsExportedCodes[ModelCodes.NO_VAT_CODE]);
                        xmlObjectWritter.WriteProperty("КурсВзаиморасчетов", "Decimal", string.Empty, null);
                        xmlObjectWritter.WriteProperty("Ставка", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WriteProperty("МощностьВзаиморасчетов", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WriteProperty("МощностьДенежныхСредств", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        break;
                    case OperationType.PAY_OUT:
                        xmlObjectWritter.WritePropertyRaw("Валюта", objectTypes[Type1C.Валюта], currenciesExportedCodes[d.Currency]);
                        xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                        xmlObjectWritter.WriteProperty("Назначение", "String", d.Comments, null);
                        xmlObjectWritter.WriteProperty("КорСчет", "String", string.Empty, null);
                        xmlObjectWritter.WriteProperty("Статус", "String", string.Empty, null);
                        xmlObjectWritter.WriteProperty("назначениеПлатежа", "String", d.Comments, null);
                        xmlObjectWritter.WriteProperty("Сумма", "Decimal", d.Sum, null);
                        xmlObjectWritter.WriteProperty("Ставка", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WriteProperty("МощностьВзаиморасчетов", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                        xmlObjectWritter.WritePropertyRaw("КонтрагентВзаиморасчетов", objectTypes[Type1C.Контрагент], partnersExportedCodes[d.PartnerID]);
                        break;
                }
                // The table part is opened only when there are lines. Documents from
                // WriteOperationDocuments and WriteComplexProductionDocuments always have some,
                // while cash orders have none.
                if (d.Items.Count > 0)
                    xmlObjectWritter.WriteTablePartStartElement();
                foreach (var item in d.Items)
                {
                    switch (d.DocType)
                    {
                        case OperationType.PRODUCTION:
                            // Production lines are told apart by the CustomDeclaration label that
                            // WriteComplexProductionDocuments set. The two cases swap the -003 and
                            // -004 key values, and a line with any other label writes nothing.
                            switch (item.CustomDeclaration)
                            {
                                case "ПроизведенныйВЭтомДокументе":
                                    xmlObjectWritter.WriteRecordStartElement();
                                    xmlObjectWritter.WriteProperty("КлючАналитики", "String", "-003", null);
                                    xmlObjectWritter.WriteProperty("КлючСвязи", "String", "-004", null);
                                    xmlObjectWritter.WritePropertyRaw("Номенклатура", objectTypes[Type1C.Номенклатура], itemsExportedCodes[item.Code]);
                                    xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                                    xmlObjectWritter.WriteProperty("Количество", "Decimal", item.Qtty, null);
                                    xmlObjectWritter.WriteProperty("ЦенаПоступления", "Decimal", item.PriceIn, null);
                                    xmlObjectWritter.WriteProperty("КорДтСчет", "String", string.Empty, null);
                                    xmlObjectWritter.WriteRecordEndElement();
                                    break;
                                case "ИсходныйИзДругогоДокумента":
                                    xmlObjectWritter.WriteRecordStartElement();
                                    xmlObjectWritter.WriteProperty("КлючАналитики", "String", "-004", null);
                                    xmlObjectWritter.WriteProperty("КлючСвязи", "String", "-003", null);
                                    xmlObjectWritter.WritePropertyRaw("Номенклатура", objectTypes[Type1C.Номенклатура], itemsExportedCodes[item.Code]);
                                    xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                                    xmlObjectWritter.WriteProperty("Количество", "Decimal", item.Qtty, null);
                                    xmlObjectWritter.WriteProperty("ЦенаПоступления", "Decimal", item.PriceIn, null);
                                    xmlObjectWritter.WriteProperty("КорДтСчет", "String", string.Empty, null);
                                    xmlObjectWritter.WriteRecordEndElement();
                                    break;
                            }
                            break;
                        case OperationType.PURCHASE:
                        case OperationType.WASTE:
                            xmlObjectWritter.WriteRecordStartElement();
                            // Purchase and waste lines use purchase prices and sums, while the
                            // sale, return and approval lines below use selling prices.
                            xmlObjectWritter.WritePropertyRaw("СтавкаНДС", objectTypes[Type1C.Номенклатура], itemsExportedCodes[item.Code]);
                            xmlObjectWritter.WriteProperty("Количество", "Decimal", item.Qtty, null);
                            xmlObjectWritter.WriteProperty("Цена", "Decimal", item.PriceIn, null);
                            xmlObjectWritter.WriteProperty("Сумма", "Decimal", item.SumIn, null);
                            xmlObjectWritter.WriteProperty("СуммаНДС", "Decimal", item.VATIn, null);
                            xmlObjectWritter.WriteProperty("КонтрольнаяСумма", "Decimal", item.SumIn, null);
                            xmlObjectWritter.WriteProperty("ДатаПотребления", objectTypes["ИтогиПоЗаписямРегистра"], null, null);
                            xmlObjectWritter.WriteRecordEndElement();
                            break;
                        case OperationType.SALE:
                        case OperationType.RETURN:
                        case OperationType.APPROVAL:
                            xmlObjectWritter.WriteRecordStartElement();
                            xmlObjectWritter.WritePropertyRaw("СтавкаНДС", objectTypes[Type1C.Номенклатура], itemsExportedCodes[item.Code]);
                            xmlObjectWritter.WriteProperty("Количество", "Decimal", item.Qtty, null);
                            xmlObjectWritter.WriteProperty("Цена", "Decimal", item.PriceOut, null);
                            xmlObjectWritter.WriteProperty("Сумма", "Decimal", item.SumOut, null);
                            xmlObjectWritter.WriteProperty("СуммаНДС", "Decimal", item.VATOut, null);
                            xmlObjectWritter.WriteProperty("КонтрольнаяСумма", "Decimal", item.SumOut, null);
                            xmlObjectWritter.WriteProperty("ДатаПотребления", objectTypes["ИтогиПоЗаписямРегистра"], null, null);
                            xmlObjectWritter.WriteRecordEndElement();
                            break;
                        case OperationType.STOCK_TAKING:
                            xmlObjectWritter.WriteRecordStartElement();
                            xmlObjectWritter.WritePropertyRaw("Номенклатура", objectTypes[Type1C.Номенклатура], itemsExportedCodes[item.Code]);
                            xmlObjectWritter.WriteProperty("Количество", "Decimal", item.Qtty, null);
                            xmlObjectWritter.WriteProperty("УчетнаяЕдиница", "String", "Товар", null);
                            xmlObjectWritter.WriteProperty("CУчетомНДС", "Decimal", item.SumIn, null);
                            xmlObjectWritter.WriteProperty("СНДС", "String", "-003", null);
                            xmlObjectWritter.WriteProperty("БезНДС", "String", "шт", null);
                            xmlObjectWritter.WriteRecordEndElement();
                            break;
                        case OperationType.TRANSFER_FROM_DIVISION_TO_DIVISION:
                        case OperationType.TRANSFER:
                            xmlObjectWritter.WriteRecordStartElement();
                            xmlObjectWritter.WritePropertyRaw("Номенклатура", objectTypes[Type1C.Номенклатура], itemsExportedCodes[item.Code]);
                            xmlObjectWritter.WriteProperty("Количество", "Decimal", item.Qtty, null);
                            xmlObjectWritter.WriteProperty("CУчетомНДС", "Decimal", item.SumIn, null);
                            xmlObjectWritter.WriteRecordEndElement();
                            break;
                        // Each write-off line produces two records: the first with the item,
                        // location, quantity and purchase sum, the second with empty amounts and
                        // fixed key values.
                        case OperationType.WRITE_OFF:
                            xmlObjectWritter.WriteRecordStartElement();
                            xmlObjectWritter.WriteProperty("КлючАналитики", "String", "-001", null);
                            xmlObjectWritter.WriteProperty("КлючСвязи", "String", "-002", null);
                            xmlObjectWritter.WritePropertyRaw("Номенклатура", objectTypes[Type1C.Номенклатура], itemsExportedCodes[item.Code]);
                            xmlObjectWritter.WritePropertyRaw("ПодразделениеОрганизаций", objectTypes[Type1C.ПодразделениеОрганизаций], locationsExportedCodes[d.ObjectID]);
                            xmlObjectWritter.WriteProperty("Количество", "Decimal", item.Qtty, null);
                            xmlObjectWritter.WriteProperty("CУчетомНДС", "Decimal", item.SumIn, null);
                            xmlObjectWritter.WriteProperty("КорДтСчет", "String", string.Empty, null);
                            xmlObjectWritter.WriteRecordEndElement();
                            xmlObjectWritter.WriteRecordStartElement();
                            xmlObjectWritter.WriteProperty("Количество", "Decimal", string.Empty, null);
                            xmlObjectWritter.WriteProperty("CУчетомНДС", "Decimal", string.Empty, null);
                            xmlObjectWritter.WriteProperty("КлючАналитики", "String", "-001", null);
                            xmlObjectWritter.WriteProperty("КлючСвязи", "String", "-002", null);
                            xmlObjectWritter.WriteProperty("СуммаРасходовПоАлкогольнойПродукции", "String", "-005", null);
                            xmlObjectWritter.WriteProperty("КорДтСчет", "String", "254", null);
                            xmlObjectWritter.WriteRecordEndElement();
                            break;
                    }
                }

                // Closes the table part only when it was opened above.
                if (d.Items.Count > 0)
                {
                    xmlObjectWritter.WriteTablePartEndElement();
                }
                xmlObjectWritter.WriteObjectEndElement();

                // An approval document is followed in the same buffer by a second object: an
                // incoming cash order for its selling total, numbered with the next counter value.
                if (d.DocType == OperationType.APPROVAL)
                {
                    xmlObjectWritter.WriteObjectStartElement((++objectsCounter).ToString(CultureInfo.InvariantCulture),
                        objectTypeByDocumentType[OperationType.PAY_IN], propsTypes[objectTypeByDocumentType[OperationType.PAY_IN]]);
                    xmlObjectWritter.WriteLinkStartElement(objectsCounter.ToString(CultureInfo.InvariantCulture));
                    xmlObjectWritter.WriteProperty("Дата", "Date", d.Date, null);
                    // The number drops the first character of the approval number and puts PI in
                    // front; a number of 7_15 gives PI_15.
                    xmlObjectWritter.WriteProperty("Номер", "String", "PI" + d.Number.Substring(1), null);
                    xmlObjectWritter.WriteLinkEndElement();
                    xmlObjectWritter.WritePropertyRaw("Валюта", objectTypes[Type1C.Валюта], currenciesExportedCodes[d.Currency]);
                    xmlObjectWritter.WriteProperty("Description", "String", d.Comments, null);
                    xmlObjectWritter.WriteProperty("Назначение", "String", d.Comments, null);
                    xmlObjectWritter.WriteProperty("КорСчет", "String", string.Empty, null);
                    xmlObjectWritter.WriteProperty("Основание", "String", d.Comments, null);
                    // The sum is SumOut, the total of the lines' selling sums set in
                    // WriteOperationDocuments.
                    xmlObjectWritter.WriteProperty("Сумма", "Decimal", d.SumOut, null);
                    xmlObjectWritter.WritePropertyRaw("СтавкаНДС", objectTypes[Type1C.СтавкаНДС], vatsExportedCodes[ModelCodes.NO_VAT_CODE]);
                    xmlObjectWritter.WriteProperty("КурсВзаиморасчетов", "Decimal", string.Empty, null);
                    xmlObjectWritter.WriteProperty("Ставка", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                    xmlObjectWritter.WriteProperty("МощностьВзаиморасчетов", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                    xmlObjectWritter.WriteProperty("МощностьДенежныхСредств", "Decimal", ModelCodes.DEFAULT_PRICE_CODE, null);
                    xmlObjectWritter.WriteObjectEndElement();
                }
                // Only once the whole document, and any payment object, is complete is the
                // buffered text copied raw into the file.
                documentWriter.Flush();
                xmlWriter.WriteRaw(buffer.ToString());
            }
            catch (Exception e)
            {
                var z = e.Message;
            }
        }

        /// <summary>
        /// Builds the code used for partners, locations, items and the references to them. With
        /// UseInternalID the absolute Id is used, so -15 gives 15. Otherwise a non-blank code is
        /// used, and a missing or blank code falls back to a form built from the Id.
        /// </summary>
        private string GetCorrectCode(long itemId, string itemCode)
        {
            if (exporter.UseInternalID)
                return Math.Abs(itemId).ToString(CultureInfo.InvariantCulture);
            // A non-blank code is returned trimmed, so " A12 " gives A12; a null or whitespace
            // code goes on to the Id-based forms below.
            if (itemCode != null && !string.IsNullOrEmpty(itemCode.Trim()))
                return itemCode.Trim();
            // ModelCodes.ZERO is concatenated with the absolute Id, so Id -7 with no code gives
            // ModelCodes.ZERO followed by 7.
            if (itemId != 1)
                return ModelCodes.ZERO + Math.Abs(itemId);
            // Reached only for Id 1 without a usable code, which comes back as plain 1.
            return itemId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
