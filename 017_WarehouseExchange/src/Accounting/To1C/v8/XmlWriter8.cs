/*
 * Writes an XML data-exchange file from the warehouse data. The file holds a root element with
 * period attributes, then an embedded conversion-rules resource chosen by the configured program
 * version, then reference catalogs, and finally documents. Each exported object takes the next
 * value of the shared counter objectIndex. Its writer method stores a ready-made link string in a
 * dictionary keyed by the object's code, so later objects can embed a reference to an earlier one.
 * WriteXml must therefore run its steps in a fixed order, with every catalog written before the
 * documents that index it. WriteDocumentTypes then writes each Document1C in the layout of its
 * operation type, and GetContract adds contract links lazily as documents are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using System.Globalization;
using Warehouse.Business.Documents;

namespace Warehouse.Exchange.Accounting.To1C.v8
{
    class XmlWriter8
    {
        /// <summary>
        /// Supplies the operations filter, the selected document types, the code prefix and the
        /// UseInternalID switch that every export method reads. It is assigned once in the
        /// constructor and only read afterwards.
        /// </summary>
        readonly AccountingExporter1C exporter;

        /// <summary>
        /// Builds the three lookup tables that every export method relies on. They are filled once
        /// per instance. The version-dependent entries are chosen by IsPre8_3 at construction time,
        /// so this instance can write only the bank document types registered at that moment.
        /// </summary>
        public XmlWriter8(AccountingExporter1C exporter1C)
        {
            exporter = exporter1C;
            #region Dictionaries Init
            // Maps each exchange object type to the conversion rule name that
            // WriteObjectStartElement writes next to it. Every
            // `_conversionTypesTo1CObjectTypes[...]` lookup throws KeyNotFoundException for a type
            // missing here. A new catalog or document type therefore needs an entry in this table
            // as well as in the matching tables below.
            _conversionTypesTo1CObjectTypes = new Dictionary<string, string>
                {
                    { OperationTypesTo1cV8.CurrencyType, OperationTypesTo1cV8.CurrencyRule },
                    { OperationTypesTo1cV8.ContractType, OperationTypesTo1cV8.ContractRule },
                    { OperationTypesTo1cV8.BankAccountType, OperationTypesTo1cV8.BankAccountRule },
                    { OperationTypesTo1cV8.CashboxType, OperationTypesTo1cV8.CashboxRule },
                    { OperationTypesTo1cV8.CounterpartyType, OperationTypesTo1cV8.CounterpartyRule },
                    { OperationTypesTo1cV8.WarehouseType, OperationTypesTo1cV8.WarehouseRule },
                    { OperationTypesTo1cV8.VatRateType, OperationTypesTo1cV8.VatRateRule },
                    { OperationTypesTo1cV8.StorageLocationType, OperationTypesTo1cV8.StorageLocationRule },
                    { OperationTypesTo1cV8.AccountingPriceType, OperationTypesTo1cV8.AccountingPriceRule },
                    { OperationTypesTo1cV8.MeasureType, OperationTypesTo1cV8.MeasureRule },
                    { OperationTypesTo1cV8.PriceKindType, OperationTypesTo1cV8.PriceKindRule },
                    { OperationTypesTo1cV8.PartnersGroupType, OperationTypesTo1cV8.PartnersGroupRule },
                    { OperationTypesTo1cV8.NomenclatureType, OperationTypesTo1cV8.GoodRef },
                    { OperationTypesTo1cV8.CustomsDeclarationType, OperationTypesTo1cV8.CustomsDeclarationRule },
                    { OperationTypesTo1cV8.LegalFormType, OperationTypesTo1cV8.LegalFormRule },
                    { OperationTypesTo1cV8.DeliveryKindType, OperationTypesTo1cV8.DeliveryKindRule },
                    { OperationTypesTo1cV8.ItemsGroupType, OperationTypesTo1cV8.ItemsGroupRule },
                    { OperationTypesTo1cV8.ConsignmentDocumentType, OperationTypesTo1cV8.ConsignmentDocumentRule },
                    { OperationTypesTo1cV8.AdditionalCatalogType, OperationTypesTo1cV8.AdditionalCatalogRule },
                    { OperationTypesTo1cV8.PurchaseDocumentType, OperationTypesTo1cV8.PurchaseDocumentRule },
                    { OperationTypesTo1cV8.SaleDocumentType, OperationTypesTo1cV8.SaleDocumentRule },
                    { OperationTypesTo1cV8.TransferDocumentType, OperationTypesTo1cV8.TransferDocumentRule },
                    { OperationTypesTo1cV8.OutgoingBankDocumentTypeV82, OperationTypesTo1cV8.OutgoingBankDocumentRuleV82 },
                    { OperationTypesTo1cV8.IncomingCashDocumentType, OperationTypesTo1cV8.IncomingCashDocumentRule },
                    { OperationTypesTo1cV8.OutgoingCashDocumentType, OperationTypesTo1cV8.OutgoingCashDocumentRule },
                    { OperationTypesTo1cV8.CorrectionDocumentType, OperationTypesTo1cV8.CorrectionDocumentRule },
                    { OperationTypesTo1cV8.StockTakingDocumentType, OperationTypesTo1cV8.StockTakingDocumentRule },
                    { OperationTypesTo1cV8.AdjustmentDocumentType, OperationTypesTo1cV8.AdjustmentDocumentRule },
                    { OperationTypesTo1cV8.PartnerKindType, OperationTypesTo1cV8.PartnerKind },
                    { OperationTypesTo1cV8.StoreKindType, OperationTypesTo1cV8.StoreKindRule },
                    { OperationTypesTo1cV8.ContactInfoKindType, OperationTypesTo1cV8.ContactInfoKindRule },
                    { OperationTypesTo1cV8.AddressKindType, OperationTypesTo1cV8.AddressKindRule },
                    { OperationTypesTo1cV8.PhoneKindType, OperationTypesTo1cV8.PhoneKindRule },
                    { OperationTypesTo1cV8.CountryType, OperationTypesTo1cV8.CountryRule },
                    { OperationTypesTo1cV8.NomenclatureGroupType, OperationTypesTo1cV8.NomenclatureGroupRule },
                    { OperationTypesTo1cV8.FirmType, OperationTypesTo1cV8.FirmRule },
                    { OperationTypesTo1cV8.ReturnDocumentType, OperationTypesTo1cV8.ReturnDocumentRule },
                    { OperationTypesTo1cV8.WasteDocumentType, OperationTypesTo1cV8.WasteDocumentRule },
                    { OperationTypesTo1cV8.WriteOffKindType, OperationTypesTo1cV8.WriteOffKindRule },
                    { OperationTypesTo1cV8.WriteOffDocumentType, OperationTypesTo1cV8.WriteOffDocumentRule },
                    { OperationTypesTo1cV8.UnpaidDocumentType, OperationTypesTo1cV8.UnpaidDocumentRule },
                    { OperationTypesTo1cV8.ProductionDocumentType, OperationTypesTo1cV8.ProductionDocumentRule },
                    { OperationTypesTo1cV8.IncomingInvoiceDocumentType, OperationTypesTo1cV8.IncomingInvoiceDocumentRule },
                    { OperationTypesTo1cV8.OutgoingInvoiceDocumentType, OperationTypesTo1cV8.OutgoingInvoiceDocumentRule }
                };
            // For the pre-8.3 version only the V82 incoming bank type is added here. Otherwise the
            // newer outgoing and incoming bank types are added. The V82 outgoing bank type is in
            // the initializer above, so it is registered for every version.
            if (IsPre8_3)
            {
                _conversionTypesTo1CObjectTypes.Add(OperationTypesTo1cV8.IncomingBankDocumentTypeV82, OperationTypesTo1cV8.IncomingBankDocumentRuleV82);
            }
            else
            {
                _conversionTypesTo1CObjectTypes.Add(OperationTypesTo1cV8.OutgoingBankDocumentType, OperationTypesTo1cV8.OutgoingBankDocumentRule);
                _conversionTypesTo1CObjectTypes.Add(OperationTypesTo1cV8.IncomingBankDocumentType, OperationTypesTo1cV8.IncomingBankDocumentRule);
            }

            // Decides which OperationType values WriteDocumentTypes can write at all, since a type
            // without an entry is skipped there without output. Waste and ProductionWaste share
            // one document type. The two bank payment entries use the same version test as the
            // rule table, so each chosen type always has a rule.
            TypesOfDocumnetsToUpdateLinksConversion = new Dictionary<OperationType, string>
                {
                    { OperationType.Purchase, OperationTypesTo1cV8.PurchaseDocumentType },
                    { OperationType.Sale, OperationTypesTo1cV8.SaleDocumentType },
                    { OperationType.StockTaking, OperationTypesTo1cV8.StockTakingDocumentType },
                    { OperationType.Transfer, OperationTypesTo1cV8.TransferDocumentType },
                    { OperationType.ConsignmentSale, OperationTypesTo1cV8.ConsignmentDocumentType },
                    { OperationType.WriteOff, OperationTypesTo1cV8.WriteOffDocumentType },
                    { OperationType.Return, OperationTypesTo1cV8.ReturnDocumentType },
                    { OperationType.ProductionWaste, OperationTypesTo1cV8.WasteDocumentType },
                    { OperationType.Waste, OperationTypesTo1cV8.WasteDocumentType },
                    { OperationType.IncomingPayment, OperationTypesTo1cV8.IncomingCashDocumentType },
                    { OperationType.OutgoingPayment, OperationTypesTo1cV8.OutgoingCashDocumentType },
                    { OperationType.ComplexProduction, OperationTypesTo1cV8.ProductionDocumentType },
                    { OperationType.OutgoingBankPayment, IsPre8_3 ? OperationTypesTo1cV8.OutgoingBankDocumentTypeV82 : OperationTypesTo1cV8.OutgoingBankDocumentType },
                    { OperationType.IncomingBankPayment, IsPre8_3 ? OperationTypesTo1cV8.IncomingBankDocumentTypeV82 : OperationTypesTo1cV8.IncomingBankDocumentType },
                    { OperationType.OutgoingInvoice, OperationTypesTo1cV8.OutgoingInvoiceDocumentType },
                    { OperationType.IncomingInvoice, OperationTypesTo1cV8.IncomingInvoiceDocumentType }
                };

            // Translates the configuration reference names used at call sites into type constants.
            // The translated value is written as the XML type of a reference property, and it is
            // also passed through _conversionTypesTo1CObjectTypes to find the rule. Each string
            // key must match the literal used at the call site exactly, or the lookup throws.
            OperationTypeTo1cV8Type = new Dictionary<string, string>
                {
                    { "cfg:CatalogRef.Валюты", OperationTypesTo1cV8.CurrencyType },
                    { "cfg:CatalogRef.ПартнерыИКонтрагенты1", OperationTypesTo1cV8.ContractType },
                    { OperationTypesTo1cV8.BankAccountKey, OperationTypesTo1cV8.BankAccountType },
                    { OperationTypesTo1cV8.CashboxKey, OperationTypesTo1cV8.CashboxType },
                    { "cfg:CatalogRef.ПартнерыИКонтрагенты", OperationTypesTo1cV8.CounterpartyType },
                    { "cfg:CatalogRef.Склады", OperationTypesTo1cV8.WarehouseType },
                    { "cfg:EnumRef.СтавкиНДС", OperationTypesTo1cV8.VatRateType },
                    { OperationTypesTo1cV8.StorageLocationKey, OperationTypesTo1cV8.StorageLocationType },
                    { OperationTypesTo1cV8.AccountingPriceKey, OperationTypesTo1cV8.AccountingPriceType },
                    { "cfg:CatalogRef.ЕдиницыИзмерения", OperationTypesTo1cV8.MeasureType },
                    { "cfg:CatalogRef.ВидыЦен", OperationTypesTo1cV8.PriceKindType },
                    { OperationTypesTo1cV8.PartnersGroupKey, OperationTypesTo1cV8.PartnersGroupType },
                    { "cfg:CatalogRef.Номенклатура", OperationTypesTo1cV8.NomenclatureType },
                    { OperationTypesTo1cV8.CustomsDeclarationKey, OperationTypesTo1cV8.CustomsDeclarationType },
                    { OperationTypesTo1cV8.LegalFormKey, OperationTypesTo1cV8.LegalFormType },
                    { OperationTypesTo1cV8.DeliveryKindKey, OperationTypesTo1cV8.DeliveryKindType },
                    { OperationTypesTo1cV8.ItemsGroupKey, OperationTypesTo1cV8.ItemsGroupType },
                    { "cfg:EnumRef.ВидыПартнеров", OperationTypesTo1cV8.PartnerKindType },
                    { "cfg:EnumRef.ВидыСкладов", OperationTypesTo1cV8.StoreKindType },
                    { OperationTypesTo1cV8.ContactInfoKindKey, OperationTypesTo1cV8.ContactInfoKindType },
                    { OperationTypesTo1cV8.AddressKindKey, OperationTypesTo1cV8.AddressKindType },
                    { OperationTypesTo1cV8.PhoneKindKey, OperationTypesTo1cV8.PhoneKindType },
                    { "cfg:CatalogRef.СтраныМира", OperationTypesTo1cV8.CountryType },
                    { "cfg:CatalogRef.НоменклатурныеГруппы", OperationTypesTo1cV8.NomenclatureGroupType },
                    { "cfg:CatalogRef.Организации", OperationTypesTo1cV8.FirmType },
                    { "cfg:EnumRef.ВидыОперацийСписаниеТоваров", OperationTypesTo1cV8.WriteOffKindType },
                    { "cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам", OperationTypesTo1cV8.UnpaidDocumentType }
                };
            #endregion
        }

        /// <summary>
        /// Compares the configured program version with one fixed version string, and every other
        /// value counts as 8.3 or later. The property is evaluated on each access, not cached.
        /// </summary>
        static bool IsPre8_3 => AccountingConfiguration.Addin.AccountingProgramVersion == "8.2.18.107";

        #region Objects Dictionaries (Used for link objects while creation)

        /// <summary>
        /// Выходной поток xml
        /// </summary>
        XmlWriter writer;

        /// <summary>
        /// Неоплаченные документы для последующей связи
        /// </summary>
        Dictionary<string, string> UnpaidDocuments;

        /// <summary>
        /// Виды операций списания для последующей связи
        /// </summary>
        Dictionary<string, string> WriteOffKinds;
        
        /// <summary>
        /// Документы для последующей связи
        /// </summary>
        Dictionary<string, string> Documents;
        
        /// <summary>
        /// Номенклатура для последующей связи
        /// </summary>
        Dictionary<string, string> Items;
        
        /// <summary>
        /// Партнеры для последующей связи
        /// </summary>
        Dictionary<string, string> Partners;
        
        /// <summary>
        /// Группы партнеров для последующей связи
        /// </summary>
        Dictionary<string, string> PartnersGroups;
        
        /// <summary>
        /// Группы номенклатуры для последующей связи
        /// </summary>
        Dictionary<string, string> ItemsGroups;
        
        /// <summary>
        /// Валюты для последующей связи
        /// </summary>
        Dictionary<string, string> Currencies;
        
        /// <summary>
        /// Фирмы для последующей связи
        /// </summary>
        Dictionary<string, string> Firms;
        
        /// <summary>
        /// Склады (места хранения) для последующей связи
        /// </summary>
        Dictionary<string, string> Stores;
        
        /// <summary>
        /// Страны мира для последующей связи
        /// </summary>
        Dictionary<string, string> CentresWorld;
        
        /// <summary>
        /// Единицы измерения для последующей связи
        /// </summary>
        Dictionary<string, string> Measures;
        
        /// <summary>
        /// НДС для последующей связи
        /// </summary>
        Dictionary<string, string> Price;
        
        /// <summary>
        /// Виды цен для последующей связи
        /// </summary>
        Dictionary<string, string> PriceTypes;

        /// <summary>
        /// Договоры для последующей связи
        /// </summary>
        Dictionary<string, string> SpecificationCacheToAccounDocs;

        /// <summary>
        /// Типы объектов 1С 8 и правила их конвертации
        /// </summary>
        Dictionary<string, string> _conversionTypesTo1CObjectTypes;

        /// <summary>
        /// Типы документов учетной системы, на которые нужно обновить ссылки
        /// </summary>
        Dictionary<OperationType, string> TypesOfDocumnetsToUpdateLinksConversion;

        /// <summary>
        /// Связка типов документов учетки 1С 8
        /// </summary>
        Dictionary<string, string> OperationTypeTo1cV8Type;

        #endregion

        /// <summary>
        /// Writes all objects into specified location
        /// </summary>
        /// <param name="file"></param>
        public void WriteXml(string file)
        {
            // Produces UTF-8 output. ConformanceLevel.Auto lets the writer infer document or
            // fragment level from what is written, so the root element and the raw block below can
            // follow each other.
            var xmlSettings = new XmlWriterSettings
                                  {
                                      Encoding = System.Text.Encoding.UTF8,
                                      ConformanceLevel = ConformanceLevel.Auto
                                  };

            // Kept in a field because every Export method writes through it, so it must be
            // assigned before any of them runs.
            writer = XmlWriter.Create(file, xmlSettings);

            #region Document header
            // The operations filter's first two values are the period bounds. A null lower bound
            // becomes DateTime.MinValue and a null upper bound becomes DateTime.MaxValue. A
            // non-null value that is not a DateTime makes the cast throw before any output is
            // written.
            var filter = exporter.OperationsFilter;
            var dateFromValue = (DateTime)(filter.Values[0] ?? DateTime.MinValue);
            var dateToValue = (DateTime)(filter.Values[1] ?? DateTime.MaxValue);

            
            // The root element stays open while every object is written inside it. It is closed
            // only after the last export step succeeds.
            writer.WriteStartElement("ВыгрузкаДанных");
            writer.WriteAttributeString("ИдентификаторДанных", "Warehouse-1C-exchange-module");
            // The data version attribute is the current local time in the literal pattern shown,
            // so two exports of the same data get different version values.
            writer.WriteAttributeString("ВерсияДанных", DateTime.Now.ToString("yyyy_MM_ddTHH:mm:ss"));
            // The period attribute gets the lower bound and the last-load attribute gets the upper
            // bound, both formatted by the same pattern. An unfiltered export therefore writes
            // MinValue and MaxValue.
            writer.WriteAttributeString("ПериодДанных", dateFromValue.ToString("yyyy_MM_dd"));
            writer.WriteAttributeString("ДатаПоследнейЗагрузки", dateToValue.ToString("yyyy_MM_dd"));
            writer.WriteAttributeString("ВерсияФорматаОбмена", "2.2");
            writer.WriteAttributeString("ВерсияФорматаПриемника", "2.2");
            writer.WriteAttributeString("ТолькоГруппыНоменклатуры", "false");
            writer.WriteAttributeString(OperationTypesTo1cV8.Comments, string.Empty);
            // Flushing here pushes the open root tag and its attributes to the file before the raw
            // block, so the raw text lands inside the root element.
            writer.Flush();
            #endregion

            #region Binding to info base

            var nsResNameBase = "Warehouse.Data.Src.MSAccounting8.Conversion_2_2_";

            var nsResName = $"{nsResNameBase}{AccountingConfiguration.Addin.AccountingProgramVersion.Replace('.', '_')}.xml";
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            string confString;
            // GetManifestResourceStream returns null when no resource has that name. The
            // StreamReader constructor then throws ArgumentNullException, before the try block
            // below is entered.
            using (var confStream = assembly.GetManifestResourceStream(nsResName))
            {
                using (var confReader = new System.IO.StreamReader(confStream))
                {
                    confString = confReader.ReadToEnd();
                }
            }
            // WriteRaw copies the resource text into the output without escaping. The resource
            // must therefore already be well-formed markup that fits inside the root element.
            writer.WriteRaw(confString);
            writer.Flush();
            #endregion

            // Call order matters, because each step fills a dictionary that later steps index by
            // code. Groups come before partners and items, and countries, VAT and measures come
            // before items. Price types come before stores. Documents come last because they
            // reference all of these, and GetContract reads Partners, Currencies and Firms.
            try
            {
                ExportWriteOffKindBinding();
                ExportExportDocumentBinding();
                ExportCountries();
                ExportPriceTypes();
                ExportVAT();
                ExportMeasures();
                ExportCurrencies();
                ExportGroups();
                ExportPartners();
                ExportFirms();
                ExportStores();
                ExportItems();
                ExportDocuments();

                // Reached only when every export step finished without throwing. An exception
                // skips this end tag and goes straight to the finally block.
                writer.WriteEndElement();
            }
            finally
            {
                // Flush and Close run whether or not a step threw, so the file is released on
                // failure as well as on success.
                writer.Flush();
                writer.Close();
            }
        }

        #region Services
        /// <summary>
        /// The shared sequence number for exported objects. Each object takes ++objectIndex, and
        /// the link strings stored in the dictionaries embed that number, so a later reference
        /// points back to the earlier object. The field is never reset, so a second WriteXml call
        /// on the same instance continues numbering from where the first call stopped.
        /// </summary>
        int objectIndex;

        /// <summary>
        /// Выгрузка вспомогательных неоплаченных документов для связи платежей
        /// </summary>
        void ExportExportDocumentBinding()
        {
            // Every lookup is seeded with an empty-key, empty-value entry, so a lookup with an
            // empty code returns an empty reference instead of throwing. The other Export methods
            // use the same seed.
            UnpaidDocuments = new Dictionary<string, string>{ { string.Empty, string.Empty} };
            ExportUnpaidDocuments();
        }
               
        /// <summary>
        /// Выгрузка вспомогательных неоплаченных документов
        /// </summary>
        void ExportUnpaidDocuments()
        {
            // Writes two helper unpaid-document objects, one for each payment direction. Their
            // links are stored under NumberTemp and NumberTemp1. Incoming payments later use the
            // first as their settlement document and outgoing payments use the second.
            var xmlObject = new XMLObject(writer);

            // The counter is incremented once and the same value is reused for the link block, so
            // an object and its identifying link always share one index.
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.UnpaidKind, OperationTypesTo1cV8.UnpaidKindType, OperationTypesTo1cV8.NumberTemp);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteObjectEndElement();
            // The link is formatted with the objectIndex just written, so this entry refers to the
            // object above. On a fresh instance the write-off kind takes number 1, so the two
            // helpers get 2 and 3.
            UnpaidDocuments.Add(OperationTypesTo1cV8.NumberTemp, string.Format(OperationTypesTo1cV8.CreateContractBindingNumberTemp, objectIndex.ToString(CultureInfo.InvariantCulture)));

            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.UnpaidKind, OperationTypesTo1cV8.UnpaidKindType, OperationTypesTo1cV8.NumberTemp1);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteObjectEndElement();
            UnpaidDocuments.Add(OperationTypesTo1cV8.NumberTemp1, string.Format(OperationTypesTo1cV8.CreateContractBindingNumberTemp1, objectIndex.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Выгрузка вспомогательного вида операции списания товаров
        /// </summary>
        void ExportWriteOffKindBinding()
        {
            // Waste documents reference the single write-off kind stored here under WriteOffGoods,
            // so this step must run before ExportDocuments.
            WriteOffKinds = new Dictionary<string, string> { { string.Empty, string.Empty } };
            ExportWriteOffKind();
        }

        /// <summary>
        /// Выгрузка вида операции списания товаров
        /// </summary>
        void ExportWriteOffKind()
        {
            // Writes one predefined write-off operation kind and records its link. Apart from the
            // empty seed, it is the only entry in WriteOffKinds.
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:EnumRef.ВидыОперацийСписаниеТоваров"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:EnumRef.ВидыОперацийСписаниеТоваров"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.PredefinedName, OperationTypesTo1cV8.PredefinedNameType, OperationTypesTo1cV8.WriteOffGoods);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteObjectEndElement();
            WriteOffKinds.Add(OperationTypesTo1cV8.WriteOffGoods, string.Format(OperationTypesTo1cV8.WriteOffKindLink, objectIndex.ToString(CultureInfo.InvariantCulture)));
        }

        #endregion Services

        #region Contractors
        /// <summary>
        /// Выгрузка справочника "Контрагенты"
        /// </summary>
        void ExportPartners()
        {
            // Partners is keyed by the code GetInternalId builds. Documents build PartnerID with
            // the same routine, so the keys match whenever both sides pass the same id and code.
            Partners = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var allNormalPartners = Partner.GetAll();
            // Partners from both GetAll overloads are combined. Union yields each distinct partner
            // once under Partner's own equality, so a partner returned by both calls is written
            // once only if the two instances compare equal.
            var allIntegratedPartners = Partner.GetAll(int.MinValue);
            var allPartners = allNormalPartners.Union(allIntegratedPartners);

            foreach (var partner in allPartners)
            {
                // Each partner's parent code is the prefix plus the absolute group id plus 100000,
                // so group id 7 gives prefix + "100007". For positive ids this is the key shape
                // ExportPartnersGroups stores. Every partner gets the same PartnerKind literal.
                PartnerObject1C(new Partner1C
                {
                    Code = GetInternalId(partner.Id, partner.Code),
                    FullName = partner.Name2,
                    KPP = partner.TaxNumber,
                    IDDoc = string.Empty,
                    INN = partner.Bulstat,
                    Name = partner.Name,
                    Parent = exporter.Prefix + (Math.Abs(partner.GroupId) + 100000).ToString(CultureInfo.InvariantCulture),
                    PartnerKind = "СтатусПартнераЮрЛицо",
                    OKPO = partner.Note2,
                    ContragentType = ((int)partner.Type).ToString(CultureInfo.InvariantCulture),
                    ContactPerson = partner.LiablePerson,
                    City = partner.City,
                    Address = partner.Address,
                    Phone = partner.Telephone,
                    AccountNumber = partner.BankAccount,
                    BankName = partner.BankName,
                    BIK = partner.BankCode,
                });
            }
        }

        /// <summary>
        /// Выгрузка Контрагентов
        /// </summary>
        /// <param name="partner"></param>
        void PartnerObject1C(Partner1C partner)
        {
            // Writes one partner object. The code, parent group and folder flag go inside the link
            // block, followed by tax and name fields and then a comment assembled from contact and
            // bank fields.
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, partner.Code);
            // The parent is written raw from the stored group link, so PartnersGroups must already
            // hold partner.Parent. A missing group code throws KeyNotFoundException, and since
            // nothing here catches it, the whole export stops.
            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.Parent, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], PartnersGroups[partner.Parent]);
            xmlObject.WriteProperty(OperationTypesTo1cV8.IsFolder, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteProperty(OperationTypesTo1cV8.INN, OperationTypesTo1cV8.String, partner.INN);
            xmlObject.WriteProperty(OperationTypesTo1cV8.OKPO, OperationTypesTo1cV8.String, partner.OKPO);
            xmlObject.WriteProperty(OperationTypesTo1cV8.FullName, OperationTypesTo1cV8.String, partner.FullName);
            xmlObject.WriteProperty(OperationTypesTo1cV8.IDDoc, OperationTypesTo1cV8.String, partner.IDDoc);
            xmlObject.WriteProperty(OperationTypesTo1cV8.KPP, OperationTypesTo1cV8.String, partner.KPP);
            xmlObject.WriteProperty(OperationTypesTo1cV8.PartnerKind, OperationTypeTo1cV8Type["cfg:EnumRef.ВидыПартнеров"], partner.PartnerKind);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, partner.Name);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.ContactInformation, OperationTypesTo1cV8.ContactInformationType, string.Empty);
            // The comment starts with "<" and then gets one fragment for each contact or bank
            // field, each built from a format template in OperationTypesTo1cV8. A null field
            // formats as empty text.
            var sbComment = new StringBuilder("<");
            sbComment.Append(string.Format(OperationTypesTo1cV8.ContactPerson, partner.ContactPerson));
            sbComment.Append(string.Format(OperationTypesTo1cV8.Phone, partner.Phone));
            sbComment.Append(string.Format(OperationTypesTo1cV8.Address, partner.Address));
            sbComment.Append(string.Format(OperationTypesTo1cV8.City, partner.City));
            sbComment.Append(string.Format(OperationTypesTo1cV8.BankAccountFormat, partner.AccountNumber));
            sbComment.Append(string.Format(OperationTypesTo1cV8.BankName, partner.BankName));
            sbComment.Append(string.Format(OperationTypesTo1cV8.BIK, partner.BIK));
            sbComment.Append(string.Format(OperationTypesTo1cV8.ContragentType, partner.ContragentType));
            xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, sbComment.ToString());
            xmlObject.WriteObjectEndElement();
            // Assigned through the indexer, so a second partner with the same code overwrites the
            // first one's link while both objects stay in the output.
            Partners[partner.Code] = string.Format(OperationTypesTo1cV8.CreateContractBindingTypeLink, objectIndex.ToString(CultureInfo.InvariantCulture), partner.Code);
        }
        #endregion

        #region Vat
        /// <summary>
        /// Выгрузка справочника НДС в 1С
        /// </summary>
        void ExportVAT()
        {
            // Builds only the Price lookup and writes no XML for VAT rates. Items reference a rate
            // by VAT group id, while document lines reference it by rate value, so both kinds of
            // key are stored.
            Price = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var vatGroups = VATGroup.GetAll();
            foreach (var group in vatGroups)
            {
                ExportPrice(new VAT1C { Code = group.Id.ToString(CultureInfo.InvariantCulture), VATValue = group.TotalVatValue.ToString(CultureInfo.InvariantCulture) });
            }
            
            // A final zero entry makes sure key "0" exists. Payment documents look up Price["0"]
            // for their VAT rate.
            ExportPrice(new VAT1C { Code = "0", VATValue = "0" });
        }

        /// <summary>
        /// Экспорт ставок НДС
        /// </summary>
        /// <param name="item"></param>
        void ExportPrice(VAT1C item)
        {
            // Maps the rate text to an enumeration value. Only the exact strings "0" and "18" have
            // their own values, and any other rate string gets VatRateDefault. The match is on the
            // text, so the way the rate is formatted decides the result.
            string vatValue;
            switch (item.VATValue)
            {
                case "0":
                    vatValue = "БезНДС";
                    break;
                case "18":
                    vatValue = "НДС18";
                    break;
                default:
                    vatValue = OperationTypesTo1cV8.VatRateDefault;
                    break;
            }
            // Both keys are added only when absent, so the first mapping for a key wins. Group id
            // 3 with rate 18 stores Price["3"] and Price["18"] with the "18" value. A later group
            // with id 18 and rate 10 leaves Price["18"] unchanged and adds only Price["10"].
            if (!Price.ContainsKey(item.Code))
                Price.Add(item.Code, vatValue);
            if (!Price.ContainsKey(item.VATValue))
                Price.Add(item.VATValue, vatValue);
        }
        #endregion

        #region Nomenclature
        /// <summary>
        /// Конвертация номенклатуры
        /// </summary>
        void ExportItems()
        {
            // Items is keyed by the same GetInternalId code that document lines use for
            // DocumentItem1C.Code, which is how lines find their goods.
            Items = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var items = Item.GetAll(null, null, false, true, true, ItemType.Item, default(ItemType));

            foreach (var item in items)
            {
                // The measure code is upper-cased to match the Measures keys, which ExportMeasures
                // upper-cases as well. The country is the fixed code ExportCountries writes.
                // VATValue carries the VAT group id, which Price resolves through its id keys. The
                // parent uses the same prefix + (absolute group id + 100000) shape as item groups.
                ExportItem(new Item1C
                                {
                                    Code = GetInternalId(item.Id, item.Code),
                                    FullName = item.Name2,
                                    IsGroup = string.Empty,
                                    MeasureCode = item.MUnit.ToUpper(),
                                    NomenclatureGroup = string.Empty,
                                    Parent = exporter.Prefix + (Math.Abs(item.GroupId) + 100000).ToString(CultureInfo.InvariantCulture),
                                    VATValue = item.VatGroupId.ToString(CultureInfo.InvariantCulture),
                                    Country = exporter.Prefix + "00000000000",
                                    CustomDeclarationNumber = string.Empty,
                                    IsService = string.Empty,
                                });
            }
        }

        /// <summary>
        /// Выгрузка Номенклатуры
        /// </summary>
        /// <param name="item"></param>
        void ExportItem(Item1C item)
        {
            var xmlObject = new XMLObject(writer);
            string parentItemGroup;
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.IsFolder, OperationTypesTo1cV8.Boolean, item.IsGroup);
            // An item whose parent group was not exported falls back to the first entry enumerated
            // from ItemsGroups instead of throwing. Partners have no such fallback.
            if (!ItemsGroups.TryGetValue(item.Parent, out parentItemGroup))
                parentItemGroup = ItemsGroups.First().Value;
            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.Parent, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], parentItemGroup);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, item.Code);
            xmlObject.WriteLinkEndElement();
            // Measures, CentresWorld and Price are indexed directly. An item whose unit, country
            // or VAT group id is missing from them throws KeyNotFoundException and stops the
            // export.
            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.MeasureRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ЕдиницыИзмерения"], Measures[item.MeasureCode]);
            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CentreRef, OperationTypeTo1cV8Type["cfg:CatalogRef.СтраныМира"], CentresWorld[item.Country]);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Service, OperationTypesTo1cV8.Boolean, item.IsService);
            xmlObject.WriteProperty(OperationTypesTo1cV8.FullName, OperationTypesTo1cV8.String, item.FullName);
            xmlObject.WriteProperty(OperationTypesTo1cV8.ItemGroupRef, OperationTypeTo1cV8Type["cfg:CatalogRef.НоменклатурныеГруппы"], item.NomenclatureGroup);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price[item.VATValue]);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeclarationCountry, OperationTypeTo1cV8Type[OperationTypesTo1cV8.CustomsDeclarationKey], item.CustomDeclarationNumber);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, item.FullName);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteObjectEndElement();
            // The stored link uses the object number just written. Documents written later pull it
            // through Items[code] for every goods line.
            Items[item.Code] = string.Format(OperationTypesTo1cV8.CreateContractBindingTypeLink, objectIndex.ToString(CultureInfo.InvariantCulture), item.Code);
        }
        #endregion

        #region Stores
        /// <summary>
        /// Выгрузка мест хранения
        /// </summary>
        void ExportStores()
        {
            // Stores is keyed by the location code from GetInternalId. This matches the ObjectID
            // that documents set and, for transfers, the PartnerID too.
            Stores = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var locations = Location.GetAll(null, null, true);

            foreach (var location in locations)
            {
                // Every location is exported with the same store type literal and the fixed price
                // type code written by ExportPriceTypes, so PriceTypes must already be filled.
                ExportStore(new Object1C
                                     {
                                         Code = GetInternalId(location.Id, location.Code),
                                         Name = location.Name,
                                         Type = "Склад",
                                         PriceType = "00000000000"
                                     });
            }
        }

        /// <summary>
        /// Конвертация справочника "Склад" в формат 1С
        /// </summary>
        /// <param name="item"></param>
        void ExportStore(Object1C item)
        {
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.IsFolder, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, item.Code);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteProperty(OperationTypesTo1cV8.StoreType, OperationTypeTo1cV8Type["cfg:EnumRef.ВидыСкладов"], item.Type);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, item.Name);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PriceGroup, OperationTypeTo1cV8Type["cfg:CatalogRef.ВидыЦен"], PriceTypes[item.PriceType]);
            xmlObject.WriteObjectEndElement();
            // Uses its own link template, CreateContractStoreLink, rather than the one partners,
            // items, currencies and measures share.
            Stores[item.Code] = string.Format(OperationTypesTo1cV8.CreateContractStoreLink, objectIndex.ToString(CultureInfo.InvariantCulture), item.Code);
        }
        #endregion

        #region Groups
        /// <summary>
        /// Выгрузка групп номенклатуры и контрагентов
        /// </summary>
        void ExportGroups()
        {
            // Item groups go before partner groups. Both must run before ExportPartners and
            // ExportItems, which index the dictionaries filled here.
            ExportItemsGroups();
            ExportPartnersGroups();
        }

        /// <summary>
        /// Выгрузка групп номеклатуры
        /// </summary>
        void ExportItemsGroups()
        {
            // Uses two maps. groupCodes turns a group's hierarchical code into the exported code,
            // prefix + (Id + 100000). ItemsGroups turns that exported code into a link string,
            // filled in as each group is written.
            ItemsGroups = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var groupCodes = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var itemsGroups = ItemsGroup.GetAllFlat();
            // Add throws ArgumentException when a group code repeats. A group with an empty code
            // also throws, because it collides with the seeded entry.
            foreach (var group in itemsGroups)
            {
                groupCodes.Add(group.Code, exporter.Prefix + (group.Id + 100000).ToString(CultureInfo.InvariantCulture));
            }

            // RemoveCode finds the parent's hierarchical code, and groupCodes turns it into the
            // parent's exported code. ExportItemsGroup then indexes ItemsGroups with that code, so
            // GetAllFlat must return each parent before its children. A parent whose code is
            // absent from groupCodes throws here.
            foreach (var group in itemsGroups)
            {
                var g = new Group1C
                {
                    Code = exporter.Prefix + (group.Id + 100000).ToString(CultureInfo.InvariantCulture),
                    Name = group.Name,
                    IsGroup = "Истина",
                    Parent = groupCodes[RemoveCode(group.Code)]
                };

                ExportItemsGroup(g);
            }            
        }

        /// <summary>
        /// Выгрузка группы номеклатуры
        /// </summary>
        /// <param name="group"></param>
        void ExportItemsGroup(Group1C group)
        {
            // Item groups are written as nomenclature objects that differ from items by the folder
            // flag and by having no unit, country or VAT fields.
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.IsFolder, OperationTypesTo1cV8.Boolean, group.IsGroup);
            // The parent's link must already be in ItemsGroups, which holds only while parents are
            // written first. Top-level groups get the seeded empty link.
            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.Parent, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], ItemsGroups[group.Parent]); 
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, group.Code);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, group.Name);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteObjectEndElement();
            // A top-level group has an empty parent link, and a fixed literal takes its place
            // before formatting. The parent link itself is passed into NomGroupsLink together with
            // the folder flag and code.
            var parent = ItemsGroups[group.Parent];
            if (string.IsNullOrEmpty(parent))
                parent = "   <";
            ItemsGroups[group.Code] = string.Format(OperationTypesTo1cV8.NomGroupsLink, objectIndex.ToString(CultureInfo.InvariantCulture), group.IsGroup, parent, group.Code);
        }

        /// <summary>
        /// Выгрузка групп контрагентов
        /// </summary>
        void ExportPartnersGroups()
        {
            // Same scheme as item groups, except groupCodes is filled through the indexer. A
            // repeated code therefore keeps the last group's exported code instead of throwing.
            PartnersGroups = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var groupCodes = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var partnersGroups = PartnersGroup.GetAllFlat();
            foreach (var group in partnersGroups)
            {
                groupCodes[group.Code] = exporter.Prefix + (group.Id + 100000).ToString(CultureInfo.InvariantCulture);
            }
            foreach (var group in partnersGroups)
            {
                // Partner groups must also come from GetAllFlat with parents before children,
                // because ExportPartnersGroup indexes PartnersGroups by the parent's exported
                // code.
                ExportPartnersGroup(new Group1C
                {
                    Code = exporter.Prefix + (group.Id + 100000).ToString(CultureInfo.InvariantCulture),
                    Name = group.Name,
                    IsGroup = "Истина",
                    Parent = groupCodes[RemoveCode(group.Code)],
                });
            }
        }

        /// <summary>
        /// Выгрузка группы контрагентов
        /// </summary>
        /// <param name="group"></param>
        void ExportPartnersGroup(Group1C group)
        {
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.IsFolder, OperationTypesTo1cV8.Boolean, group.IsGroup);
            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.Parent, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], PartnersGroups[group.Parent]);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, group.Code);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, group.Name);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteObjectEndElement();
            // The parent link is read again after writing, so it can be passed into the stored
            // link. An empty parent link is replaced by the same fixed literal that item groups
            // use.
            var parent = PartnersGroups[group.Parent];
            if (string.IsNullOrEmpty(parent))
                parent = "   <";
            PartnersGroups[group.Code] = string.Format(OperationTypesTo1cV8.NomGroupsLink, objectIndex.ToString(CultureInfo.InvariantCulture), group.IsGroup, parent, group.Code);
        }
        #endregion

        #region Currencies
        /// <summary>
        /// Конвертация справочника ВАЛЮТЫ
        /// </summary>
        void ExportCurrencies()
        {
            // Currencies is keyed by the original code, prefix plus currency id. This code is kept
            // in AltCode, while the written code may be replaced in ExportCurrency.
            Currencies = new Dictionary<string, string> { { string.Empty, string.Empty } };
            foreach (var currency in Currency.GetAll())
            {
                ExportCurrency(new Currency1C { Code = exporter.Prefix + currency.Id.ToString(), Name = currency.Name, FullName = currency.Description });
            }
        }

        /// <summary>
        /// Выгрузка валюты
        /// </summary>
        /// <param name="currency"></param>
        void ExportCurrency(Currency1C currency)
        {
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"]]);
            // AltCode is captured before the switch rewrites Code, because the dictionary key is
            // the code before the rewrite while the stored link holds the code after it.
            currency.AltCode = currency.Code;
            // Two exact names get fixed codes and a normalised name, and only the first also
            // replaces the full name. Any other name, including case or spacing variants, keeps
            // its original values.
            switch (currency.Name)
            {
                case "руб.":
                    currency.Code = "643";
                    currency.Name = "руб";
                    currency.FullName = "Российский рубль";
                    break;
                case "руб":
                    currency.Code = "810";
                    currency.Name = "руб";
                    break;
                default:
                    break;
            }

            // Uses the four-argument WriteProperty overload with the object index. Currencies,
            // price types and measures have no separate link block, unlike partners and items.
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, currency.Code, objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, currency.Name);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.FullName, OperationTypesTo1cV8.String, currency.FullName);
            xmlObject.WriteObjectEndElement();
            Currencies[currency.AltCode] = string.Format(OperationTypesTo1cV8.CreateContractBindingTypeLink, objectIndex.ToString(CultureInfo.InvariantCulture), currency.Code);
        }
        #endregion

        #region Price Types
        /// <summary>
        /// Конвертация вида цены
        /// </summary>
        void ExportPriceTypes()
        {
            // Exports one fixed price type. Its code is the literal that stores and sale documents
            // look up in PriceTypes.
            PriceTypes = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var priceType = new PriceType1C
            {
                Code = "00000000000",
                Name = "Прайс со скидками",
                Comment = "."
            };
            ExportPriceType(priceType);
        }

        /// <summary>
        /// Writes the price type with the index-taking WriteProperty overload and records its link
        /// under its code.
        /// </summary>
        void ExportPriceType(PriceType1C priceType)
        {
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.ВидыЦен"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.ВидыЦен"]]);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, priceType.Code, objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, priceType.Name);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, priceType.Comment);
            xmlObject.WriteObjectEndElement();
            PriceTypes[priceType.Code] = string.Format(OperationTypesTo1cV8.CreateContractBindingTypeLink, objectIndex.ToString(CultureInfo.InvariantCulture), priceType.Code);
        }
        #endregion

        #region Countries
        /// <summary>
        /// Конвертация справочника СТРАНЫ
        /// </summary>
        void ExportCountries()
        {
            // Exports only one country. Its code is the prefix plus the literal that every item's
            // Country uses, so all items reference this single entry.
            CentresWorld = new Dictionary<string, string> { { string.Empty, string.Empty } };
            ExportCountry(new Country1C { Code = exporter.Prefix + "00000000000", Name = "Россия", Deleted = string.Empty });
        }

        /// <summary>
        /// Выгрузка Страны
        /// </summary>
        /// <param name="item"></param>
        void ExportCountry(Country1C item)
        {
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.СтраныМира"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.СтраныМира"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, item.Name);    
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, item.Code);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, item.Deleted);
            xmlObject.WriteObjectEndElement();
            // The link template also receives the country name, unlike the code-only templates
            // used for catalogs such as measures.
            CentresWorld[item.Code] = string.Format(OperationTypesTo1cV8.CreateContractCounterpartiesLink, objectIndex.ToString(CultureInfo.InvariantCulture), item.Name, item.Code);
        }
        #endregion

        #region Measures
        /// <summary>
        /// Конвертация Единиц измерения
        /// </summary>
        void ExportMeasures()
        {
            // Measure codes are the upper-cased unit names, which is also how ExportItems looks
            // units up.
            Measures = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var measures = MeasUnit.GetAll();
            foreach (var measure in measures)
            {
                // Blank or whitespace-only names are skipped. An item whose unit is empty resolves
                // to the seeded empty key, while a whitespace-only unit on an item matches no key.
                if (string.IsNullOrWhiteSpace(measure.Name))
                    continue;
                // Names that differ only in case, such as "kg" and "KG", both produce objects, and
                // the second one's link overwrites the first's in Measures.
                var code = measure.Name.ToUpper();
                var name = code;
                    
                ExportUnitOfMeasure(new Measure1C { Code = code, Name = name, FullName = name, Deleted = string.Empty });
            }
        }
        /// <summary>
        /// Writes a measure with the index-taking WriteProperty overload and records its link under
        /// the upper-cased code.
        /// </summary>
        void ExportUnitOfMeasure(Measure1C item)
        {
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.ЕдиницыИзмерения"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.ЕдиницыИзмерения"]]);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, item.Code, objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, item.Name);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, item.Deleted);
            xmlObject.WriteProperty(OperationTypesTo1cV8.FullName, OperationTypesTo1cV8.String, item.FullName);
            xmlObject.WriteObjectEndElement();
            Measures[item.Code] = string.Format(OperationTypesTo1cV8.CreateContractBindingTypeLink, objectIndex.ToString(CultureInfo.InvariantCulture), item.Code);
        }
        #endregion

        #region Firms

        /// <summary>
        /// Выгрузка организаций
        /// </summary>
        void ExportFirms()
        {
            // Firms is keyed by GetInternalId of each company. Documents look up the key that
            // GetFirm builds from CompanyRecord.Default in the same way, so the default company
            // must be among those GetAll returns.
            Firms = new Dictionary<string, string> { { string.Empty, string.Empty } };
            var firms = CompanyRecord.GetAll();
            foreach (var firm in firms)
            {
                var cd = new Firm1C
                {
                    Code = GetInternalId(firm.Id, firm.Code),
                    FullName = firm.Name,
                    KPP = firm.TaxNumber,
                    INN = firm.Bulstat,
                    Name = firm.Name,
                    PartnerKind = "СтатусПартнераЮрЛицо",
                    OKPO = firm.Note2
                };
                // Each company record becomes one firm object, and PartnerKind is the same literal
                // used for partners.
                CreateContractFirmNameLink(cd);
            }
        }

        /// <summary>
        /// Выгрузка в файл данных о фирме
        /// </summary>
        /// <param name="firm"></param>
        void CreateContractFirmNameLink(Firm1C firm)
        {
            var xmlObject = new XMLObject(writer);
            xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], _conversionTypesTo1CObjectTypes[OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"]]);
            xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
            xmlObject.WriteProperty(OperationTypesTo1cV8.Name, OperationTypesTo1cV8.String, firm.Name);
            xmlObject.WriteLinkEndElement();
            xmlObject.WriteProperty(OperationTypesTo1cV8.RegistrationDate, OperationTypesTo1cV8.Date, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.LegalForm, OperationTypesTo1cV8.LegalFormType, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.RegistrationNumber, OperationTypesTo1cV8.String, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.OKPO, OperationTypesTo1cV8.String, firm.OKPO);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Prefix, OperationTypesTo1cV8.String, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.INN, OperationTypesTo1cV8.String, firm.INN);
            xmlObject.WriteProperty(OperationTypesTo1cV8.KPP, OperationTypesTo1cV8.String, firm.KPP);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Code, OperationTypesTo1cV8.String, firm.Code);
            xmlObject.WriteProperty(OperationTypesTo1cV8.PartnerKind, OperationTypeTo1cV8Type["cfg:EnumRef.ВидыПартнеров"], firm.PartnerKind);
            xmlObject.WriteProperty(OperationTypesTo1cV8.Comment, OperationTypesTo1cV8.String, string.Empty);
            xmlObject.WriteProperty(OperationTypesTo1cV8.FullName, OperationTypesTo1cV8.String, firm.FullName);
            xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
            xmlObject.WriteObjectEndElement();
            // The firm link template takes the firm's name, not its code.
            Firms[firm.Code] = string.Format(OperationTypesTo1cV8.CreateContractCompanyNameLink, objectIndex.ToString(CultureInfo.InvariantCulture), firm.Name);
        }
        #endregion

        #region Export Documents
        /// <summary>
        /// Выгрузка документов
        /// </summary>
        void ExportDocuments()
        {
            // Documents maps a document number to its link. Issued and received invoices are
            // exported after the other types, so the base documents they point to are already
            // registered.
            Documents = new Dictionary<string, string> { { string.Empty, string.Empty } };
            ExportDocsAccounts();
            // Payment-based documents and cash-book documents are both produced only when
            // IncomingPayment is among the selected types. Production is selected by
            // ComplexProduction, received invoices by IncomingInvoice and issued invoices by
            // OutgoingInvoice.
            if (exporter.DocumentTypesToExport.Contains(OperationType.IncomingPayment))
                ExportCashBookOperations();
            if (exporter.DocumentTypesToExport.Contains(OperationType.IncomingPayment))
                ExportCashBook();
            if (exporter.DocumentTypesToExport.Contains(OperationType.ComplexProduction))
                ExportAssembly();
            if (exporter.DocumentTypesToExport.Contains(OperationType.IncomingInvoice))
                ExportReceiveInvoice();
            if (exporter.DocumentTypesToExport.Contains(OperationType.OutgoingInvoice))
                ExportWriteOff();
        }

        void ExportDocsAccounts()
        {
            // Collects the operations of each selected type under the shared operations filter
            // into one list. It processes them in this order: purchases, sales, waste,
            // stock-takings, transfers, write-offs, returns.
            var dowmentTypes = new List<Operation>();
            if (exporter.DocumentTypesToExport.Contains(OperationType.Purchase))
                dowmentTypes.AddRange(Purchase.GetAll(new DataQuery(new[] { exporter.OperationsFilter }), OperationDocumentState.Any));
            if (exporter.DocumentTypesToExport.Contains(OperationType.Sale))
                dowmentTypes.AddRange(Sale<SaleDetail>.GetAll(new DataQuery(new[] { exporter.OperationsFilter }), OperationType.Any, OperationDocumentState.Any));
            if (exporter.DocumentTypesToExport.Contains(OperationType.Waste))
                dowmentTypes.AddRange(Warehouse.AdvancedOperations.Business.Operations.Waste.GetAll(new DataQuery(new[] { exporter.OperationsFilter })));
            if (exporter.DocumentTypesToExport.Contains(OperationType.StockTaking))
                dowmentTypes.AddRange(StockTaking.GetAll(new DataQuery(new[] { exporter.OperationsFilter })));
            if (exporter.DocumentTypesToExport.Contains(OperationType.Transfer))
                dowmentTypes.AddRange(Transfer.GetAll(new DataQuery(new[] { exporter.OperationsFilter })));
            if (exporter.DocumentTypesToExport.Contains(OperationType.WriteOff))
                dowmentTypes.AddRange(Warehouse.AdvancedOperations.Business.Operations.WriteOff.GetAll(new DataQuery(new[] { exporter.OperationsFilter })));
            if (exporter.DocumentTypesToExport.Contains(OperationType.Return))
                dowmentTypes.AddRange(Warehouse.AdvancedOperations.Business.Operations.Return.GetAll(new DataQuery(new[] { exporter.OperationsFilter })));
            
            // A fixed "." decimal separator and no group separator make amounts independent of the
            // current culture. The same format object parses them back when totals are summed.
            var formatSum = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = string.Empty };
            foreach (var documentTypes in dowmentTypes)
            {
                double sum = 0;
                double sumIn = 0;
                double sumOut = 0;
                var docType = documentTypes.OperationType;
                // A missing partner code is filled from the partner cache. If the partner is not
                // cached the code stays null, and GetInternalId then builds the key from the id.
                if (documentTypes.PartnerCode == null)
                    documentTypes.PartnerCode = Partner.Cache.GetById(documentTypes.PartnerId)?.Code;

                var docName = new Document1C();
                docName.Items = new List<DocumentItem1C>();
                // The number is the prefix, the operation type as two digits, then the id with at
                // least six digits through Str.PadOrTrimLeft, so type value 7 and id 42 give
                // prefix + "07" + "000042". Both invoice exporters rebuild this exact shape for
                // their base document, so changing it here breaks those references.
                docName.Number = exporter.Prefix + ((int) docType).ToString("00") + Str.PadOrTrimLeft(documentTypes.Id.ToString("000000"), 6, '0');
                docName.Firm = GetFirm();
                docName.Date = documentTypes.Date.ToString("s") + documentTypes.TimeStamp.ToString("hh':'mm':'ss");
                docName.Comments = documentTypes.Note;
                // A partner id below 1 replaces the code with a literal, so such documents use
                // prefix + that literal unless UseInternalID is set.
                docName.Consignee = GetInternalId(documentTypes.PartnerId, documentTypes.PartnerId < 1 ? "00000000000" : documentTypes.PartnerCode);
                docName.Contract = string.Empty;
                docName.ObjectID = GetInternalId(documentTypes.LocationId, documentTypes.LocationCode);
                docName.PartnerID = docName.Consignee;
                docName.PriceType = "00000000000";
                docName.DocType = docType;
                docName.Currency = exporter.Prefix + "00000000000";
                // The contract is computed while PartnerID still holds the partner, before a
                // transfer swaps in its source location below.
                docName.Contract = GetContract(docName.PartnerID, docName.Firm, docType, docName.Currency);
                // A transfer leaves its own location for its target, which GetAll does not read.
                var target = documentTypes is Transfer ? Location.GetById(Transfer.GetById(documentTypes.Id).TargetLocationId) : null;
                // For a transfer, PartnerID becomes the source location's store code and ObjectID
                // becomes the target's. WriteDocumentTypes then writes them as the sender and
                // receiver stores.
                if (target != null)
                {
                    docName.PartnerID = docName.ObjectID;
                    docName.ObjectID = GetInternalId(target.Id, target.Code);
                }

                // Details are loaded explicitly here; DetailsBase is read only after this call.
                documentTypes.LoadDetails();

                foreach (var detail in documentTypes.DetailsBase)
                {
                    // Sum uses the purchase price when Sign is 1 and the sale price otherwise.
                    // With PriceIn 2.5, PriceOut 4, Quantity 3 and Sign 1 this gives Sum "7.5000",
                    // SumIn "7.5000" and SumOut "12.0000". VAT is the item's total group rate, or
                    // "0" when the item or group is missing, and it later keys Price.
                    var item = new DocumentItem1C
                    {
                        Code = GetInternalId(detail.ItemId, detail.ItemCode),
                        PriceIn = detail.PriceIn.ToString("F4", formatSum),
                        PriceOut = detail.PriceOut.ToString("F4", formatSum),
                        Qtty = detail.Quantity.ToString("F4", formatSum),
                        Sum = ((detail.Sign == 1 ? detail.PriceIn : detail.PriceOut) * detail.Quantity).ToString("F4", formatSum),
                        SumIn = (detail.PriceIn * detail.Quantity).ToString("F4", formatSum),
                        SumOut = (detail.PriceOut * detail.Quantity).ToString("F4", formatSum),
                        VAT = Item.Cache.GetById(detail.ItemId)?.GetVATGroup()?.TotalVatValue.ToString(formatSum) ?? "0",
                        VATIn = (detail.VatIn * detail.Quantity).ToString("F4", formatSum),
                        VATOut = (detail.VatOut * detail.Quantity).ToString("F4", formatSum),
                    };

                    docName.Items.Add(item);

                    // Totals add the rounded four-decimal strings after parsing them back with the
                    // same format, so a header total always equals the sum of its printed line
                    // amounts.
                    sum = sum + Convert.ToDouble(item.Sum, formatSum);
                    sumIn = sumIn + Convert.ToDouble(item.SumIn, formatSum);
                    sumOut = sumOut + Convert.ToDouble(item.SumOut, formatSum);

                }
                // Rounding to four places before formatting keeps the header totals in the same
                // shape as the line amounts.
                docName.Sum = Math.Round(sum, 4).ToString("F4", formatSum);
                docName.SumIn = Math.Round(sumIn, 4).ToString("F4", formatSum);
                docName.SumOut = Math.Round(sumOut, 4).ToString("F4", formatSum);

                // Documents without detail lines are not written. GetContract has already run for
                // them, so their contract link is cached and objectIndex has advanced.
                if (docName.Items.Count > 0)
                {
                    WriteDocumentTypes(docName);
                }
            }
        }

        /// <summary>
        /// Определение вида кассового или банковского документа по платежу
        /// </summary>
        static OperationType GetPaymentType(Payment payment, out string comment)
        {
            // Chooses between cash and bank from the payment type. A missing type, or any base
            // type other than Cash, gives a bank payment. The sign picks the direction, where 1
            // means incoming and any other value outgoing. The type name, or empty text, is
            // returned as the starting comment.
            var paymentType = payment.Type;
            comment = paymentType?.Name ?? string.Empty;
            if (paymentType == null || paymentType.BaseType != BasePaymentType.Cash)
                return payment.Sign != 1 ? OperationType.OutgoingBankPayment : OperationType.IncomingBankPayment;

            return payment.Sign != 1 ? OperationType.OutgoingPayment : OperationType.IncomingPayment;
        }

        /// <summary>
        /// Выгрузка документов приходных кассовых и расходных кассовых ордеров по платежам
        /// </summary>
        void ExportCashBookOperations()
        {
            Document1C document1C;
            var dateFilter = exporter.OperationsFilter;
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            // The period is taken from the filter only when it is valid. Otherwise both bounds
            // stay null and are passed to Payment.GetAll that way.
            if (dateFilter.IsValid)
            {
                // The casts to DateTime? accept null values, so a valid filter with one open bound
                // still gives one null bound.
                dateFrom = (DateTime?)dateFilter.Values[0];
                dateTo = (DateTime?)dateFilter.Values[1];
            }
            foreach (var paymentEntry in Payment.GetAll(dateFrom, dateTo, true, default(PartnerType), PaymentBalanceState.Any, false, null))
            {
                document1C = new Document1C { Items = new List<DocumentItem1C>() };
                // The out argument writes straight into the new document's Comments field, which
                // the lines below append to.
                OperationType operationType = GetPaymentType(paymentEntry, out document1C.Comments);

                // Numbered like goods documents, from the chosen payment type and the payment id.
                document1C.Number = exporter.Prefix + ((int)operationType).ToString("00") +
                                    Str.PadOrTrimLeft(paymentEntry.Id.ToString("000000"), 6, '0');
                document1C.Firm = GetFirm();

                // Combines the payment date in sortable form with the time of its creation
                // timestamp.
                document1C.Date = paymentEntry.Date.ToString("s") + paymentEntry.CreatedAt.ToString("hh':'mm':'ss");

                // Appends a literal separator and the transaction number to the type name already
                // in Comments.
                document1C.Comments += (OperationTypesTo1cV8.NumberTemp5 + paymentEntry.TransactionNumber);

                // A payment without a partner (id 0) is attributed to the partner with id 1 from
                // the cache. If that partner is not cached, reading its Id throws.
                if (paymentEntry.PartnerId == 0)
                {
                    var partner = Partner.Cache.GetById(1);
                    paymentEntry.PartnerId = partner.Id;
                    paymentEntry.PartnerCode = partner.Code;
                }

                document1C.Consignee = GetInternalId(paymentEntry.PartnerId, paymentEntry.PartnerCode);
                document1C.Contract = string.Empty;
                document1C.ObjectID = GetInternalId(paymentEntry.LocationId, paymentEntry.LocationCode);
                document1C.PartnerID = document1C.Consignee;
                document1C.PriceType = "00000000000";
                document1C.DocType = operationType;
                document1C.Currency = exporter.Prefix + "00000000000";
                // The amount is written with the invariant culture's default number format, not
                // with the fixed four decimals used for goods documents.
                document1C.Sum = paymentEntry.Quantity.ToString(CultureInfo.InvariantCulture);
                // The contract key depends on the partner and the operation type, so all payments
                // of one direction to one partner share a single contract link.
                document1C.Contract = GetContract(document1C.PartnerID, document1C.Firm, operationType, document1C.Currency);
                WriteDocumentTypes(document1C);
            }
        }

        /// <summary>
        /// Выгрузка документов приходных кассовых и расходных кассовых ордеров по кассовой книге
        /// </summary>
        void ExportCashBook()
        {
            Document1C document1C;

            // Copies the logic, values and validity of the operations filter onto the cash-entry
            // date field, so cash-book entries are selected by the same period.
            var filter = new DataFilter(exporter.OperationsFilter.Logic, DataField.CashEntryDate)
            {
                Values = exporter.OperationsFilter.Values,
                IsValid = exporter.OperationsFilter.IsValid,
            };

            foreach (var cashBookEntry in CashBookEntry.GetAll(new DataQuery(new DataFilter[] { filter })))
            {
                // Entries that CheckCashBook accepts are skipped, and only the remaining entries
                // become cash documents.
                if (CheckCashBook(cashBookEntry))
                    continue;
                document1C = new Document1C();
                document1C.Items = new List<DocumentItem1C>();
                // An incoming direction gives IncomingPayment, and every other direction gives
                // OutgoingPayment.
                OperationType operationType = cashBookEntry.PaymentDirection == TurnoverDirection.Incoming ? OperationType.IncomingPayment : OperationType.OutgoingPayment;

                var prefix = exporter.Prefix;

                // Numbered from the entry's own Number rather than an id. The prefix and two-digit
                // type are the same as for payment documents, so equal values from the two sources
                // produce equal numbers, and Documents keeps only the first.
                document1C.Number = prefix + ((int)operationType).ToString("00") +
                                    Str.PadOrTrimLeft(cashBookEntry.Number.ToString("000000"), 6, '0');
                document1C.Firm = GetFirm();
                document1C.Date = cashBookEntry.Date.ToString("s") + cashBookEntry.TimeStamp.ToString("hh':'mm':'ss");
                document1C.Comments = cashBookEntry.Description;
                // The consignee is just the prefix, and the partner is the prefix plus the literal
                // code. Every cash-book document therefore looks up Partners and gets a contract
                // under that code.
                document1C.Consignee = prefix;
                document1C.Contract = string.Empty;
                document1C.ObjectID = GetInternalId(cashBookEntry.LocationId, cashBookEntry.LocationCode);
                document1C.PartnerID = prefix + "00000000000";
                document1C.PriceType = "00000000000";
                document1C.DocType = operationType;
                document1C.Currency = exporter.Prefix + "00000000000";
                // The amount is written with invariant formatting, the same way as payment
                // amounts.
                document1C.Sum = cashBookEntry.Amount.ToString(CultureInfo.InvariantCulture);
                document1C.Contract = GetContract(document1C.PartnerID, document1C.Firm, operationType, document1C.Currency);
                WriteDocumentTypes(document1C);
            }
        }
        /// <summary>
        /// Проверяет, является ли Операция прочим расходом (False) или расчетом с подотчетниками(True)
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        static bool CheckCashBook(CashBookEntry cb)
        {
            var description = cb.Description;

            // The second comma-separated part of the description, trimmed, is looked up as a
            // partner name. If it names a partner, the entry counts and the method returns true.
            if (description.Split(',').Length > 1 && !string.IsNullOrEmpty(description.Split(',')[1].Trim()) && Partner.GetByName(description.Split(',')[1].Trim()) != null)
                return true;

            string number;
            // Otherwise each space-separated word is reduced to its digits. A word qualifies when
            // exactly ten digits remain and they pass int.TryParse, meaning at most 2147483647:
            // "1234567890" qualifies, "3000000000" does not. A qualifying word returns true when
            // an operation with that id exists or when the word is exactly ten characters long.
            foreach (var str in description.Split(' '))
            {
                number = new string(str.Where(char.IsDigit).ToArray());
                var i = 0;
                if (!string.IsNullOrEmpty(number) && int.TryParse(number, out i) && number.Length == 10)
                {
                    if (Operation.CheckExistsById(null, i) || str.Length == 10)
                        return true;
                }
            }
            // Returns false when the description neither names a partner after a comma nor
            // contains a qualifying ten-digit word.
            return false;
        }
        /// <summary>
        /// Turns each complex production in the period into one production document whose lines are
        /// the products, scaled by the ingredient-to-product ratio.
        /// </summary>
        void ExportAssembly()
        {
            Document1C document1C;
            foreach (var assemblyEntry in ComplexProduction.GetAll(new DataQuery(new[] { exporter.OperationsFilter })))
            {
                assemblyEntry.LoadDetails();
                var productsQuantity = assemblyEntry.Products.Sum(p => p.Quantity);
                // Productions whose products total zero are skipped. This also guarantees that
                // Products is non-empty before Products[0] is read below.
                if (productsQuantity.IsZero()) continue;

                document1C = new Document1C
                {
                    Items = new List<DocumentItem1C>()
                };
                // The suffix is the last two digits of the first product's detail id, padded to
                // two: 7 gives "07" and 123 gives "23". The number is prefix + "25" + padded id +
                // suffix, two characters longer than other document numbers.
                string postFix = assemblyEntry.Products[0].DetailId.ToString().PadLeft(2, '0');
                postFix = postFix.Substring(postFix.Length - 2, 2);
                document1C.Number = exporter.Prefix + 25.ToString("00") + Str.PadOrTrimLeft(assemblyEntry.Id.ToString("000000"), 6, '0') + postFix;
                document1C.Firm = GetFirm();
                document1C.Date = assemblyEntry.Date.ToString("s") +
                                  assemblyEntry.TimeStamp.ToString("hh':'mm':'ss");
                document1C.Comments = assemblyEntry.Note;
                document1C.Consignee = exporter.Prefix + "00000000000";
                document1C.Contract = string.Empty;
                document1C.ObjectID = GetInternalId(assemblyEntry.LocationId, assemblyEntry.LocationCode);
                document1C.PartnerID = exporter.Prefix + "00000000000";
                document1C.PriceType = "00000000000";
                // ClientProduction is set here and converted to ComplexProduction at the start of
                // WriteDocumentTypes.
                document1C.DocType = OperationType.ClientProduction;
                document1C.Currency = exporter.Prefix + "00000000000";
                // The header good is the first product, and its quantity is the total ingredient
                // quantity.
                document1C.GoodID = GetInternalId(assemblyEntry.Products[0].ItemId, assemblyEntry.Products[0].ItemCode);
                var absResult = assemblyEntry.Ingredients.Sum(p => p.Quantity);
                document1C.GoodQtty = absResult.ToString("F4");
                // K is the ingredient total divided by the product total, and each product line is
                // its quantity times K with five decimals. Products 2 and 3 with ingredients
                // totalling 10 give K = 2 and lines "4.00000" and "6.00000", so the lines add up
                // to the ingredient total.
                document1C.K = absResult / productsQuantity;

                foreach (var assemblyInfo in assemblyEntry.Products)
                {
                    document1C.Items.Add(new DocumentItem1C
                    {
                        Code = GetInternalId(assemblyInfo.ItemId, assemblyInfo.ItemCode),
                        Qtty = (assemblyInfo.Quantity * document1C.K).ToString("F5")
                    });
                }

                if (document1C.Items.Count > 0)
                {
                    WriteDocumentTypes(document1C);
                }
            }
        }

        /// <summary>
        /// Выгрузка выставленных счетов-фактур
        /// </summary>
        void ExportWriteOff()
        {
            // Issued invoices are selected by the document-number field, using the logic, values
            // and validity copied from the operations filter.
            var dataFilter = new DataFilter(exporter.OperationsFilter.Logic, DataField.DocumentNumber);
            dataFilter.Values = exporter.OperationsFilter.Values;
            dataFilter.IsValid = exporter.OperationsFilter.IsValid;
            foreach (var invoice in Invoice.GetAllIssued(new DataQuery(new[] { dataFilter }), false))
            {
                // Transfer invoices are skipped, and every other issued invoice becomes one
                // document.
                if (invoice.OperationType == OperationType.TransferInvoice) continue;
                Document1C document1C = new Document1C();
                document1C.Items = new List<DocumentItem1C>();
                // The number is the prefix plus the invoice number formatted with NumberStr and
                // padded to ten characters. Unlike goods documents, it has no type segment.
                document1C.Number = exporter.Prefix + Str.PadOrTrimLeft(invoice.Number.ToString(OperationTypesTo1cV8.NumberStr), 10, '0');
                // Looks up the operation the invoice was made from by its type and number. The
                // result may be null, and the lines below handle that case.
                Operation operation = Operation.GetById(invoice.OperationType, (int)invoice.OperationNumber);
                document1C.Firm = GetFirm();
                // Invoice dates are date-only, with no time part, unlike goods and payment
                // documents.
                document1C.Date = invoice.Date.ToString("yyyy_MM_dd");
                document1C.Comments = invoice.Description;
                document1C.Consignee = exporter.Prefix + "00000000000";
                // BaseDocument rebuilds the number ExportDocsAccounts gave the underlying
                // operation: prefix, two-digit type, padded id. WriteDocumentTypes can then find
                // that operation's link in Documents. When there is no operation, id 1 is used.
                document1C.BaseDocument = exporter.Prefix + ((int)invoice.OperationType).ToString("00") + Str.PadOrTrimLeft((operation?.Id ?? 1).ToString("000000"), 6, '0');
                document1C.SumIn = "0";

                // With no operation, partner id 1 and an empty code are used, so GetInternalId
                // returns prefix + "1" whether or not UseInternalID is set.
                long partnerId = 1;
                string partnerCode = string.Empty;
                if (operation != null)
                {
                    partnerId = operation.PartnerId;
                    if (operation.PartnerCode == null)
                        operation.PartnerCode = Partner.Cache.GetById(operation.PartnerId)?.Code;
                    // A partner id below 1 uses the literal code, the same rule ExportDocsAccounts
                    // applies to its consignee.
                    partnerCode = partnerId < 1 ? "00000000000" : operation.PartnerCode;
                }

                document1C.PartnerID = GetInternalId(partnerId, partnerCode);
                document1C.DocType = OperationType.OutgoingInvoice;
                document1C.Currency = exporter.Prefix + "00000000000";
                // The contract uses the sales-side direction, because GetContract groups
                // OutgoingInvoice with sales.
                document1C.Contract = GetContract(document1C.PartnerID, document1C.Firm, OperationType.OutgoingInvoice, document1C.Currency);

                // Each invoice detail adds one table line. Its code is built like a document
                // number from the invoice's operation type and the detail's Number, and
                // WriteDocumentTypes resolves it through Documents.
                if (operation != null)
                {
                    operation.LoadDetails();
                    foreach (var invoiceDetail in invoice.Details)
                    {
                        DocumentItem1C item = new DocumentItem1C();
                        item.Code = exporter.Prefix + ((int)invoice.OperationType).ToString("00") +
                                    Str.PadOrTrimLeft(Convert.ToInt64(invoiceDetail.Number).ToString("000000"), 6, '0');
                        // SumIn is the operation's sale-price total with four decimals, recomputed
                        // identically on every pass. It stays "0" when there are no invoice
                        // details or no operation.
                        document1C.SumIn = operation.DetailsBase.Sum(d => d.PriceOut * d.Quantity).ToString("F4");
                        document1C.Items.Add(item);
                    }
                }
                // Invoices are written even without lines, unlike goods documents, which require
                // at least one line.
                WriteDocumentTypes(document1C);
            }
        }

        /// <summary>
        /// Выгрузка полученных счетов-фактур
        /// </summary>
        void ExportReceiveInvoice()
        {
            // Mirrors ExportWriteOff for received invoices. It uses GetAllReceived, skips no
            // invoice type, and totals purchase prices instead of sale prices.
            var dataFilter = new DataFilter(exporter.OperationsFilter.Logic, DataField.DocumentNumber);
            dataFilter.Values = exporter.OperationsFilter.Values;
            dataFilter.IsValid = exporter.OperationsFilter.IsValid;
            foreach (var invoice in Invoice.GetAllReceived(new DataQuery(new[] { dataFilter }), false))
            {
                Document1C document1C = new Document1C();
                document1C.Items = new List<DocumentItem1C>();
                document1C.Number = exporter.Prefix + Str.PadOrTrimLeft(invoice.Number.ToString(OperationTypesTo1cV8.NumberStr), 10, '0');
                Operation operation = Operation.GetById(invoice.OperationType, (int)invoice.OperationNumber);

                document1C.Firm = GetFirm();
                document1C.Date = invoice.Date.ToString("yyyy_MM_dd");
                document1C.Comments = invoice.Description;
                document1C.Consignee = exporter.Prefix + "00000000000";
                document1C.BaseDocument = exporter.Prefix + ((int)invoice.OperationType).ToString("00") + Str.PadOrTrimLeft((operation?.Id ?? 1).ToString("000000"), 6, '0');
                document1C.SumIn = "0";

                long partnerId = 1;
                string partnerCode = string.Empty;
                if (operation != null)
                {
                    partnerId = operation.PartnerId;
                    if (operation.PartnerCode == null)
                        operation.PartnerCode = Partner.Cache.GetById(operation.PartnerId)?.Code;
                    // A partner id below 1 uses the literal code, as for issued invoices.
                    partnerCode = partnerId < 1 ? "00000000000" : operation.PartnerCode;
                }

                document1C.PartnerID = GetInternalId(partnerId, partnerCode);
                document1C.DocType = OperationType.IncomingInvoice;
                document1C.Currency = exporter.Prefix + "00000000000";
                // The contract uses the purchase-side direction, because GetContract groups
                // IncomingInvoice with purchases.
                document1C.Contract = GetContract(document1C.PartnerID, document1C.Firm, OperationType.IncomingInvoice, document1C.Currency);

                if (operation != null)
                {
                    operation.LoadDetails();
                    foreach (var invoiceDetail in invoice.Details)
                    {
                        DocumentItem1C item = new DocumentItem1C();
                        item.Code = exporter.Prefix + ((int)invoice.OperationType).ToString("00") +
                                    Str.PadOrTrimLeft(Convert.ToInt64(invoiceDetail.Number).ToString("000000"), 6, '0');
                        // SumIn is the operation's purchase-price total with four decimals, again
                        // recomputed identically for each invoice detail.
                        document1C.SumIn = operation.DetailsBase.Sum(detail => detail.PriceIn * detail.Quantity).ToString("F4");
                        document1C.Items.Add(item);
                    }
                }
                WriteDocumentTypes(document1C);
            }
        }

        /// <summary>
        /// Write specified document into xml
        /// </summary>
        /// <param name="documentTypes"></param>
        void WriteDocumentTypes(Document1C documentTypes)
        {
            // Production documents are created as ClientProduction and mapped here to
            // ComplexProduction, which has an entry in the document-type table.
            if (documentTypes.DocType == OperationType.ClientProduction)
                documentTypes.DocType = OperationType.ComplexProduction;
            string docName;
            // Types without an entry in TypesOfDocumnetsToUpdateLinksConversion return before
            // anything is written and use no object number.
            if (!TypesOfDocumnetsToUpdateLinksConversion.TryGetValue(documentTypes.DocType, out docName)) return;

            var xmlObject = new XMLObject(writer);
            // An exception while writing one document is logged as a warning, and the export goes
            // on with the next document. Elements already written for the failed document remain
            // in the output.
            try
            {
                // The object's link block holds the date and number, which identify the document
                // to objects that reference it.
                xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), docName, _conversionTypesTo1CObjectTypes[docName]);
                xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
                xmlObject.WriteProperty(OperationTypesTo1cV8.Date, OperationTypesTo1cV8.Date, documentTypes.Date);
                xmlObject.WriteProperty(OperationTypesTo1cV8.ObjectNum, OperationTypesTo1cV8.String, documentTypes.Number);
                xmlObject.WriteLinkEndElement();

                // Each case writes the header properties of one document type. A case reads only
                // the Document1C fields that the matching exporter filled, and version checks add
                // or drop properties for the pre-8.3 layout.
                switch (documentTypes.DocType)
                {
                    case OperationType.OutgoingInvoice:
                        // The base document is found through the rebuilt number and typed as the
                        // sale document type. DocumentSum for issued invoices is SumIn, which
                        // ExportWriteOff filled with the sale-price total.
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.BaseDocument, OperationTypesTo1cV8.SaleDocumentType, Documents[documentTypes.BaseDocument]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AccountNumber, OperationTypesTo1cV8.AccountNumberType, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumIn);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PostedState, OperationTypesTo1cV8.Boolean, "false");
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        // The contract is written raw from the link string GetContract returned
                        // for this partner, firm, type and currency.
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Checked, OperationTypesTo1cV8.Boolean, "false");
                        break;

                    case OperationType.IncomingInvoice:
                        // Same properties as the issued invoice, in another order and without the
                        // posted and checked flags, with the base document typed as a purchase
                        // document.
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.BaseDocument, OperationTypesTo1cV8.PurchaseDocumentType, Documents[documentTypes.BaseDocument]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AccountNumber, OperationTypesTo1cV8.AccountNumberType, string.Empty);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumIn);
                        break;

                    // The purchase header uses the purchase-price total SumIn and the supplier
                    // settlement account. AdvanceAccount and ProcessingMethod are written only for
                    // the pre-8.3 version, and Posted only for later versions.
                    case OperationType.Purchase:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.PurchaseOperationKindType, OperationTypesTo1cV8.GoodsOperationKind);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DateEnter, OperationTypesTo1cV8.Date, documentTypes.Date);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.NumberEnter, OperationTypesTo1cV8.String, documentTypes.Number);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SumIncludesVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyRate, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AccountVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumIn);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SupplierSettlementAccount);
                        if (IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.ReflectInTaxAccounting, OperationTypesTo1cV8.Boolean, "Истина");
                        // Stores[ObjectID] is the document's location. A location that was not
                        // exported throws here, and the handler below logs it.
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        if (IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.ProcessingMethod, OperationTypesTo1cV8.ProcessingMethodType, OperationTypesTo1cV8.ProcessingMethodValue);
                        break;

                    // The sale header uses the sale-price total SumOut, the buyer settlement
                    // account and the fixed price-type code. The pre-8.3 version adds the
                    // processing method and advance account.
                    case OperationType.Sale:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.SaleOperationKindType, OperationTypesTo1cV8.SaleOperationKind);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SumIncludesVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AccountVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumOut);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.BuyerSettlementAccount);
                        if (IsPre8_3)
                        {
                            xmlObject.WriteProperty(OperationTypesTo1cV8.ProcessingMethod, OperationTypesTo1cV8.ProcessingMethodType, OperationTypesTo1cV8.ProcessingMethodValue);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                        }
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PriceType, OperationTypeTo1cV8Type["cfg:CatalogRef.ВидыЦен"], PriceTypes[documentTypes.PriceType]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        break;

                    // The waste header references the write-off kind exported first. Income and
                    // expense accounts use V82 property names for pre-8.3, and later versions add
                    // subconto values. No document sum is written here.
                    case OperationType.Waste:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.WasteOperationKindType, OperationTypesTo1cV8.GoodsOperationKind);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SumIncludesVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyRate, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.ReflectInTaxAccounting, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AccountVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Checked, OperationTypesTo1cV8.Boolean, string.Empty);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WriteOffKindRef, OperationTypeTo1cV8Type["cfg:EnumRef.ВидыОперацийСписаниеТоваров"], WriteOffKinds[OperationTypesTo1cV8.WriteOffGoods]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SupplierSettlementAccount);
                        if (IsPre8_3)
                        {
                            xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.IncomeAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.ExpenseAccountCode);
                        }
                        else
                        {
                            xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.IncomeAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.IncomeSubconto);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.ExpenseAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.ExpenseSubconto);
                        }
                        xmlObject.WriteProperty(OperationTypesTo1cV8.VatAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.VatAccountCode);
                        break;

                    // The stock-taking header holds only comments, firm, deletion mark and store,
                    // and all quantities come from the lines.
                    case OperationType.StockTaking:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        break;

                    // The production header carries the produced good and its quantity from
                    // ExportAssembly, plus the product account under the property name for the
                    // version.
                    case OperationType.ComplexProduction:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.ProductionOperationKindType, OperationTypesTo1cV8.ProductionOperationKind);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.ProductionKind, OperationTypesTo1cV8.ProductionKindType, OperationTypesTo1cV8.ProductionKindValue);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentTypes.GoodID]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentTypes.GoodQtty);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(IsPre8_3 ? OperationTypesTo1cV8.AccountingAccountV82 : OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.ProductAccountCode);
                        break;

                    // Writes the sender store from PartnerID and the receiver store from ObjectID,
                    // as swapped in ExportDocsAccounts, so both must be exported locations.
                    case OperationType.Transfer:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.TransferOperationKindType, OperationTypesTo1cV8.TransferOperationKind);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.SenderWarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.PartnerID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ReceiverWarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        break;

                    // The consignment sale header writes no partner or contract. A separate
                    // incoming cash document with those is written after this object ends.
                    case OperationType.ConsignmentSale:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SumIncludesVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AccountVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumOut);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementRate, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CashAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.CashAccountCode);
                        break;

                    // The write-off header writes the comments under two properties and uses the
                    // TransferOperationKind value with the write-off kind type.
                    case OperationType.WriteOff:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocCommentTwo, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.WriteOffOperationKindType, OperationTypesTo1cV8.TransferOperationKind);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        break;

                    // The return header uses sale-side totals and the buyer settlement account,
                    // with correspondent and advance accounts written for every version.
                    case OperationType.Return:
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.ReturnOperationKindType, OperationTypesTo1cV8.SaleOperationKind);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SumIncludesVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyRate, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AccountVat, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumOut);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.BuyerSettlementAccount);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CorrespondentAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.CorrespondentAccountCode);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.WarehouseRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Склады"], Stores[documentTypes.ObjectID]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        break;

                    // The incoming cash header is followed by one payment-details record that
                    // settles against the first unpaid-document helper (NumberTemp) at the zero
                    // VAT rate. Sum fills the document, settlement and payment sums.
                    case OperationType.IncomingPayment:
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocCommentTwo, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentPurpose, OperationTypesTo1cV8.String, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentBasis, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.IncomingCashOperationKindType, OperationTypesTo1cV8.PaymentFromBuyer);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CashAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.CashAccountCode);
                        xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.PaymentDetails);
                        xmlObject.WriteRecordStartElement();
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.SettlementDocument, OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"], UnpaidDocuments[OperationTypesTo1cV8.NumberTemp]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price["0"]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.BuyerSettlementAccount);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                        if (IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentProcessingMethod, OperationTypesTo1cV8.PaymentProcessingMethodType, OperationTypesTo1cV8.ProcessingMethodValue);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteRecordEndElement();
                        xmlObject.WriteTablePartEndElement();
                        break;

                    // For later versions, the incoming bank payment adds the settlement document,
                    // settlement account and operation kind, and opens a payment-details record.
                    // The pre-8.3 path opens none of these.
                    case OperationType.IncomingBankPayment:
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentDescription, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        if (!IsPre8_3)
                        {
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.SettlementDocument, OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"], UnpaidDocuments[OperationTypesTo1cV8.NumberTemp]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.BuyerSettlementAccount);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.IncomingBankOperationKindType, OperationTypesTo1cV8.PaymentFromBuyer);
                        }
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        if (!IsPre8_3)
                        {
                            xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.PaymentDetails);
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                        }
                        // VAT is written in both paths: inside the open record for later versions,
                        // and at header level for pre-8.3.
                        xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, string.Empty);
                        // The pre-8.3 path ends here. No table part or record was opened on this
                        // path, so there is nothing to close.
                        if (IsPre8_3)
                            break;
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteRecordEndElement();
                        xmlObject.WriteTablePartEndElement();
                        break;

                    // The outgoing cash header mirrors the incoming one, but it settles against
                    // the second helper (NumberTemp1) and uses the payment-to-supplier operation
                    // kind.
                    case OperationType.OutgoingPayment:
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Recipient, OperationTypesTo1cV8.String, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocCommentTwo, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Appendix, OperationTypesTo1cV8.String, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentPurpose, OperationTypesTo1cV8.String, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DeletionMark, OperationTypesTo1cV8.Boolean, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.OutgoingCashOperationKindType, OperationTypesTo1cV8.PaymentToSupplier);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CashAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.CashAccountCode);
                        xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.PaymentDetails);
                        xmlObject.WriteRecordStartElement();
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.SettlementDocument, OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"], UnpaidDocuments[OperationTypesTo1cV8.NumberTemp1]);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price["0"]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.BuyerSettlementAccount);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                        if (IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentProcessingMethod, OperationTypesTo1cV8.PaymentProcessingMethodType, OperationTypesTo1cV8.ProcessingMethodValue);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, string.Empty);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        xmlObject.WriteRecordEndElement();
                        xmlObject.WriteTablePartEndElement();
                        break;

                    // For pre-8.3, the outgoing bank payment writes only header fields. Later
                    // versions add the operation kind, the posted flag and a details record that
                    // settles against NumberTemp1.
                    case OperationType.OutgoingBankPayment:
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentDescription, OperationTypesTo1cV8.String, documentTypes.Comments);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.OutgoingBankOperationKindType, OperationTypesTo1cV8.PaymentToSupplier);
                        xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                        if (!IsPre8_3)
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                        xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                        if (!IsPre8_3)
                        {
                            xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.PaymentDetails);
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.SettlementDocument, OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"], UnpaidDocuments[OperationTypesTo1cV8.NumberTemp1]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.BuyerSettlementAccount);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, string.Empty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                            xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentSum, OperationTypesTo1cV8.Decimal, documentTypes.Sum);
                            xmlObject.WriteRecordEndElement();
                            xmlObject.WriteTablePartEndElement();
                        }
                        break;

                    default:
                        break;
                }
                // A goods table part is opened only when there are lines. Invoices and production
                // use named table parts, and every other type uses the one the parameterless
                // overload opens.
                if (documentTypes.Items.Count > 0)
                {
                    switch(documentTypes.DocType)
                    {
                        case OperationType.OutgoingInvoice:
                            xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.OpContractProducts);
                            break;
                        case OperationType.IncomingInvoice:
                            xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.OpContractProducts);
                            break;
                        case OperationType.ComplexProduction:
                            xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.Good);
                            break;
                        default:
                            xmlObject.WriteTablePartStartElement();
                            break;
                    }
                }

                // The document is registered in Documents by number before its lines are written,
                // and a repeated number keeps the first link. Invoices exported later resolve
                // their base documents through this entry.
                if (!Documents.ContainsKey(documentTypes.Number))
                {
                    Documents.Add(documentTypes.Number, string.Format(OperationTypesTo1cV8.DocumentLink, objectIndex.ToString(CultureInfo.InvariantCulture), documentTypes.Number, documentTypes.Date));
                }

                // Each line is written in the layout of its document type. Types without a case
                // below write nothing for their lines.
                foreach (var documentType in documentTypes.Items)
                {
                    switch (documentTypes.DocType)
                    {
                        // An invoice line only references a document through Documents[code]. A
                        // code with no registered document throws, and the handler below logs it.
                        case OperationType.OutgoingInvoice:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.BaseDocument, OperationTypesTo1cV8.PurchaseDocumentType, Documents[documentType.Code]);
                            xmlObject.WriteRecordEndElement();
                            break;
                        case OperationType.IncomingInvoice:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.BaseDocument, OperationTypesTo1cV8.PurchaseDocumentType, Documents[documentType.Code]);
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Purchase lines carry purchase-side values: VATIn, SumIn and PriceIn. The
                        // VAT rate is looked up in Price by the line's rate string, and the
                        // version decides the account property names, with subconto added after
                        // pre-8.3.
                        case OperationType.Purchase:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, documentType.VATIn);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price[documentType.VAT]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Sum, OperationTypesTo1cV8.Decimal, documentType.SumIn);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Price, OperationTypesTo1cV8.Decimal, documentType.PriceIn);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.DeclarationCountry, OperationTypeTo1cV8Type[OperationTypesTo1cV8.CustomsDeclarationKey], null);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.CorrespondentAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.CorrespondentAccountCode);
                            if (IsPre8_3)
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            else
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Sale lines carry sale-side values (VATOut, SumOut, PriceOut) and the
                        // sale income and expense accounts. Later versions add subconto values.
                        case OperationType.Sale:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, documentType.VATOut);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price[documentType.VAT]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Sum, OperationTypesTo1cV8.Decimal, documentType.SumOut);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Price, OperationTypesTo1cV8.Decimal, documentType.PriceOut);
                            if (IsPre8_3)
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeAccountItemV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SaleIncomeAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseAccountItemV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SaleExpenseAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.VatItemAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.VatItemAccountCode);
                            }
                            else
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeAccountItem, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SaleIncomeAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeSubcontoItem, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.SaleIncomeSubconto);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseAccountItem, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SaleExpenseAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseSubcontoItem, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.SaleExpenseSubconto);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.VatItemAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.VatItemAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Waste lines use purchase-side values, like purchase lines, plus a
                        // correspondent account.
                        case OperationType.Waste:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, documentType.VATIn);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price[documentType.VAT]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Sum, OperationTypesTo1cV8.Decimal, documentType.SumIn);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Price, OperationTypesTo1cV8.Decimal, documentType.PriceIn);
                            if (IsPre8_3)
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            else
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            xmlObject.WriteProperty(OperationTypesTo1cV8.CorrespondentAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.CorrespondentAccountCode);
                            xmlObject.WriteRecordEndElement();
                            break;
                        case OperationType.StockTaking:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            // Quantities are parsed with the invariant culture, which matches the
                            // "." separator written in ExportDocsAccounts. A positive quantity
                            // goes to Qtty and AccountQtty gets "0". Any other value moves to
                            // AccountQtty with its first character removed, so "-3.0000" becomes
                            // "3.0000" and Qtty gets "0".
                            if (Convert.ToDouble(documentType.Qtty, CultureInfo.InvariantCulture) > 0)
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountQtty, OperationTypesTo1cV8.Decimal, "0");
                                xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            }
                            else
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountQtty, OperationTypesTo1cV8.Decimal, documentType.Qtty.Substring(1));
                                xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, "0");
                            }
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Sum, OperationTypesTo1cV8.Decimal, documentType.SumIn);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Price, OperationTypesTo1cV8.Decimal, documentType.PriceIn);
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Production lines carry each product with its K-scaled quantity and the
                        // material account.
                        case OperationType.ComplexProduction:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(IsPre8_3 ? OperationTypesTo1cV8.AccountingAccountV82 : OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.MaterialAccountCode);
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Transfer lines use the purchase price and the same goods account on both
                        // the sending and the receiving side.
                        case OperationType.Transfer:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Price, OperationTypesTo1cV8.Decimal, documentType.PriceIn);
                            if (IsPre8_3)
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ReceiverAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            else
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ReceiverAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ReceiverSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Consignment lines match the later-version sale line layout and always
                        // use the non-V82 property names, whatever the version.
                        case OperationType.ConsignmentSale:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, documentType.VATOut);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price[documentType.VAT]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Sum, OperationTypesTo1cV8.Decimal, documentType.SumOut);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Price, OperationTypesTo1cV8.Decimal, documentType.PriceOut);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.DeclarationCountry, OperationTypeTo1cV8Type[OperationTypesTo1cV8.CustomsDeclarationKey], null);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeAccountItem, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SaleIncomeAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeSubcontoItem, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.SaleIncomeSubconto);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseAccountItem, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.SaleExpenseAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseSubcontoItem, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.SaleExpenseSubconto);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VatItemAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.VatItemAccountCode);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Write-off lines carry only the good, the quantity, the declaration field
                        // and the goods account, with no price or sum.
                        case OperationType.WriteOff:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.DeclarationCountry, OperationTypeTo1cV8Type[OperationTypesTo1cV8.CustomsDeclarationKey], null);
                            if (IsPre8_3)
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            else
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            xmlObject.WriteRecordEndElement();
                            break;
                        // Return lines carry sale-side values plus CostSum from the purchase side.
                        // They use the general income and expense accounts instead of the
                        // sale-specific ones.
                        case OperationType.Return:
                            xmlObject.WriteRecordStartElement();
                            xmlObject.WritePropertyRaw(OperationTypesTo1cV8.GoodRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Номенклатура"], Items[documentType.Code]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, documentType.VATOut);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.DeclarationCountry, OperationTypeTo1cV8Type[OperationTypesTo1cV8.CustomsDeclarationKey], null);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.CostSum, OperationTypesTo1cV8.Decimal, documentType.SumIn);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Qtty, OperationTypesTo1cV8.Decimal, documentType.Qtty);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price[documentType.VAT]);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Sum, OperationTypesTo1cV8.Decimal, documentType.SumOut);
                            xmlObject.WriteProperty(OperationTypesTo1cV8.Price, OperationTypesTo1cV8.Decimal, documentType.PriceOut);
                            if (IsPre8_3)
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeAccountItemV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.IncomeAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseAccountItemV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.ExpenseAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccountV82, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.VatItemAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.VatItemAccountCode);
                            }
                            else
                            {
                                xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeAccountItem, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.IncomeAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.IncomeSubcontoItem, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.IncomeSubconto);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseAccountItem, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.ExpenseAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.ExpenseSubcontoItem, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.ExpenseSubconto);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.GoodsAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.VatItemAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.VatItemAccountCode);
                                xmlObject.WriteProperty(OperationTypesTo1cV8.AccountingSubcontoRef, OperationTypesTo1cV8.Subconto, OperationTypesTo1cV8.GoodsAccountCode);
                            }
                            xmlObject.WriteRecordEndElement();
                            break;
                        default:
                            break;
                    }
                }

                // The table part is closed only when it was opened, which means only when the
                // document has lines.
                if (documentTypes.Items.Count > 0)
                    xmlObject.WriteTablePartEndElement();
                
                xmlObject.WriteObjectEndElement();

                // A consignment sale is followed by a second object: an incoming cash document
                // with the same date, numbered NumberLink + the sale's number, for the full
                // SumOut. It settles against the first unpaid-document helper and takes its own
                // object number, but it is not registered in Documents.
                if (documentTypes.DocType == OperationType.ConsignmentSale)
                {
                    xmlObject.WriteObjectStartElement((++objectIndex).ToString(CultureInfo.InvariantCulture), TypesOfDocumnetsToUpdateLinksConversion[OperationType.IncomingPayment], _conversionTypesTo1CObjectTypes[TypesOfDocumnetsToUpdateLinksConversion[OperationType.IncomingPayment]]);
                    xmlObject.WriteLinkStartElement(objectIndex.ToString(CultureInfo.InvariantCulture));
                    xmlObject.WriteProperty(OperationTypesTo1cV8.Date, OperationTypesTo1cV8.Date, documentTypes.Date);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.ObjectNum, OperationTypesTo1cV8.String, OperationTypesTo1cV8.NumberLink + documentTypes.Number);
                    xmlObject.WriteLinkEndElement();
                    xmlObject.WritePropertyRaw(OperationTypesTo1cV8.CurrencyRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Валюты"], Currencies[documentTypes.Currency]);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.Comments, OperationTypesTo1cV8.String, documentTypes.Comments);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.DocCommentTwo, OperationTypesTo1cV8.String, documentTypes.Comments);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentPurpose, OperationTypesTo1cV8.String, string.Empty);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentBasis, OperationTypesTo1cV8.String, documentTypes.Comments);
                    xmlObject.WritePropertyRaw(OperationTypesTo1cV8.PartnerRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты"], Partners[documentTypes.PartnerID]);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.OperationsKind, OperationTypesTo1cV8.IncomingCashOperationKindType, OperationTypesTo1cV8.PaymentFromBuyer);
                    xmlObject.WritePropertyRaw(OperationTypesTo1cV8.FirmRef, OperationTypeTo1cV8Type["cfg:CatalogRef.Организации"], Firms[documentTypes.Firm]);
                    if (!IsPre8_3)
                        xmlObject.WriteProperty(OperationTypesTo1cV8.Posted, OperationTypesTo1cV8.Boolean, "Истина");
                    xmlObject.WriteProperty(OperationTypesTo1cV8.DocumentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumOut);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.CashAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.CashAccountCode);
                    xmlObject.WriteTablePartStartElement(OperationTypesTo1cV8.PaymentDetails);
                    xmlObject.WriteRecordStartElement();
                    xmlObject.WritePropertyRaw(OperationTypesTo1cV8.SettlementDocument, OperationTypeTo1cV8Type["cfg:DocumentRef.ОперацияПоНеОплаченнымДокументам"], UnpaidDocuments[OperationTypesTo1cV8.NumberTemp]);
                    xmlObject.WritePropertyRaw(OperationTypesTo1cV8.ContractRef, OperationTypeTo1cV8Type["cfg:CatalogRef.ПартнерыИКонтрагенты1"], documentTypes.Contract);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.VatRate, OperationTypeTo1cV8Type["cfg:EnumRef.СтавкиНДС"], Price["0"]);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.BuyerSettlementAccount);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.AdvanceAccount, OperationTypesTo1cV8.ChartOfAccounts, OperationTypesTo1cV8.AdvanceAccountCode);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.VAT, OperationTypesTo1cV8.Decimal, string.Empty);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.SettlementSum, OperationTypesTo1cV8.Decimal, documentTypes.SumOut);
                    xmlObject.WriteProperty(OperationTypesTo1cV8.CurrencyMultiplicity, OperationTypesTo1cV8.Decimal, "00000000000");
                    xmlObject.WriteProperty(OperationTypesTo1cV8.PaymentSum, OperationTypesTo1cV8.Decimal, documentTypes.SumOut);
                    xmlObject.WriteRecordEndElement();
                    xmlObject.WriteTablePartEndElement();
                    xmlObject.WriteObjectEndElement();
                }
            }
            catch (Exception exception)
            {
                // A failed document is only logged, so WriteXml keeps writing the remaining
                // documents.
                ErrorHandling.LogException(exception, null, ErrorSeverity.Warning);
            }
        }
        #endregion

        #region Helper functions.
        /// <summary>
        /// Конвертация идентификатора элементов в 1С
        /// </summary>
        /// <param name="id"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private string GetInternalId(long id, string code)
        {
            // Builds an object code in one of three ways, each starting with the prefix. With
            // UseInternalID it uses the absolute id, so -5 gives prefix + "5". Otherwise it uses a
            // non-blank code, trimmed. Otherwise id 1 gives prefix + "1", and any other id gives
            // prefix + the zero literal + its absolute value, so 42 gives prefix + "00000000000" +
            // "42". Every key and reference passes through here.
            if (exporter.UseInternalID)
                return exporter.Prefix + Math.Abs(id).ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrWhiteSpace(code))
                return exporter.Prefix + code.Trim();
            return exporter.Prefix + (id == 1 ? id.ToString(CultureInfo.InvariantCulture) : "00000000000" + Math.Abs(id));
        }

        /// <summary>
        /// Код родительской группы (без последнего уровня)
        /// </summary>
        private string RemoveCode(string code)
        {
            // Treats the last three characters as the lowest level: "001004" gives "001", and a
            // code of three characters or fewer gives the empty key that every group map is seeded
            // with.
            if (code.Length > 3)
                return code.Substring(0, code.Length - 3);
            return string.Empty;
        }

        private string GetFirm()
        {
            // Every document uses the default company as its firm, so its key must be in Firms.
            CompanyRecord company = CompanyRecord.Default;
            return GetInternalId(company.Id, company.Code);
        }

        /// <summary>
        /// Returns the contract link for a partner, firm, operation type and currency, creating it
        /// on first use. Links are cached by a code derived from the partner code and the operation
        /// type. The cache is created lazily and never cleared, so it lives as long as this writer
        /// instance.
        /// </summary>
        private string GetContract(string PartneriD, string firm, OperationType operationType, string currency)
        {
            if (SpecificationCacheToAccounDocs == null)
            {
                SpecificationCacheToAccounDocs = new Dictionary<string, string>();
            }

            // Sales-side types (issued invoice, sale, incoming cash) get one direction literal and
            // purchase-side types (received invoice, purchase, outgoing cash) get another. Every
            // other type, including bank payments, keeps the default literal.
            string directionPostfix = "00000000000";
            // The contract name joins a prefix, the partner code, a separator literal and the
            // operation type's enum name.
            var contractName = OperationTypesTo1cV8.ContractNamePrefix + PartneriD + OperationTypesTo1cV8.NumberTemp5 + operationType.ToString();
            switch (operationType)
            {
                case OperationType.OutgoingInvoice:
                case OperationType.Sale:
                case OperationType.IncomingPayment:
                    directionPostfix = "00000000023";
                    break;
                case OperationType.IncomingInvoice:
                case OperationType.Purchase:
                case OperationType.OutgoingPayment:
                    directionPostfix = "00000000024";
                    break;
                default:
                    break;
            }

            // Strips the prefix from the partner code. Replace removes every occurrence of the
            // prefix, not only a leading one.
            var shortItemCode = PartneriD;
            if (!string.IsNullOrEmpty(exporter.Prefix))
                shortItemCode = PartneriD.Replace(exporter.Prefix, string.Empty);

            var innerPosfix = string.Empty;
            int intItemCode;
            // A numeric partner code n gives (10000000 + n) formatted with NumberTemp4 followed by
            // the two-digit type, so 15 with type 7 gives formatted 10000015 followed by "07". A
            // non-numeric code depends only on the type, so all such partners of one type share
            // the first cached contract.
            if (!int.TryParse(shortItemCode.Trim(), out intItemCode))
            {
                innerPosfix = (1000000000+(int)operationType).ToString(OperationTypesTo1cV8.NumberStr);
            }
            else
            {
                innerPosfix = (10000000 + intItemCode).ToString(OperationTypesTo1cV8.NumberTemp4) + ((int)operationType).ToString("00");
            }

            var ContractCode = innerPosfix;
            string ContractLink;
            // On the first call for a code, the link gets a fresh object number from objectIndex,
            // so no later object reuses it. No separate object is written: the formatted string,
            // which includes the partner, currency and firm links, is what each document embeds.
            if (!SpecificationCacheToAccounDocs.TryGetValue(ContractCode, out ContractLink))
            {
                objectIndex = objectIndex + 1;
                var intIndex = objectIndex;
                ContractLink = string.Format(OperationTypesTo1cV8.CreateContractV82ContractLink,
                intIndex,
                ContractCode.Substring(1),
                contractName,
                Partners[PartneriD],
                Currencies[currency],
                Firms[firm],
                directionPostfix);
                // Stored under the contract code, so later calls with the same partner code and
                // type return this exact link, even for a different firm or currency.
                SpecificationCacheToAccounDocs.Add(ContractCode, ContractLink);
            }

            return ContractLink;
        }
        #endregion
    }
}
