/*
 * Keeps a device's daily receipt numbering and Z-report period state, stored as JSON in the custom
 * config table under the registration's serial. Load reads the stored state or starts fresh.
 * SetForNewReceipt stamps a receipt's ECR id and description with the current Z number and a
 * counter that restarts each period, and it saves the state itself only when a new period begins.
 * A period is an eight-digit yyyyMMdd number taken from the business clock, and
 * GetNextZReportNumber and GetPrevZReportNumber step it by calendar days. TryGetReceiptCounters
 * reads the Z number, daily counter and time back out of a description written by
 * SetForNewReceipt, so the two formats must change together.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Globalization;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;


namespace Warehouse.Hardware.Obrarix.Tanzania
{
    public partial class Counters : ICloneable
    {
        /// <summary>Where the counters are kept in the customconfig table (as JSON, under the device's serial): their category and sub key.</summary>
        public const string CONFIG_CATEGORY = "";
        /// <summary>
        /// The key is the class name, so renaming the class moves where counters are stored, and
        /// counters stored earlier would no longer be found.
        /// </summary>
        public const string DATAOBJECT_KEY = nameof(Counters);

        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Returns the single static lock object, which is the same for every instance.
        /// </summary>
        public static object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        /// <summary>
        /// Receipt id of the first receipt in the current Z period; SetForNewReceipt numbers each
        /// later receipt relative to it.
        /// </summary>
        [JsonProperty("DailyCounterStart")]
        public long DailyCounterStart
        {
            get;
            set;
        }

        [JsonProperty("DailyPurchaseCounterStart")]
        public long DailyPurchaseCounterStart
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized as LastZReportNumber, not under its property name; keep that JSON name or
        /// stored counters load this value as 0.
        /// </summary>
        [JsonProperty("LastZReportNumber")]
        public int CurrentZReportNumber
        {
            get;
            set;
        }

        /// <summary>
        /// SetForNewReceipt compares it with CurrentZReportNumber, and a new period may start only
        /// once the two are equal.
        /// </summary>
        [JsonProperty("LastCreatedZReportNumber")]
        public int LastCreatedZReportNumber
        {
            get;
            set;
        }
        
        [JsonProperty("LastZReportExecution")]
        public DateTime? LastZReportExecution
        {
            get;
            set;
        }

        [JsonProperty("LastZReportSent")]
        public DateTime? LastZReportSent
        {
            get;
            set;
        }

        #region Cumulative counters

        /// <summary>
        /// Cumulative totals are persisted with the rest of the state; gross totals exist for A to
        /// E and are nullable, while net and tax totals exist only for A to C.
        /// </summary>
        [JsonProperty("GrossSales")]
        public double GrossSales
        {
            get;
            set;
        }

        [JsonProperty("TotalGrossA")]
        public double? TotalGrossA
        {
            get;
            set;
        }

        [JsonProperty("TotalNetA")]
        public double TotalNetA
        {
            get;
            set;
        }

        [JsonProperty("TotalTaxA")]
        public double TotalTaxA
        {
            get;
            set;
        }

        [JsonProperty("TotalGrossB")]
        public double? TotalGrossB
        {
            get;
            set;
        }

        [JsonProperty("TotalNetB")]
        public double TotalNetB
        {
            get;
            set;
        }

        [JsonProperty("TotalTaxB")]
        public double TotalTaxB
        {
            get;
            set;
        }

        [JsonProperty("TotalGrossC")]
        public double? TotalGrossC
        {
            get;
            set;
        }

        [JsonProperty("TotalNetC")]
        public double TotalNetC
        {
            get;
            set;
        }

        [JsonProperty("TotalTaxC")]
        public double TotalTaxC
        {
            get;
            set;
        }

        [JsonProperty("TotalGrossD")]
        public double? TotalGrossD
        {
            get;
            set;
        }

        [JsonProperty("TotalGrossE")]
        public double? TotalGrossE
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Returns false, leaving the receipt untouched, when the clock's day number is before the
        /// current period, or when it is later but the current period's Z report is not yet
        /// recorded as created; otherwise it stamps the receipt and returns true.
        /// </summary>
        public bool SetForNewReceipt( RegistrationResponse registration, Sale sale )
        {
            var receipt = sale.Receipt;

            bool zChanged = false;
            // Taken from BusinessDomain.Now, not from sale.TimeStamp, so the period follows the
            // clock at stamping time while the description shows the sale's own time.
            int currentZReportNumber = GetZReportNumber();
            if (currentZReportNumber > CurrentZReportNumber)
            {
                if (LastCreatedZReportNumber != CurrentZReportNumber)
                {
                    // A new Z report period is not started until the previous Z report has been created.

                    return false;
                }

                // The receipt that opens a new period becomes counter 1 of that period.
                this.DailyCounterStart = receipt.ReceiptId;
                CurrentZReportNumber = currentZReportNumber;
                zChanged = true;
            }
            else if (currentZReportNumber < CurrentZReportNumber)
            {
                // The clock is earlier than the current period, for example after being set back a
                // day, so no counter is issued.
                return false;
            }

            // Worked example: if the period started at receipt 120, receipt 125 gets daily counter
            // 125 - 120 + 1 = 6.
            long dailyCounter = receipt.ReceiptId - DailyCounterStart + 1;

            // ReceiptCode is a string, so the receipt id is appended to it as text rather than
            // added as a number.
            receipt.ECRReceiptID = registration.ReceiptCode + receipt.ReceiptId;
            // The Z number (argument 3) comes before the daily counter (argument 2) as ZNR:<Z
            // number>:<counter>, followed by the sale time as dd/M/yyyyTH:mm:ss;
            // TryGetReceiptCounters matches exactly this layout.
            receipt.Description = string.Format(CultureInfo.InvariantCulture, "{0} : {1} , ZNR:{3}:{2}, {4:dd/M/yyyyTH:mm:ss}", registration.ReceiptCode, receipt.ReceiptId, dailyCounter, currentZReportNumber, sale.TimeStamp);
            // The state is saved only when a period starts, because DailyCounterStart and
            // CurrentZReportNumber change only then; later receipts need no write since their
            // counter is derived.
            if (zChanged)
            {
                CommitChanges(registration);
            }

            return true;
        }


        /// <returns>A 8-digit Z-Number in format, YYYYMMDD</returns>
        public static int GetZReportNumber(DateTime? dateTime = null)
        {
            // Formats the given time, or BusinessDomain.Now when it is null, as yyyyMMdd; eight
            // digits fit in an int, and numeric order follows date order.
            return Convert.ToInt32( (dateTime ?? BusinessDomain.Now).ToString("yyyyMMdd"));
        }

        /// <summary>
        /// Gets the date of the Z-Report
        /// </summary>
        /// <returns>If a valid Z-Number is provided, returns the date of the Z-Report. If a valid Z-Number is not provided, returns the PREVIOUS day's date</returns>
        public static DateTime GetZReportDate(int zNum)
        {
            // Both bounds are exclusive, so only numbers from 10000001 to 99999998 are parsed;
            // anything else, such as 0, falls back to yesterday.
            if (zNum > 10000000 && zNum < 99999999)
            {
                return DateTime.ParseExact(zNum.ToString(CultureInfo.InvariantCulture), "yyyyMMdd", null, DateTimeStyles.AssumeLocal);
            }

            return BusinessDomain.Today.AddDays(-1);
        }


        public static int GetNextZReportNumber( int zNum )
        {
            // Steps through the calendar date rather than adding 1 to the number, so month and
            // year ends roll over correctly; an out-of-range zNum yields today's number, because
            // its date is taken as yesterday.
            return GetZReportNumber( GetZReportDate( zNum ).AddDays( 1 ) );
        }

        public static int GetPrevZReportNumber( int zNum )
        {
            // Also steps by calendar date; an out-of-range zNum yields the number for the day
            // before yesterday.
            return GetZReportNumber( GetZReportDate( zNum ).AddDays( -1 ) );
        }

        public static Counters Load()
        {
            // Without a registration the result is a new, unsaved Counters with every value zero
            // or null.
            RegistrationResponse regInfo = RegistrationResponse.Load();
            if (regInfo == null)
            {
                return new Counters();
            }

            return Load(regInfo);
        }

        /// <summary>The counters kept for the registration's device, or new ones.</summary>
        public static Counters Load(RegistrationResponse registration)
        {
            // When GetJsonData yields null for the entry keyed by the device serial, a fresh
            // Counters is returned instead, and it is not stored until CommitChanges runs.
            return CustomConfig.GetOrNew(CONFIG_CATEGORY, string.Empty, registration.Serial, DATAOBJECT_KEY, null, null, "JSON").GetJsonData<Counters>() ?? new Counters();
        }

        /// <summary>Keeps the counters for the registration's device.</summary>
        public void CommitChanges(RegistrationResponse registration)
        {
            // Uses the same category, serial and key as Load(RegistrationResponse), so the two
            // read and write one entry.
            CustomConfig config = CustomConfig.GetOrNew(CONFIG_CATEGORY, string.Empty, registration.Serial, DATAOBJECT_KEY, null, null, "JSON");
            if (config.SetJsonData(this))
                config.CommitChanges();
        }

        public static void Delete( RegistrationResponse registration )
        {
            // Removes every entry matching the serial and key, not just the first.
            foreach (CustomConfig customConfig in CustomConfig.Get(CONFIG_CATEGORY, string.Empty, registration.Serial, DATAOBJECT_KEY))
            {
                CustomConfig.Delete(customConfig.Id);
            }
        }



        /// <summary>
        /// Tries to load the counter details from the receipt description
        /// </summary>
        public static bool TryGetReceiptCounters(ECRReceipt receipt, out string dailyCounter, out string zNumber, out DateTime receiptDateTime)
        {
            // Group 1 is the eight-digit Z number, group 2 is the daily counter, and group 3 runs
            // from the first digit after them to the end of the description, which must then parse
            // as the sale time.
            Match mtch = Regex.Match(receipt.Description, "ZNR:([0-9]{8}):([0-9]+)[^0-9]+([0-9].+)");
            if (!mtch.Success)
            {
                // On no match the counters are null and the time is DateTime.Now, not a receipt
                // time.
                dailyCounter = null;
                zNumber = null;
                receiptDateTime = DateTime.Now;
                return false;
            }

            dailyCounter = mtch.Groups[2].Value;
            zNumber = mtch.Groups[1].Value;
            string dateTime = mtch.Groups[3].Value;
            // A false result here still leaves dailyCounter and zNumber set from the match; only
            // receiptDateTime becomes DateTime.MinValue.
            return DateTime.TryParseExact(dateTime, "dd/M/yyyyTH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out receiptDateTime);
        }

        #region ICloneable implementation

        public object Clone()
        {
            // Every field is a value type (numbers and DateTime?), so this shallow copy is
            // independent of the original.
            return MemberwiseClone();
        }
        #endregion
    }
}
