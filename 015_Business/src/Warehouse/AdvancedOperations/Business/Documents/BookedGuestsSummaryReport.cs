/*
 * Builds a per-country guest summary from a DataTable. SetReportDetails finds the country code,
 * nights and tourist count columns, then adds up both numbers for each distinct country code into
 * _results. Every mapped property reads that dictionary on each access, so the values always
 * reflect the last SetReportDetails call, and each reads "0" before any call. The per-country
 * pairs filter by one fixed code, the totals sum every entry, the except-Bulgaria pair drops the
 * BG key, and the Other pair keeps only codes missing from Countries. Company fields come from
 * CompanyRecord.Default and the period from the optional constructor dates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Report whose form fields are filled by the FormMemberMapping-tagged string properties below.
    /// All numeric fields are derived from one shared aggregation step rather than stored
    /// separately.
    /// </summary>
    public class BookedGuestsSummaryReport : Report
    {
        /// <summary>
        /// Keyed by the raw country code text from the details table, using the default
        /// case-sensitive string comparer, so "de" and "DE" are separate entries. Value1
        /// accumulates nights and Value2 accumulates tourists, and the properties below rely on
        /// that pairing. It is rebuilt from scratch by each SetReportDetails call.
        /// </summary>
        private readonly Dictionary<string, ObjectsContainer<int, int>> _results = new Dictionary<string, ObjectsContainer<int, int>>();

        /// <summary>
        /// Holds the codes that have their own property pair; TouristNightStayOther and
        /// TouristsCountOther sum every key not in this set. BG is listed, so Bulgarian rows count
        /// only toward the totals and never toward Other. Adding a dedicated property pair for a
        /// new code needs the code added here too, or its figures would appear in both the new pair
        /// and the Other pair. The set uses ordinal case-sensitive matching like _results.
        /// </summary>
        private static readonly HashSet<string> Countries = new HashSet<string>() {
            (     "BG"),
            (     "AU"),
            (     "AT"),
            (     "AR"),
            (     "BE"),
            (     "BR"),
            (     "GB"),
            (     "DE"),
            (     "GR"),
            (     "DK"),
            (     "EG"),
            (     "EE"),
            (     "IL"),
            (     "IE"),
            (     "IS"),
            (     "ES"),
            (     "IT"),
            (     "CA"),
            (     "CY"),
            (     "CN"),
            (     "LV"),
            (     "LT"),
            (     "LU"),
            (     "MK"),
            (     "MT"),
            (     "MX"),
            (     "NL"),
            (     "NO"),
            (     "PL"),
            (     "PT"),
            (     "KR"),
            (     "RO"),
            (     "RU"),
            (     "US"),
            (     "SK"),
            (     "SI"),
            (     "RS"),
            (     "TR"),
            (     "UA"),
            (     "HU"),
            (     "FI"),
            (     "FR"),
            (     "HR"),
            (     "CZ"),
            (     "CH"),
            (     "SE"),
            (     "ZA"),
            (     "JP")
        };
        /// <summary>
        /// Stays null when the parameterless constructor is used, which makes From return an empty
        /// string.
        /// </summary>
        private readonly DateTime? _fromDate;
        private readonly DateTime? _toDate;

        /// <summary>
        /// Leaves both dates null, so the From and To form fields render empty.
        /// </summary>
        public BookedGuestsSummaryReport()
        {
            SetName(Translator.GetString("reportBookedGuestsSummary"));
        }

        /// <summary>
        /// Either date may be null independently; each is formatted only when read through From or
        /// To.
        /// </summary>
        public BookedGuestsSummaryReport(DateTime? fromDate, DateTime? toDate)
        {
            SetName(Translator.GetString("reportBookedGuestsSummary"));
            _fromDate = fromDate;
            _toDate = toDate;
        }

        [FormMemberMapping("reportFromDate")]
        public string From
        {
            get
            {
                // An empty string rather than a formatted placeholder is returned for a missing
                // bound, so the form shows a blank field.
                if (!_fromDate.HasValue)
                    return string.Empty;

                return BusinessDomain.GetFormattedDate(_fromDate.Value);
            }
        }

        [FormMemberMapping("reportToDate")]
        public string To
        {
            get
            {
                if (!_toDate.HasValue)
                    return string.Empty;

                return BusinessDomain.GetFormattedDate(_toDate.Value);
            }
        }

        /// <summary>
        /// These company properties read CompanyRecord.Default on every access instead of copying
        /// values at construction, so they show whatever that record holds when the form is filled.
        /// </summary>
        [FormMemberMapping("companyName")]
        public string CompanyName => CompanyRecord.Default.Name;

        [FormMemberMapping("companyLiablePerson")]
        public string CompanyLiablePerson => CompanyRecord.Default.LiablePerson;

        [FormMemberMapping("companyCity")]
        public string CompanyCity => CompanyRecord.Default.City;

        [FormMemberMapping("companyAddress")]
        public string CompanyAddress => CompanyRecord.Default.Address;

        [FormMemberMapping("companyUIC")]
        public string CompanyUIC => CompanyRecord.Default.Bulstat;

        [FormMemberMapping("companyTelephone")]
        public string CompanyTelephone => CompanyRecord.Default.Telephone;

        [FormMemberMapping("companyEmail")]
        public string CompanyEmail => CompanyRecord.Default.Email;

        /// <summary>
        /// Sums Value1 across every key, including BG, the empty-string key and unlisted codes.
        /// Enumerable.Sum over int is checked, so a total beyond int.MaxValue throws
        /// OverflowException instead of wrapping.
        /// </summary>
        [FormMemberMapping("totalTouristNightStay")]
        public string TotalTouristNightStay =>
            _results.Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Same as the nights total but over Value2, the tourist counts.
        /// </summary>
        [FormMemberMapping("totalTouristsCount")]
        public string TotalTouristsCount =>
            _results.Sum(a => a.Value.Value2).ToString();

        /// <summary>
        /// Drops only the exact key "BG"; a lowercase "bg" key would still be counted here.
        /// Example: entries BG(5 nights), DE(7), and an unlisted code with 2 give 9.
        /// </summary>
        [FormMemberMapping("touristNightStayExceptBulgaria")]
        public string TouristNightStayExceptBulgaria =>
            (_results
                .Where(a => a.Key != "BG")
                .Sum(a => a.Value.Value1)).ToString();

        [FormMemberMapping("touristsCountExceptBulgaria")]
        public string TouristsCountExceptBulgaria =>
            (_results
                .Where(a => a.Key != "BG")
                .Sum(a => a.Value.Value2)).ToString();

        /// <summary>
        /// Keys in _results are unique, so the filter matches at most one entry. When the code
        /// never appeared in the details, Sum of an empty sequence yields 0 and the field shows
        /// "0". Every per-country property below works the same way with its own code.
        /// </summary>
        [FormMemberMapping("touristNightStayAustralia")]
        public string TouristNightStayAustralia =>
            _results.Where(a => a.Key == "AU").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Value2 is the tourist count for the same single entry whose Value1 feeds the nights
        /// property above.
        /// </summary>
        [FormMemberMapping("touristsCountAustralia")]
        public string TouristsCountAustralia =>
            _results.Where(a => a.Key == "AU").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayAustria")]
        public string TouristNightStayAustria =>
            _results.Where(a => a.Key == "AT").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountAustria")]
        public string TouristsCountAustria =>
            _results.Where(a => a.Key == "AT").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayArgentina")]
        public string TouristNightStayArgentina =>
            _results.Where(a => a.Key == "AR").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountArgentina")]
        public string TouristsCountArgentina =>
            _results.Where(a => a.Key == "AR").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayBelgium")]
        public string TouristNightStayBelgium =>
            _results.Where(a => a.Key == "BE").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountBelgium")]
        public string TouristsCountBelgium =>
            _results.Where(a => a.Key == "BE").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayBrazil")]
        public string TouristNightStayBrazil =>
            _results.Where(a => a.Key == "BR").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountBrazil")]
        public string TouristsCountBrazil =>
            _results.Where(a => a.Key == "BR").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayUnitedKingdom")]
        public string TouristNightStayUnitedKingdom =>
            _results.Where(a => a.Key == "GB").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountUnitedKingdom")]
        public string TouristsCountUnitedKingdom =>
            _results.Where(a => a.Key == "GB").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayGermany")]
        public string TouristNightStayGermany =>
            _results.Where(a => a.Key == "DE").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountGermany")]
        public string TouristsCountGermany =>
            _results.Where(a => a.Key == "DE").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayGreece")]
        public string TouristNightStayGreece =>
            _results.Where(a => a.Key == "GR").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountGreece")]
        public string TouristsCountGreece =>
            _results.Where(a => a.Key == "GR").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayDenmark")]
        public string TouristNightStayDenmark =>
            _results.Where(a => a.Key == "DK").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountDenmark")]
        public string TouristsCountDenmark =>
            _results.Where(a => a.Key == "DK").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayEgypt")]
        public string TouristNightStayEgypt =>
            _results.Where(a => a.Key == "EG").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountEgypt")]
        public string TouristsCountEgypt =>
            _results.Where(a => a.Key == "EG").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayEstonia")]
        public string TouristNightStayEstonia =>
            _results.Where(a => a.Key == "EE").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountEstonia")]
        public string TouristsCountEstonia =>
            _results.Where(a => a.Key == "EE").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayIsrael")]
        public string TouristNightStayIsrael =>
            _results.Where(a => a.Key == "IL").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountIsrael")]
        public string TouristsCountIsrael =>
            _results.Where(a => a.Key == "IL").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayIreland")]
        public string TouristNightStayIreland =>
            _results.Where(a => a.Key == "IE").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// The extra parentheses do not change the result; it reads Value2 of the IE entry, or 0
        /// when absent.
        /// </summary>
        [FormMemberMapping("touristsCountIreland")]
        public string TouristsCountIreland =>
             (_results.Where(a => a.Key == "IE").Sum(a => a.Value.Value2)).ToString();

        [FormMemberMapping("touristNightStayIceland")]
        public string TouristNightStayIceland =>
            _results.Where(a => a.Key == "IS").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountIceland")]
        public string TouristsCountIceland =>
            _results.Where(a => a.Key == "IS").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStaySpain")]
        public string TouristNightStaySpain =>
            _results.Where(a => a.Key == "ES").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountSpain")]
        public string TouristsCountSpain =>
            _results.Where(a => a.Key == "ES").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayItaly")]
        public string TouristNightStayItaly =>
            _results.Where(a => a.Key == "IT").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountItaly")]
        public string TouristsCountItaly =>
            _results.Where(a => a.Key == "IT").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayCanada")]
        public string TouristNightStayCanada =>
            _results.Where(a => a.Key == "CA").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountCanada")]
        public string TouristsCountCanada =>
            _results.Where(a => a.Key == "CA").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayCyprus")]
        public string TouristNightStayCyprus =>
            _results.Where(a => a.Key == "CY").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountCyprus")]
        public string TouristsCountCyprus =>
            _results.Where(a => a.Key == "CY").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayChina")]
        public string TouristNightStayChina =>
            _results.Where(a => a.Key == "CN").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountChina")]
        public string TouristsCountChina =>
            _results.Where(a => a.Key == "CN").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayLatvia")]
        public string TouristNightStayLatvia =>
            _results.Where(a => a.Key == "LV").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountLatvia")]
        public string TouristsCountLatvia =>
            _results.Where(a => a.Key == "LV").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayLithuania")]
        public string TouristNightStayLithuania =>
            _results.Where(a => a.Key == "LT").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountLithuania")]
        public string TouristsCountLithuania =>
            _results.Where(a => a.Key == "LT").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayLuxembourg")]
        public string TouristNightStayLuxembourg =>
            _results.Where(a => a.Key == "LU").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountLuxembourg")]
        public string TouristsCountLuxembourg =>
            _results.Where(a => a.Key == "LU").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayNorthMacedonia")]
        public string TouristNightStayNorthMacedonia =>
            _results.Where(a => a.Key == "MK").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountNorthMacedonia")]
        public string TouristsCountNorthMacedonia =>
            _results.Where(a => a.Key == "MK").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayMalta")]
        public string TouristNightStayMalta =>
            _results.Where(a => a.Key == "MT").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountMalta")]
        public string TouristsCountMalta =>
            _results.Where(a => a.Key == "MT").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayMexico")]
        public string TouristNightStayMexico =>
            _results.Where(a => a.Key == "MX").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountMexico")]
        public string TouristsCountMexico =>
            _results.Where(a => a.Key == "MX").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayNetherlands")]
        public string TouristNightStayNetherlands =>
            _results.Where(a => a.Key == "NL").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountNetherlands")]
        public string TouristsCountNetherlands =>
            _results.Where(a => a.Key == "NL").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayNorway")]
        public string TouristNightStayNorway =>
            _results.Where(a => a.Key == "NO").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountNorway")]
        public string TouristsCountNorway =>
            _results.Where(a => a.Key == "NO").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayPoland")]
        public string TouristNightStayPoland =>
            _results.Where(a => a.Key == "PL").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountPoland")]
        public string TouristsCountPoland =>
            _results.Where(a => a.Key == "PL").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayPortugal")]
        public string TouristNightStayPortugal =>
            _results.Where(a => a.Key == "PT").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountPortugal")]
        public string TouristsCountPortugal =>
            _results.Where(a => a.Key == "PT").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayKorea")]
        public string TouristNightStayKorea =>
            _results.Where(a => a.Key == "KR").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountKorea")]
        public string TouristsCountKorea =>
            _results.Where(a => a.Key == "KR").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayRomania")]
        public string TouristNightStayRomania =>
            _results.Where(a => a.Key == "RO").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountRomania")]
        public string TouristsCountRomania =>
            _results.Where(a => a.Key == "RO").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayRussia")]
        public string TouristNightStayRussia =>
            _results.Where(a => a.Key == "RU").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountRussia")]
        public string TouristsCountRussia =>
            _results.Where(a => a.Key == "RU").Sum(a => a.Value.Value2).ToString();

        /// <summary>
        /// The key compared must match the table cell text exactly, with no trimming, so a code
        /// with stray spaces is counted under Other.
        /// </summary>
        [FormMemberMapping("touristNightStayUnitedStates")]
        public string TouristNightStayUnitedStates => 
            _results.Where(a => a.Key == "US").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountUnitedStates")]
        public string TouristsCountUnitedStates => 
            _results.Where(a => a.Key == "US").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStaySlovakia")]
        public string TouristNightStaySlovakia =>
            _results.Where(a => a.Key == "SK").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountSlovakia")]
        public string TouristsCountSlovakia =>
            _results.Where(a => a.Key == "SK").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStaySlovenia")]
        public string TouristNightStaySlovenia =>
            _results.Where(a => a.Key == "SI").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountSlovenia")]
        public string TouristsCountSlovenia =>
            _results.Where(a => a.Key == "SI").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStaySerbia")]
        public string TouristNightStaySerbia =>
            _results.Where(a => a.Key == "RS").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountSerbia")]
        public string TouristsCountSerbia =>
             _results.Where(a => a.Key == "RS").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayTurkey")]
        public string TouristNightStayTurkey =>
            _results.Where(a => a.Key == "TR").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountTurkey")]
        public string TouristsCountTurkey =>
             _results.Where(a => a.Key == "TR").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayUkraine")]
        public string TouristNightStayUkraine =>
            _results.Where(a => a.Key == "UA").Sum(a => a.Value.Value1).ToString();

        [FormMemberMapping("touristsCountUkraine")]
        public string TouristsCountUkraine =>
            _results.Where(a => a.Key == "UA").Sum(a => a.Value.Value2).ToString();

        [FormMemberMapping("touristNightStayHungary")]
        public string TouristNightStayHungary =>
            _results.Where(a => a.Key == "HU").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the HU entry only; HU is in Countries, so these tourists are not added
        /// to Other.
        /// </summary>
        [FormMemberMapping("touristsCountHungary")]
        public string TouristsCountHungary => 
            _results.Where(a => a.Key == "HU").Sum(a => a.Value.Value2).ToString();

        // Finland
        [FormMemberMapping("touristNightStayFinland")]
        public string TouristNightStayFinland =>
            _results.Where(a => a.Key == "FI").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the FI entry, or 0 when no FI rows were present.
        /// </summary>
        [FormMemberMapping("touristsCountFinland")]
        public string TouristsCountFinland =>
            _results.Where(a => a.Key == "FI").Sum(a => a.Value.Value2).ToString();

        // France
        [FormMemberMapping("touristNightStayFrance")]
        public string TouristNightStayFrance =>
            _results.Where(a => a.Key == "FR").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the FR entry, or 0 when no FR rows were present.
        /// </summary>
        [FormMemberMapping("touristsCountFrance")]
        public string TouristsCountFrance =>
            _results.Where(a => a.Key == "FR").Sum(a => a.Value.Value2).ToString();

        // Croatia
        [FormMemberMapping("touristNightStayCroatia")]
        public string TouristNightStayCroatia =>
            _results.Where(a => a.Key == "HR").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the HR entry, or 0 when no HR rows were present.
        /// </summary>
        [FormMemberMapping("touristsCountCroatia")]
        public string TouristsCountCroatia =>
             _results.Where(a => a.Key == "HR").Sum(a => a.Value.Value2).ToString();

        // Czechia
        [FormMemberMapping("touristNightStayCzechia")]
        public string TouristNightStayCzechia =>
            _results.Where(a => a.Key == "CZ").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the CZ entry, or 0 when no CZ rows were present.
        /// </summary>
        [FormMemberMapping("touristsCountCzechia")]
        public string TouristsCountCzechia =>
             _results.Where(a => a.Key == "CZ").Sum(a => a.Value.Value2).ToString();

        // Switzerland
        [FormMemberMapping("touristNightStaySwitzerland")]
        public string TouristNightStaySwitzerland =>
            _results.Where(a => a.Key == "CH").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the CH entry, or 0 when no CH rows were present.
        /// </summary>
        [FormMemberMapping("touristsCountSwitzerland")]
        public string TouristsCountSwitzerland =>
            _results.Where(a => a.Key == "CH").Sum(a => a.Value.Value2).ToString();

        // Sweden
        [FormMemberMapping("touristNightStaySweden")]
        public string TouristNightStaySweden =>
            _results.Where(a => a.Key == "SE").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the SE entry, or 0 when no SE rows were present.
        /// </summary>
        [FormMemberMapping("touristsCountSweden")]
        public string TouristsCountSweden =>
             (_results.Where(a => a.Key == "SE").Sum(a => a.Value.Value2)).ToString();

        // South Africa
        [FormMemberMapping("touristNightStaySouthAfrica")]
        public string TouristNightStaySouthAfrica =>
            _results.Where(a => a.Key == "ZA").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// Reads Value2 of the ZA entry, or 0 when no ZA rows were present.
        /// </summary>
        [FormMemberMapping("touristsCountSouthAfrica")]
        public string TouristsCountSouthAfrica =>
            _results.Where(a => a.Key == "ZA").Sum(a => a.Value.Value2).ToString();

        // JP
        [FormMemberMapping("touristNightStayJapan")]
        public string TouristNightStayJapan =>
            _results.Where(a => a.Key == "JP").Sum(a => a.Value.Value1).ToString();

        /// <summary>
        /// JP is the last code in Countries; codes not in that set fall through to the Other pair
        /// below.
        /// </summary>
        [FormMemberMapping("touristsCountJapan")]
        public string TouristsCountJapan =>
            _results.Where(a => a.Key == "JP").Sum(a => a.Value.Value2).ToString();

        /// <summary>
        /// Collects every key absent from Countries. That includes the empty-string key produced by
        /// null or DBNull country cells and any case or spacing variant of a listed code. Example:
        /// entries DE(7), XX(2) and ""(1) give 3 here.
        /// </summary>
        [FormMemberMapping("touristNightStayOther")]
        public string TouristNightStayOther =>
            (_results.Where(a => !Countries.Contains(a.Key)).Sum(a => a.Value.Value1)).ToString();

        /// <summary>
        /// Uses the same key filter as TouristNightStayOther, so the two Other figures always
        /// describe the same set of rows.
        /// </summary>
        [FormMemberMapping("touristsCountOther")]
        public string TouristsCountOther =>
            (_results.Where(a => !Countries.Contains(a.Key)).Sum(a => a.Value.Value2)).ToString();

        /// <summary>
        /// Built from the runtime type, so a subclass would produce its own type name with the same
        /// suffix.
        /// </summary>
        public override string FormName => GetType().Name + "_BG";

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same _results dictionary instance. A
        /// later SetReportDetails on either object clears and refills the figures seen by both.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Column positions are found by comparing each column name with the DataField names, so
        /// column order in the table does not matter. When a column is missing its index stays -1:
        /// without the country column nothing is aggregated, and without the nights or tourist
        /// column that figure stays 0 for every country. The aggregation runs before the base call,
        /// so _results is already filled when the base class continues.
        /// </summary>
        public override Report SetReportDetails(DataTable details)
        {
            int i;
            int countryColumn = -1;
            int nightsColumn = -1;
            int touristsColumn = -1;
            // When a name matches several checks, only the first matching branch of the if/else
            // chain sets an index.
            for (i = 0; i < details.Columns.Count; i++)
            {
                string column = details.Columns[i].ColumnName;
                if (column == DataField.CODE_COUNTRY.ToString())
                    countryColumn = i;
                else if (column == DataField.NIGHTS_TOURIST_COUNT.ToString())
                    nightsColumn = i;
                else if (column == DataField.TOURIST_COUNT.ToString())
                    touristsColumn = i;
            }

            // Clearing before the scan prevents a second call from adding its rows on top of the
            // previous table's totals.
            _results.Clear();

            // Fetched once and used only for the null-value checks on the numeric cells inside the
            // loop.
            var app = BusinessDomain.DataAccessProvider;

            if (countryColumn >= 0)
            {
                foreach (DataRow row in details.Rows)
                {
                    // A null cell yields the empty string, and a DBNull cell also becomes the
                    // empty string through DBNull.ToString. Both end up under one "" key, which
                    // only the totals and Other properties include.
                    var country = row.ItemArray[countryColumn]?.ToString() ?? string.Empty;
                    // Rows sharing a country code reuse one container, so their figures
                    // accumulate. Example: rows (DE, 3 nights, 2 tourists) and (DE, 4, 1) leave DE
                    // with Value1 7 and Value2 3.
                    if (!_results.TryGetValue(country, out var objectsContainer))
                    {
                        objectsContainer = new ObjectsContainer<int, int>();
                        _results[country] = objectsContainer;
                    }

                    // The container was created above even when this column is missing, so the
                    // country still appears in _results with zero nights.
                    if (nightsColumn >= 0)
                    {
                        var item = row.ItemArray[nightsColumn];
                        // Cells that are null or that the provider's IsDBNull check flags are
                        // skipped, leaving the running sum unchanged instead of converting them.
                        if (item != null && !app.IsDBNull(item))
                            objectsContainer.Value1 += ToInt(item);
                    }

                    // Tourist counts are handled independently of nights, so a row may add to one
                    // figure and not the other.
                    if (touristsColumn >= 0)
                    {
                        var item = row.ItemArray[touristsColumn];
                        // The same skip rule applies here; a row with an empty tourist cell
                        // contributes nothing to Value2.
                        if (item != null && !app.IsDBNull(item))
                            objectsContainer.Value2 += ToInt(item);
                    }
                }
            }

            // Returns whatever the base implementation returns, after _results is fully rebuilt
            // for the new details.
            return base.SetReportDetails(details);
        }

        /// <summary>
        /// Lenient conversion used for each numeric cell: any value Convert.ToInt32 rejects counts
        /// as 0 instead of aborting the whole report.
        /// </summary>
        private static int ToInt(object item)
        {
            try
            {
                // Strings such as "12" parse to 12. Fractional numbers are rounded to the nearest
                // even integer, so 2.5 becomes 2 and 3.5 becomes 4.
                return Convert.ToInt32(item);
            }
            catch (Exception)
            {                
                // Covers format errors such as text like "abc", values outside the int range, and
                // types with no int conversion. All of them contribute 0 to the sum.
                return 0;
            }
        }
    }
}
