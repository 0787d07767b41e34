/*
 * Builds an arrivals report for a date range and a country filter, and reshapes its rows for
 * export. ExecuteReport runs the query through the data provider and hooks a handler that, as each
 * row is added, splits the text in column 4 across columns 4, 5 and 6. GetExportData installs two
 * export callbacks and fills static lookup values. The header callback records the column index of
 * each known field in static fields, and the row callback uses those indices to reformat dates,
 * gender, document type, country, document number and price. Rows therefore depend on the header
 * callback having already run for the same column set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    public class ReportBookedGuestsESTI : ReportQueryBase
    {
        /// <summary>
        /// Lookup values filled by GetExportData and read by GetStringRowValues; being static, they
        /// are shared by every instance and hold whatever the last export call set.
        /// </summary>
        private static string genderMaleValue;
        private static string documentTypePassportValue;
        private static string documentTypeIdentityCardValue;
        private static Dictionary<string, string> countryLongToShortCodeDictionary;
        /// <summary>
        /// Column positions in the export set, written by GetStringHeaderValues; a negative value
        /// means the field is not among the columns, and every use in the row callback checks for
        /// that before indexing.
        /// </summary>
        private static int numberIndex;
        private static int resourceCodeIndex;
        private static int operationDateIndex;
        private static int documentIssueCountryIndex;
        private static int partnerCommentIndex;
        private static int partnerName2Index;
        private static int partnerLastNameIndex;
        private static int birthdayIndex;
        private static int genderIndex;
        private static int documentTypeIndex;
        private static int partnerDocumentIndex;
        private static int countryIndex;
        private static int documentIdIndex;
        private static int documentNumberIndex;
        private static int arrivalIndex;
        private static int departureIndex;
        private static int goodsNameIndex;
        private static int priceIndex;
        private static int reservationPurposeIndex;

        public ReportBookedGuestsESTI()
        {
            this.Name = "REPORT_EST_I";

            AppendFilter(new FilterDateRange(true, true, DataFilterLabel.TypeIn, DataField.Date));
            AppendFilter(new FilterChoose<string>(true, true, Translator.GetAllCountryCodeFilters(), DataFilterLabel.Countries, DataField.CountryCode));
        }

        public override string HelpFile
        {
            get { return "advanced_operations.chm::/advanced_operations_reports_3.htm"; }
        }

        public override string ReportType
        {
            get { return "ReportBookedGuestsESTI"; }
        }

        public override string ReportTypeName
        {
            get { return "Detailed Arrivals EST i"; }
        }

        /// <summary>
        /// The literal keys and property type ids go to the data provider as they are. The handler
        /// is attached to the resulting list, so only rows added after this point get their name
        /// split.
        /// </summary>
        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            DataQueryResult result = Configuration.DataProviderExtender.ReportBookedGuestsESTI(
                dataQuery,
                CompanyRecord.Default.BankVATAccount,
                "TYPE_IN",
                "KICKBACK",
                "Partner.Name",
                "Partner.Address1",
                "Partner.Name2",
                PartnerCountryProperty.StaticTypeId.ToString(),
                PartnerDocumentIssueCountryProperty.StaticTypeId.ToString(),
                PartnerDocumentProperty.StaticTypeId.ToString(),
                PartnerGenderProperty.StaticTypeId.ToString(),
                PartnerBirthdayProperty.StaticTypeId.ToString(),
                "BirthdayOrVATNumber");

            ((IListModel)result.Result).ListChanged += ReportBookedGuests_ListChanged;

            return result;
        }

        /// <summary>
        /// Acts only on ItemAdded events. It trims column 4 and, if the text has a space, puts the
        /// part after the last space in column 6. The part between the first and last spaces goes
        /// in column 5, and the part before the first space stays in column 4. Example: "A B C D"
        /// gives 4="A", 5="B C", 6="D"; "A B" gives 4="A", 6="B" and leaves column 5 as it was.
        /// </summary>
        private static void ReportBookedGuests_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType != ListChangedType.ItemAdded)
            {
                return;
            }
            LazyTableDataRow row = ((ITableListModel)sender)[e.NewIndex];
            string value = (string)row[4];
            // A null value is left alone, and text with no space is never written back, so its
            // untrimmed form stays in the row.
            if (value != null)
            {
                value = value.Trim();
                if (value.Contains(' '))
                {
                    int iii = value.LastIndexOf(' ');
                    row[6] = value.Substring(iii + 1);
                    int ii = value.IndexOf(' ');
                    if (ii < iii)
                    {
                        row[5] = value.Substring(ii + 1, iii - ii - 1);
                    }
                    row[4] = value.Substring(0, ii);
                }
            }
        }

        /// <summary>
        /// This must run before export so the row callback has its lookup values. First throws if
        /// no gender type with id 1, or no document type with id 2 or 1, exists, and ToDictionary
        /// throws if two country entries share the same value.
        /// </summary>
        public override DataExchangeSet GetExportData(DataExchangeSet exchangeSet)
        {
            DataExchangeSet result = base.GetExportData(exchangeSet);

            result.GetStringHeaderValuesHandler = GetStringHeaderValues;
            result.GetStringRowValuesHandler = GetStringRowValues;

            // These Item3 strings are compared with the raw cell text in GetStringRowValues, so
            // they have to match what the query puts in those columns.
            genderMaleValue = PartnerGenderProperty.GetAllTypes().First(a => a.Item1 == 1).Item3;
            Tuple<int, string, string>[] documentTypes = PartnerDocumentProperty.GetAllTypes();
            documentTypePassportValue = documentTypes.First(a => a.Item1 == 2).Item3;
            documentTypeIdentityCardValue = documentTypes.First(a => a.Item1 == 1).Item3;
            // Maps each country's value back to its key; the row callback uses it to replace the
            // exported country text with the key.
            countryLongToShortCodeDictionary = PartnerProperty.GetAllCountries().ToDictionary(a => a.Value, a => a.Key);
            return result;
        }

        /// <summary>
        /// Finds each known field among the export columns and stores its index in the static
        /// fields. It then emits one header per field found, in the fixed order of the checks
        /// below, with each header text taken from a resource string.
        /// </summary>
        private static IEnumerable<string> GetStringHeaderValues(DataExchangeSet exchangeSet)
        {
            DbField[] dbFields = exchangeSet.ColumnFields;
            numberIndex = dbFields.IndexOf(f => f == DataField.OperationNumber);
            resourceCodeIndex = dbFields.IndexOf(f => f == DataField.ResourceCode);
            operationDateIndex = dbFields.IndexOf(f => f == DataField.OperationDateTime);
            documentIssueCountryIndex = dbFields.IndexOf(f => f == DataField.PartnerDocumentIssueCountry);
            partnerCommentIndex = dbFields.IndexOf(f => f == DataField.PartnerComment);
            partnerName2Index = dbFields.IndexOf(f => f == DataField.PartnerName2);
            partnerLastNameIndex = dbFields.IndexOf(f => f == DataField.PartnerLastName);
            birthdayIndex = dbFields.IndexOf(f => f == DataField.PartnerBirthday);
            genderIndex = dbFields.IndexOf(f => f == DataField.PartnerGender);
            documentTypeIndex = dbFields.IndexOf(f => f == DataField.PartnerDocumentType);
            partnerDocumentIndex = dbFields.IndexOf(f => f == DataField.PartnerDocument);
            countryIndex = dbFields.IndexOf(f => f == DataField.CountryCode);
            documentIdIndex = dbFields.IndexOf(f => f == DataField.DocumentId);
            documentNumberIndex = dbFields.IndexOf(f => f == DataField.DocumentNumber);
            arrivalIndex = dbFields.IndexOf(f => f == DataField.ReservationArriveOut);
            departureIndex = dbFields.IndexOf(f => f == DataField.ReservationDepartOut);
            goodsNameIndex = dbFields.IndexOf(f => f == DataField.GoodsName);
            priceIndex = dbFields.IndexOf(f => f == DataField.PriceOut);
            reservationPurposeIndex = dbFields.IndexOf(f => f == DataField.ReservationPurpose);

            List<string> result = new List<string>();

            if (numberIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633326));
            }
            if (resourceCodeIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633289));
            }
            if (operationDateIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633259));
            }
            if (documentIssueCountryIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633278));
            }
            if (partnerCommentIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633223));
            }
            if (partnerName2Index >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633239));
            }
            if (partnerLastNameIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633192));
            }
            if (birthdayIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633207));
            }
            if (genderIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633159));
            }
            if (documentTypeIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633132));
            }
            if (partnerDocumentIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633099));
            }
            if (countryIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936633112));
            }
            if (documentIdIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936632566));
            }
            if (documentNumberIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936632514));
            }
            if (arrivalIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936632541));
            }
            if (departureIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936632483));
            }
            if (goodsNameIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936632498));
            }
            if (priceIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936632475));
            }
            if (reservationPurposeIndex >= 0)
            {
                result.Add(ResourceStrings.GetString(-936632431));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Starts from every cell converted to text, with null becoming empty. It then overwrites
        /// only the columns located by GetStringHeaderValues, so all other columns pass through
        /// unchanged.
        /// </summary>
        private static IEnumerable<string> GetStringRowValues(DataExchangeSet exchangeSet, DataRow row)
        {
            string[] result = row.ItemArray.Select(a => a?.ToString() ?? String.Empty).ToArray();

            // Dates use the current culture's short date pattern "d", and the birthday format
            // comes from a resource string. A DBNull cell becomes null in the output.
            SetValueOrEmpty(result, row, operationDateIndex, "d");
            SetValueOrEmpty(result, row, birthdayIndex, ResourceStrings.GetString(-936572083));

            // Any gender value other than the male one, including an empty cell, gets the second
            // resource text.
            if (genderIndex >= 0)
            {
                result[genderIndex] = StringValueOrDefault(row[genderIndex]) == genderMaleValue ? ResourceStrings.GetString(-936632398) : ResourceStrings.GetString(-936632438);
            }
            if (documentTypeIndex >= 0)
            {
                // Passport and identity card values get fixed Cyrillic codes, and any other value,
                // including an empty cell, gets a resource text.
                string element = StringValueOrDefault(row[documentTypeIndex]);
                if (element == documentTypePassportValue)
                {
                    result[documentTypeIndex] = "ПАСПОРТ";
                }
                else if (element == documentTypeIdentityCardValue)
                {
                    result[documentTypeIndex] = "ЛК";
                }
                else
                {
                    result[documentTypeIndex] = ResourceStrings.GetString(-936632362);
                }
            }

            // The lookup uses the already converted text, and a country that is not in the
            // dictionary keeps its original text.
            if (countryIndex >= 0 && countryLongToShortCodeDictionary.TryGetValue(StringValueOrDefault(result[countryIndex]), out string s))
            {
                result[countryIndex] = s;
            }

            SetValueOrEmpty(result, row, arrivalIndex, "d");
            SetValueOrEmpty(result, row, departureIndex, "d");

            if (documentNumberIndex >= 0)
            {
                string value = result[documentNumberIndex];
                // Values longer than 10 characters first lose all whitespace and are then cut to
                // 10, while shorter values keep their spaces. Example: "AB 123 456 789" (14 chars)
                // becomes "AB123456789" (11) and then "AB12345678".
                if (value != null && value.Length > 10) // Trune to 10 chars
                {
                    value = value.Filter(c => !Char.IsWhiteSpace(c));
                    if (value.Length > 10)
                    {
                        value = value.Substring(0, 10);
                    }
                    result[documentNumberIndex] = value;
                }
            }

            // The invariant culture makes the decimal separator a dot whatever the user's culture.
            SetValueOrEmpty(result, row, priceIndex, CultureInfo.InvariantCulture);

            return result;
        }

        /// <summary>
        /// Both overloads leave the slot untouched when the field is absent. This one formats
        /// dates, and the IFormatProvider overload formats doubles.
        /// </summary>
        private static void SetValueOrEmpty(string[] values, DataRow row, int index, string format)
        {
            if (index < 0)
            {
                return;
            }

            values[index] = FormatDate(row[index], format);
        }

        private static void SetValueOrEmpty(string[] values, DataRow row, int index, IFormatProvider format)
        {
            if (index < 0)
            {
                return;
            }

            values[index] = FormatDouble(row[index], format);
        }

        /// <summary>
        /// DBNull gives null and a null reference gives an empty string. Any other value must be a
        /// boxed DateTime, or the cast throws.
        /// </summary>
        private static string FormatDate(object value, string format)
        {
            if (value is DBNull)
            {
                return null;
            }

            return ((DateTime?)value)?.ToString(format) ?? String.Empty;
        }

        /// <summary>
        /// The same rules as FormatDate apply, except that the value must be a boxed double.
        /// </summary>
        private static string FormatDouble(object value, IFormatProvider format)
        {
            if (value is DBNull)
            {
                return null;
            }

            return ((double?)value)?.ToString(format) ?? String.Empty;
        }

        /// <summary>
        /// Treats DBNull and null alike, returning null for both; otherwise it uses ToString.
        /// </summary>
        private static string StringValueOrDefault(object value)
        {
            if (value is DBNull || value == null)
            {
                return null;
            }

            return value.ToString();
        }
    }
}
