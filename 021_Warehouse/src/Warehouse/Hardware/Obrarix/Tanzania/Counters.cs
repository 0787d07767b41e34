/*
 * Keeps the per-device fiscal day state for receipts and the registration data it depends on.
 * SetForNewReceipt compares the Z number made from the business date, the date as a yyMMdd
 * integer, with CurrentZReportNumber. It opens a new day only after the previous Z report is
 * recorded as created, and it writes code, id, daily counter, Z number and time into the receipt
 * description, which TryGetReceiptCounters reads back. Counters, HeaderLines and
 * RegistrationResponse are loaded through the default sales data controller's serial and removed
 * through CustomConfig entries, while RegistrationResponse.Parse builds a registration from an XML
 * Envelope/Body reply.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

#endregion

namespace Warehouse.Hardware.Obrarix.Tanzania
{
	public partial class Counters : ICloneable
	{
		#region Public properties

		/// <summary>
		/// One static lock object shared by every Counters instance; SyncRoot always returns this
		/// same reference.
		/// </summary>
		private static readonly object syncRoot = new object();
		public static object SyncRoot => syncRoot;

		[Newtonsoft.Json.JsonProperty("DailyCounterStart")]
		public long DailyCounterStart { get; set; }

		[Newtonsoft.Json.JsonProperty("DailyPurchaseCounterStart")]
        public long DailyPurchaseCounterStart { get; set; }

		/// <summary>
		/// Serialized as "LastZReportNumber" although the property is named CurrentZReportNumber,
		/// so keep the JSON name when renaming or stored counters will not map back. Holds the Z
		/// number of the day receipts are currently counted in.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("LastZReportNumber")]
		public int CurrentZReportNumber { get; set; }

		/// <summary>
		/// SetForNewReceipt refuses to open a new day while this differs from CurrentZReportNumber.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("LastCreatedZReportNumber")]
		public int LastCreatedZReportNumber { get; set; }

		[Newtonsoft.Json.JsonProperty("LastZReportExecution")]
		public DateTime? LastZReportExecution { get; set; }

		[Newtonsoft.Json.JsonProperty("LastZReportSent")]
		public DateTime? LastZReportSent { get; set; }

		[Newtonsoft.Json.JsonProperty("GrossSales")]
		public double GrossSales { get; set; }

		/// <summary>
		/// The gross totals are nullable, so an absent value is kept apart from zero; net and tax
		/// totals default to 0.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("TotalGrossA")]
		public double? TotalGrossA { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalNetA")]
		public double TotalNetA { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalTaxA")]
		public double TotalTaxA { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalGrossB")]
		public double? TotalGrossB { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalNetB")]
		public double TotalNetB { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalTaxB")]
		public double TotalTaxB { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalGrossC")]
		public double? TotalGrossC { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalNetC")]
		public double TotalNetC { get; set; }

		[Newtonsoft.Json.JsonProperty("TotalTaxC")]
		public double TotalTaxC { get; set; }

        [Newtonsoft.Json.JsonProperty("TotalGrossD")]
        public double? TotalGrossD { get; set; }

        [Newtonsoft.Json.JsonProperty("TotalGrossE")]
        public double? TotalGrossE { get; set; }
		#endregion

		#region Public methods

		/// <summary>
		/// Returns false and changes nothing when the business date is earlier than
		/// CurrentZReportNumber, or when a later date arrives before the previous Z report was
		/// created; otherwise it stamps the receipt and returns true.
		/// </summary>
		public bool SetForNewReceipt(RegistrationResponse registration, Sale sale)
		{
            var receipt = sale.Receipt;
			var wasNewDay = false;

            // Determine Z number based on business date
            int zNumberByDate = GetZReportNumber();

            // Check if date indicates new Z report day
            if (zNumberByDate > CurrentZReportNumber)
            {
                if (LastCreatedZReportNumber != CurrentZReportNumber)
                {
                    // Cannot start new day until the previous Z report is created
                    return false;
                }

                // The first receipt of a new day becomes the base of the daily counter, so its own
                // daily counter is 1.
                DailyCounterStart = receipt.ReceiptId;
                CurrentZReportNumber = zNumberByDate;
                wasNewDay = true;
            }
            else if (zNumberByDate < CurrentZReportNumber)
            {
                // Date moved backward — block receipt
                return false;
            }
            // Example: DailyCounterStart 1001 and ReceiptId 1005 give a daily counter of 1005 -
            // 1001 + 1 = 5.
            var dailyCounter = receipt.ReceiptId - DailyCounterStart + 1;
            // String concatenation of the receipt code and the numeric receipt id, not an
            // addition.
            receipt.ECRReceiptID = registration.ReceiptCode + receipt.ReceiptId;
            // Field order and the "; " separators must match the pattern in TryGetReceiptCounters,
            // which reads the daily counter, Z number and time back out of this text.
            receipt.Description = string.Format(
                "{0}; {1}; {2}; {3}; {4:yyyy-MM-dd HH:mm:ss}", registration.ReceiptCode, receipt.ReceiptId, dailyCounter,
                CurrentZReportNumber, sale.TimeStamp);
            if (wasNewDay)
            {
                // Only the receipt that opened a new day reaches CommitChanges; later receipts of
                // the same day return without calling it.
                CommitChanges(registration);
            }
            return true;
        }

		/// <summary>
		/// Encodes a date as its two-digit year, month and day read as one integer, so later days
		/// within a century give larger numbers; BusinessDomain.Now is used when no date is passed.
		/// </summary>
		public static int GetZReportNumber(DateTime? dateTime = null) =>
			Convert.ToInt32((dateTime ?? Warehouse.Business.BusinessDomain.Now).ToString("yyMMdd"));

		/// <summary>
		/// Inverse of GetZReportNumber for six-digit values; anything outside 100000 to 999999
		/// falls back to the day before the business date, and a six-digit value that is not a
		/// valid date makes ParseExact throw.
		/// </summary>
		public static DateTime GetZReportDate(int zNum)
		{
			// Check if zNum is in yyMMdd format (6 digits)
			if (zNum > 100000 && zNum < 999999)
			{
				// Parse the date from zNum
				return DateTime.ParseExact(zNum.ToString(CultureInfo.InvariantCulture), "yyMMdd", null, DateTimeStyles.AssumeLocal);
			}

            // Default to yesterday date from today
			return Business.BusinessDomain.Today.AddDays(-1);
        }

		/// <summary>
		/// Both neighbours step through a real DateTime, so month and year ends roll over correctly
		/// instead of just adding or subtracting 1 from the integer.
		/// </summary>
		public static int GetNextZReportNumber(int zNum) => GetZReportNumber(GetZReportDate(zNum).AddDays(1));

		public static int GetPrevZReportNumber(int zNum) => GetZReportNumber(GetZReportDate(zNum).AddDays(-1));

		/// <summary>
		/// Without a registration there is no serial to look up, so a new Counters with zeroed
		/// counters and null dates is returned.
		/// </summary>
		public static Counters Load()
		{
            var registration = RegistrationResponse.Load();
            if (registration == null)
            {
                return new Counters();
            }
			return Load(registration);
		}

		public static void Delete(RegistrationResponse registration)
		{
            // Deletes every entry CustomConfig.Get returns for the registration serial under
            // "Counters"; a null registration throws when Serial is read.
            foreach (var cfg in CustomConfig.Get(string.Empty, string.Empty, registration.Serial, "Counters", null, null, true))
            {
                CustomConfig.Delete(cfg.Id);
            }
        }

        /// <summary>
        /// Returns false with null counters and the current local time when the description does
        /// not match; on a match, the result depends on whether the Z number and time parse
        /// together as a date.
        /// </summary>
        public static bool TryGetReceiptCounters(ECRReceipt receipt, out string dailyCounter, out string zNumber, out DateTime receiptDateTime)
        {
            // Regex supports negative receipt numbers and dots in receipt numbering
            var match = Regex.Match(receipt.Description, @"(\d{10}); (-?[\d.]+); (\d+); (\d+); *(?:\d{4}-\d{2}-\d{2} )?(\d*:*\d+:o*\d+)");
            if (!match.Success)
            {
                dailyCounter = null;
                zNumber = null;
                receiptDateTime = DateTime.Now;
                return false;
            }

            dailyCounter = match.Groups[3].Value;
            zNumber = match.Groups[4].Value;
            var zTime = match.Groups[5].Value;

            // The Z number supplies the date and group 5 the time, so the date written in the
            // description is ignored; a time not in HH:mm:ss form makes this return false.
            return DateTime.TryParseExact(zNumber + zTime, "yyMMddHH:mm:ss",
                null, DateTimeStyles.AssumeLocal, out receiptDateTime);
        }

        public object Clone()
        {
            // A shallow copy suffices because every field is a value type or nullable value type,
            // so the clone shares no mutable state.
            return MemberwiseClone();
        }
        #endregion
    }

    public partial class HeaderLines
	{
		#region Public properties

		[Newtonsoft.Json.JsonProperty("Line1")]
		public string Line1 { get; set; }

		[Newtonsoft.Json.JsonProperty("Line2")]
		public string Line2 { get; set; }

		[Newtonsoft.Json.JsonProperty("Line3")]
		public string Line3 { get; set; }

		#endregion

		#region Public methods

		/// <summary>
		/// Returns empty header lines when no registration is loaded.
		/// </summary>
		public static HeaderLines Load()
		{
            var registration = RegistrationResponse.Load();
            if (registration == null)
            {
                return new HeaderLines();
            }
			return Load(registration);
		}

		public static void Delete(RegistrationResponse registration)
		{
			// Removes all CustomConfig entries stored under the registration serial and the
			// "HeaderLines" name.
			foreach (var cfg in CustomConfig.Get(string.Empty, string.Empty, registration.Serial, "HeaderLines", null, null, true))
			{
				CustomConfig.Delete(cfg.Id);
			}
		}
		#endregion
	}

	public partial class RegistrationResponse
	{
		#region Public properties

		[Newtonsoft.Json.JsonProperty("AckCode")]
		public string AckCode { get; set; }

		[Newtonsoft.Json.JsonProperty("AckMessage")]
		public string AckMessage { get; set; }

		[Newtonsoft.Json.JsonProperty("RegId")]
		public string RegId { get; set; }
		
		[Newtonsoft.Json.JsonProperty("Serial")]
		public string Serial { get; set; }
		
		[Newtonsoft.Json.JsonProperty("UIN")]
		public string UIN { get; set; }
		
		[Newtonsoft.Json.JsonProperty("TIN")]
		public string TIN { get; set; }
		
		[Newtonsoft.Json.JsonProperty("VRN")]
		public string VRN { get; set; }
		
		[Newtonsoft.Json.JsonProperty("Mobile")]
		public string Mobile { get; set; }
		
		[Newtonsoft.Json.JsonProperty("Address")]
		public string Address { get; set; }
		
		[Newtonsoft.Json.JsonProperty("Street")]
		public string Street { get; set; }
		
		[Newtonsoft.Json.JsonProperty("City")]
		public string City { get; set; }
		
		[Newtonsoft.Json.JsonProperty("Country")]
		public string Country { get; set; }
		
		[Newtonsoft.Json.JsonProperty("Name")]
		public string Name { get; set; }

		[Newtonsoft.Json.JsonProperty("ReceiptCode")]
		public string ReceiptCode { get; set; }

		[Newtonsoft.Json.JsonProperty("Region")]
		public string Region { get; set; }

		[Newtonsoft.Json.JsonProperty("RoutingKey")]
		public string RoutingKey { get; set; }

        [Newtonsoft.Json.JsonProperty("GlobalCounter")]
        public long GlobalCounter { get; set; }

        [Newtonsoft.Json.JsonProperty("TaxOffice")]
        public string TaxOffice { get; set; }

        [Newtonsoft.Json.JsonProperty("UserName")]
        public string UserName { get; set; }

        [Newtonsoft.Json.JsonProperty("Password")]
        public string Password { get; set; }

        [Newtonsoft.Json.JsonProperty("TokenPath")]
        public string TokenPath { get; set; }

		/// <summary>
		/// Maps tax code (e.g., "A", "B") to tax rate (e.g., 18.0, 0.0)
		/// </summary>
		[Newtonsoft.Json.JsonProperty("TaxCodes")]
        public Dictionary<string, double> TaxCodes { get; set; } = new Dictionary<string, double>();

		/// <summary>
		/// Not serialized and derived from VRN on each read: true when it contains at least one
		/// digit, false when VRN is null or has none.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool IsVatRegistered
		{
			get
			{
				var vrn = this.VRN;
				return vrn != null && vrn.Any(char.IsDigit);
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Writes "E" with rate 0 into the stored TaxCodes, replacing any parsed "E" rate, and
		/// returns that same dictionary rather than a copy.
		/// </summary>
		public Dictionary<string, double> GetTaxCodes()
        {
            // Always include "E" with 0-rate for exempt items
            TaxCodes["E"] = 0;
            return TaxCodes;
        }

        public static RegistrationResponse Parse(string response)
        {
            // Envelope and Body are matched by full name, so namespaced elements are not found and
            // the method returns null; malformed XML makes XDocument.Parse throw.
            var xRoot = XDocument.Parse(response)
                                    .Element("Envelope")?
                                    .Element("Body");

            if (xRoot == null)
            {
                return null;
            }

            // The direct children of Body are read twice: first for the acknowledgement, then,
            // only if it passed, for the registration fields.
            var xRegistration = xRoot.Elements().ToList();
            var registration = new RegistrationResponse();
            foreach (var xLine in xRegistration)
            {
                switch (xLine.Name.LocalName)
                {
                    case "AckCode":
                        registration.AckCode = xLine.Value;
                        break;
                    case "AckMessage":
                        registration.AckMessage = xLine.Value;
                        break;
                }
            }

            // Only ack codes "0" and "-2" go on to read the other fields; any other code,
            // including a missing one, returns a response holding just AckCode and AckMessage.
            if (registration.AckCode != "0" && registration.AckCode != "-2")
            {
                return registration;
            }

            foreach (var xLine in xRegistration)
            {
                switch (xLine.Name.LocalName)
                {
                    case "RegId":
                        registration.RegId = xLine.Value;
                        break;
                    case "Serial":
                        registration.Serial = xLine.Value;
                        break;
                    case "UIN":
                        registration.UIN = xLine.Value;
                        break;
                    case "TIN":
                        registration.TIN = xLine.Value;
                        break;
                    case "VRN":
                        registration.VRN = xLine.Value;
                        break;
                    case "Mobile":
                        registration.Mobile = xLine.Value;
                        break;
                    case "Address":
                        registration.Address = xLine.Value;
                        break;
                    case "Street":
                        registration.Street = xLine.Value;
                        break;
                    case "City":
                        registration.City = xLine.Value;
                        break;
                    case "Country":
                        registration.Country = xLine.Value;
                        break;
                    case "Name":
                        registration.Name = xLine.Value;
                        break;
                    case "ReceiptCode":
                        registration.ReceiptCode = xLine.Value;
                        break;
                    case "Region":
                        registration.Region = xLine.Value;
                        break;
                    case "RoutingKey":
                        registration.RoutingKey = xLine.Value;
                        break;
                    case "GlobalCounter":
                        // Convert.ToInt64 throws for an empty or non-numeric value, which aborts
                        // the whole parse.
                        registration.GlobalCounter = Convert.ToInt64(xLine.Value);
                        break;
                    case "TaxOffice":
                        registration.TaxOffice = xLine.Value;
                        break;
                    case "UserName":
                        registration.UserName = xLine.Value;
                        break;
                    case "Password":
                        registration.Password = xLine.Value;
                        break;
                    case "TokenPath":
                        registration.TokenPath = xLine.Value;
                        break;
                    case "TaxCodes":
                        foreach (var xRates in xLine.Elements())
                        {
                            var taxCode = xRates.Name.LocalName;
                            // Example: an element Rate_A with value 18 stores TaxCodes["A"] = 18;
                            // children not starting with Rate_ or not parsing as a number are
                            // skipped, and a repeated code keeps the last value.
                            if (taxCode.StartsWith("Rate_")
                                && double.TryParse(xRates.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double rate))
                            {
                                registration.TaxCodes[taxCode.Substring(5)] = rate;
                            }
                        }
                        break;
                }
            }
            return registration;
        }

        public static RegistrationResponse Load()
        {
            // Returns null when there is no default sales data controller or its Serial parameter
            // is not a non-empty string.
            var syncController = Business.Entities.Device.GetDefaultSalesDataController();
            if (syncController == null)
            {
                return null;
            }
            if (!(syncController.GetParameters()[Business.Devices.ConnectParameters.Serial] is string serial)
                || string.IsNullOrEmpty(serial))
            {
                return null;
            }
            return Load(serial);
        }

        public void Delete(string certThumbprint)
        {
            // Deletes the "RegistrationResponse" entries stored under the given key; the
            // instance's own fields are not used.
            foreach (var cfg in CustomConfig.Get(string.Empty, string.Empty, certThumbprint, "RegistrationResponse", null, null, true))
            {
                CustomConfig.Delete(cfg.Id);
            }
        }
		#endregion
	}
}
