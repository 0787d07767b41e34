/*
 * Builds a list report of booked guests from a DataTable for a print form, which binds to members
 * by the names in their FormMemberMapping attributes. The report holds an optional date range,
 * which it exposes only as month and year strings, plus translated column headers.
 * SetReportDetails first makes one setter per table column, matching each column name to a
 * property of BookedGuestsDetailsReportDetail. It then turns each row into a detail object by
 * applying those setters by column position, and finally passes the table to the base Report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;


namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class BookedGuestsDetailsReport:Report
    {
        /// <summary>
        /// Both bounds stay null when the parameterless constructor is used; the month and year
        /// properties then return empty strings instead of throwing.
        /// </summary>
        readonly DateTime? fromDate;
        readonly DateTime? toDate;
        readonly List<BookedGuestsDetailsReportDetail> bookedGuestsDetailsReportDetails = new List<BookedGuestsDetailsReportDetail>();

        public BookedGuestsDetailsReport()
        {
            SetName(Translator.GetString("ReportAccommodationList"));
        }
        public BookedGuestsDetailsReport(DateTime? fromDate, DateTime? toDate)
        {
            SetName(Translator.GetString("ReportAccommodationList"));
            this.fromDate = fromDate;
            this.toDate = toDate;
        }

        #region Extra Parameters

        /// <summary>
        /// "MM" pads to two digits, so month 3 gives "03"; "yyyy" gives the four-digit year.
        /// </summary>
        [FormMemberMapping("fromMonth")]
        public string FromMonth => fromDate?.ToString("MM") ?? "";

        [FormMemberMapping("fromYear")]
        public string FromYear => fromDate?.ToString("yyyy") ?? "";

        [FormMemberMapping("toMonth")]
        public string ToMonth => toDate?.ToString("MM") ?? "";

        [FormMemberMapping("toYear")]
        public string ToYear => toDate?.ToString("yyyy") ?? "";

        #endregion

        /// <summary>
        /// The header properties are static, so each call fetches a freshly translated column title
        /// for its DataField, independent of any report instance.
        /// </summary>
        [FormMemberMapping("detailHeaderOperationNumber")]
        public static string HeaderOperationNumber => Translator.GetReportFieldColumnName(DataField.OperationNumber);

        [FormMemberMapping("detailHeaderOperationDate")]
        public static string HeaderOperationDate => Translator.GetReportFieldColumnName(DataField.OperationDate);

        [FormMemberMapping("detailHeaderPartnerPersonalNumber")]
        public static string HeaderPartnerPersonalNumber => Translator.GetReportFieldColumnName(DataField.PartnerPersonalNumber);

        [FormMemberMapping("detailHeaderPartnerName")]
        public static string HeaderPartnerName => Translator.GetReportFieldColumnName(DataField.PartnerName);

        [FormMemberMapping("detailHeaderPartnerBirthdate")]
        public static string HeaderPartnerBirthdate => Translator.GetReportFieldColumnName(DataField.PartnerBirthdate);

        [FormMemberMapping("detailHeaderPartnerGender")]
        public static string HeaderPartnerGender => Translator.GetReportFieldColumnName(DataField.PartnerGender);

        [FormMemberMapping("detailHeaderPartnerCountry")]
        public static string HeaderPartnerCountry => Translator.GetReportFieldColumnName(DataField.PartnerCountry);

        [FormMemberMapping("detailHeaderPartnerDocumentNumber")]
        public static string HeaderPartnerDocumentNumber => Translator.GetReportFieldColumnName(DataField.PartnerDocumentNumber);

        [FormMemberMapping("detailHeaderPartnerDocumentIssueCountry")]
        public static string HeaderPartnerDocumentIssueCountry => Translator.GetReportFieldColumnName(DataField.PartnerDocumentIssueCountry);

        [FormMemberMapping("detailHeaderLocationName")]
        public static string HeaderLocationName => Translator.GetReportFieldColumnName(DataField.LocationName);

        [FormMemberMapping("detailHeaderOperationDetailPropertyBookingArrival")]
        public static string HeaderOperationDetailPropertyBookingArrival => Translator.GetReportFieldColumnName(DataField.OperationDetailPropertyBookingArrival);

        [FormMemberMapping("detailHeaderOperationDetailPropertyBookingDeparture")]
        public static string HeaderOperationDetailPropertyBookingDeparture => Translator.GetReportFieldColumnName(DataField.OperationDetailPropertyBookingDeparture);

        [FormMemberMapping("detailHeaderOperationTotalNightsStay")]
        public static string HeaderOperationTotalNightsStay => Translator.GetReportFieldColumnName(DataField.OperationTotalNightsStay);

        /// <summary>
        /// Returns the same list instance each time; SetReportDetails refills it in place.
        /// </summary>
        [FormMemberMapping("bookingReportDetails")]
        public List<BookedGuestsDetailsReportDetail> BookedGuestsDetailsReportDetails =>
            bookedGuestsDetailsReportDetails;

        public override string FormName => "BookedGuestsDetailsReport";
        public override bool CanAskUserBeforePrint => false;

        /// <summary>
        /// MemberwiseClone is shallow, so a clone shares the detail list with the original, and
        /// SetReportDetails on either one clears and refills the list both see.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override Report SetReportDetails(DataTable details)
        {
            // Setters are built once per table, so the reflection lookup runs once per column
            // rather than once per row.
            var setters = BookedGuestsDetailsReportDetail.GenerateDataSetters(details.Columns);


            // Clearing first makes a repeated call replace the previous rows instead of appending
            // to them.
            BookedGuestsDetailsReportDetails.Clear();
            foreach (DataRow row in details.Rows)
            {
                BookedGuestsDetailsReportDetails.Add(new BookedGuestsDetailsReportDetail(row, setters));
            }

            // The base implementation still receives the raw table after the typed details are
            // built.
            return base.SetReportDetails(details);
        }
    }

    public class BookedGuestsDetailsReportDetail
    {
        #region Report Member

        #region Functions

        /// <summary>
        /// Setter i is applied to item i, so the setters must come from the same table's columns,
        /// in the same order, with at least as many entries as the row has items.
        /// </summary>
        public BookedGuestsDetailsReportDetail(DataRow row, Action<BookedGuestsDetailsReportDetail, object>[] setters)
        {
            for (int i = 0; i < row.ItemArray.Length; i++)
            {
                setters[i](this, row.ItemArray[i]);
            }
        }

        #endregion

        /// <summary>
        /// Every property is a string, so only string cell values can be stored; other values are
        /// dropped by the setter.
        /// </summary>
        public string OperationNumber { get; set; }
        public string OperationDate { get; set; }
        public string PartnerPersonalNumber { get; set; }
        public string PartnerName { get; set; }
        public string PartnerBirthdate { get; set; }
        public string PartnerGender { get; set; }
        public string PartnerCountry { get; set; }
        public string PartnerDocumentNumber { get; set; }
        public string PartnerDocumentIssueCountry { get; set; }
        public string LocationName { get; set; }
        public string OperationDetailPropertyBookingArrival { get; set; }
        public string OperationDetailPropertyBookingDeparture { get; set; }
        public string OperationTotalNightsStay { get; set; }

        #endregion
        /// <summary>
        /// Returns exactly one setter per column, in column order, so indexes line up with a row's
        /// ItemArray.
        /// </summary>
        public static Action<BookedGuestsDetailsReportDetail, object>[] GenerateDataSetters(DataColumnCollection columns)
        {
            List<Action<BookedGuestsDetailsReportDetail, object>> setters = new List<Action<BookedGuestsDetailsReportDetail, object>>();
            foreach (DataColumn column in columns)
            {
                // Matching is by exact, case-sensitive name, and the property must have both a
                // getter and a setter.
                var property = typeof(BookedGuestsDetailsReportDetail).GetProperties().FirstOrDefault(a => a.Name == column.ColumnName && a.CanRead && a.CanWrite);
                if(property != null)
                {
                    setters.Add((a, d) =>
                    {
                        try
                        {
                            // A value whose type does not fit the string property, such as a
                            // number or DBNull, makes SetValue throw; the exception is swallowed
                            // and the property stays null.
                            property.SetValue(a, d);
                        }
                        catch (Exception)
                        {

                        }
                    });
                }
                else
                {
                    // A no-op placeholder for an unmatched column keeps later setters at the right
                    // index.
                    setters.Add((a, d) => { });
                }
            }
            return setters.ToArray();
        }
    }
}
