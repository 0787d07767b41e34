/*
 * Carries the export/import settings: a numeric Mode that chooses the transport and format, a
 * cloud address with its credentials, and flags that shape what an export or import includes. The
 * Is… methods each test Mode against one fixed value, so callers need not compare numbers
 * themselves.
 */
using System;

namespace Warehouse.Business
{
    public class ExportImportConfig
    {
        public static String EXPORT_IMPORT_CATEGORY = "ExportImport";
        public static String EXPORT_IMPORT_PROFILE = "ExportImportProfile";
        public static String EXPORT_IMPORT_SETTINGS = "ExportImportCloudSettings";

        // Mode: 0 = Station File XML, 1 = Server File XML, 2 = Station Online Accounting JSON, 3 = Station Online Shop JSON, 4 = Station File JSON, 5 = Station File Versat
        public int Mode { get; set; }
        public string UrlCloud { get; set; }
        public string UrlCloudUser { get; set; }
        public string UrlCloudPassword { get; set; }
        public bool DeleteAfterExport { get; set; }
        public bool IncludeItemsOnExport { get; set; }
        public bool IncludeAllOperationsOnExport { get; set; }
        public bool IgnoreInternalPurchaseOnImport { get; set; }

        public Boolean UpdatePricesOnImport { get; set; }
        public string EntityCodeOnImortExport { get; set; }

        /// <summary>
        /// Each of the six checks is an exact equality, so at most one returns true, and a Mode
        /// outside 0 to 5 makes all of them false.
        /// </summary>
        public bool IsStationFileXML()
        {
            return this.Mode == 0;
        }

        public bool IsServerFileXML()
        {
            return this.Mode == 1;
        }

        public bool IsStationOnlineAccountingJSON()
        {
            return this.Mode == 2;
        }

        public bool IsStationOnlineShopJSON()
        {
            return this.Mode == 3;
        }

        public bool IsStationFileJSON()
        {
            return this.Mode == 4;
        }

        public bool IsStationFileVersat()
        {
            return this.Mode == 5;
        }
    }
}
