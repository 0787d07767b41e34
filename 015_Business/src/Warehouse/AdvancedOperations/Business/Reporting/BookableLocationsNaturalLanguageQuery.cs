/*
 * Defines four report queries on ReportQueryBase, covering booking history, general operation
 * history, location occupation and booked guest details. Each constructor sets the report Name and
 * adds any filters and sort order. ExecuteReport then produces the DataQueryResult in one of two
 * ways: a change-history translator looks up the stored operation number, or a DataQuery report
 * method receives literal strings and captions. The occupation report draws on the current booking
 * profile, and the guest details report draws on the workflow localization code. The guest details
 * report also builds its print object from the date filter on the result's query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Str = Warehouse.Data.Str;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    public class BookingChangeHistoryNaturalLanguageQuery : ReportQueryBase
    {
        #region Fields

        readonly long _bookingNumber;

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps the booking number for ExecuteReport and shows it in the report name through
        /// GetFormattedOperationNumber.
        /// </summary>
        public BookingChangeHistoryNaturalLanguageQuery(long bookingNumber)
        {
            this._bookingNumber = bookingNumber;

            Name = string.Format(Translator.GetString("Describe how the booking #{0} has changed."), Operation.GetFormattedOperationNumber(bookingNumber));

            this.AppendOrder(new Order(DataField.OperationFinishTimeField));
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Builds a new translator on each call and returns the descriptions for the stored booking
        /// number.
        /// </summary>
        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            BookingChangeHistoryTranslator bookingChangeHistoryTranslator = new BookingChangeHistoryTranslator();
            return bookingChangeHistoryTranslator.GetBookingChangeHistoryDescriptions(_bookingNumber);
        }


        #endregion
    }

    public class GeneralOperationChangeHistoryNaturalLanguageQuery : ReportQueryBase
    {
        #region Fields

        readonly long _operationNumber;
        private readonly OperationType _operationType;

        #endregion

        #region Constructors

        /// <summary>
        /// Both values are stored because the translator needs the type and the lookup needs the
        /// number; the name shows the type's display name and the formatted number.
        /// </summary>
        public GeneralOperationChangeHistoryNaturalLanguageQuery(long operationNumber, OperationType operationType)
        {
            this._operationNumber = operationNumber;
            this._operationType = operationType;

            Name = string.Format(Translator.GetString("Describe how the '{0}' #{1} has changed."),
                                       Translator.GetOperationTypeName(operationType),
                                       Operation.GetFormattedOperationNumber(operationNumber));

            this.AppendOrder(new Order(DataField.OperationFinishTimeField));
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// A fresh translator is made on each call with the stored operation type, then asked for
        /// the history of the stored number.
        /// </summary>
        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            GeneralOperationChangeHistoryTranslator bookingChangeHistoryTranslator = new GeneralOperationChangeHistoryTranslator(this._operationType);
            return bookingChangeHistoryTranslator.GetOperationChangeHistoryDescriptions(this._operationNumber);
        }


        #endregion
    }

    public class ReportBookableLocations : ReportQueryBase
    {
        #region Constructors

        private readonly BookingProfile _bookingProfile;

        /// <summary>
        /// Reads the current booking profile once. Its location names label the report and the
        /// filter captions, and its settings drive ExecuteReport.
        /// </summary>
        public ReportBookableLocations()
        {
            _bookingProfile = BookingProfile.GetCurrent();

            Name = String.Format(Translator.GetString("{0} Occupation", ResourceStrings.GetString(-936635433)), _bookingProfile.LocationPluralName);

            // Adds a date range filter on DateField, then location filters whose captions are
            // built from the profile's location names, with the first letter raised by
            // ToFirstUpper.
            AppendFilter(new FilterDateRange(true, false, DataFilterLabel.Dates, DataField.DateField));
            AppendFiltersForLocation(true, true, false, false, Str.ToFirstUpper(_bookingProfile.LocationSingleName),
                Str.ToFirstUpper(String.Format(Translator.GetString("{0} Setup Type", ResourceStrings.GetString(-936635433)), _bookingProfile.LocationPluralName)), Str.ToFirstUpper(String.Format(Translator.GetString("{0} kind", ResourceStrings.GetString(-936573393)), _bookingProfile.LocationSingleName)), true, false);

            AppendOrder(new Order(DataField.LocationNameField));
        }

        #endregion

        #region Overrides

        public override string HelpFile
        {
            get
            {
                return "reports_occupation_rooms";
            }
        }

        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            // Collects the TagId of every location type setting in the profile as the list of
            // statuses passed to the query.
            List<Int64> bookableLocationStatuses = _bookingProfile.LocationTypesSettings.Select(it => it.TagId).ToList();
            // The first argument is true only when the profile bills daily. The three literal
            // strings pass through unchanged, and the last three captions are built from the
            // profile's singular and plural location names and passed through ToFirstUpper.
            return dataQuery.ReportBookableLocations(_bookingProfile.BillingInterval == BillingInterval.Daily, bookableLocationStatuses, "booking", "booking_guest", "booking_item",
                Str.ToFirstUpper(_bookingProfile.LocationSingleName),
                Str.ToFirstUpper(String.Format(Translator.GetString(ResourceStrings.GetString(-936635755), ResourceStrings.GetString(-936635433)), _bookingProfile.LocationPluralName)),
                Str.ToFirstUpper(String.Format(Translator.GetString(ResourceStrings.GetString(-936635771), ResourceStrings.GetString(-936573393)), _bookingProfile.LocationSingleName)));
        }

        public override string ReportType
        {
            get { return "booking"; }
        }

        public override string ReportTypeName
        {
            get { return "Bookings"; }
        }

        #endregion
    }

    public class ReportBookedGuestsDetails : ReportQueryBase
    {
        public ReportBookedGuestsDetails()
        {
            // True only when LocalizationCode is "CA" or "TW"; the flag is passed as the first
            // argument of every filter below.
            bool isNotEnglish = BusinessDomain.WorkflowManager.LocalizationCode.IsIn("CA", "TW");
            Name = Translator.GetString("Booked Guests Details");

            AppendFilter(new FilterRange(isNotEnglish, true, DataFilterLabel.AccountIds, DataField.AccountIdField));
            AppendFilter(new FilterDateRange(isNotEnglish, true, DataFilterLabel.Dates, DataField.DateField));
            AppendFilter(new FilterFind(isNotEnglish, true, DataFilterLabel.Criterion, DataField.FindsField));
            AppendFilter(new FilterChoose<String>(isNotEnglish, true, Translator.GetAllCountryCodeFilters(), DataFilterLabel.Coincidences,
                    DataField.CoincidencesField));
        }

        public override string HelpFile
        {
            get
            {
                return "reports_booking_details";
            }
        }

        public override string ReportType
        {
            get { return "booking"; }
        }

        public override string ReportTypeName
        {
            get { return "Booking details"; }
        }

        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            // Passes three literal strings plus the static type ids of the country, document issue
            // country, document, gender and birthday partner properties, each turned into a
            // string.
            return dataQuery.ReportBookedGuestsDetails(
                "booking", "booking_guest", "guest", PartnerCountryProperty.StaticTypeId.ToString(),
                PartnerDocumentIssueCountryProperty.StaticTypeId.ToString(),
                PartnerDocumentProperty.StaticTypeId.ToString(),
                PartnerGenderProperty.StaticTypeId.ToString(),
                PartnerBirthdayProperty.StaticTypeId.ToString());
        }

        /// <summary>
        /// Takes the report period from the query's date filter. When no filter covers DateField,
        /// both dates stay null and the report is built without them.
        /// </summary>
        public override Report GetReportPrintObject(DataQueryResult queryResultSet)
        {
            DateTime? firstDate = null;
            DateTime? lastDate = null;

            // Takes the first filter whose FilteredFields contains DateField. Its Values must then
            // be an object array holding the start at index 0 and the end at index 1, and a null
            // element casts to a null date.
            var filterDateRange = queryResultSet.Query.Filters.FirstOrDefault(a => a.FilteredFields.Any(d => d == DataField.DateField));
            if (filterDateRange != null)
            {
                firstDate = (DateTime?)((object[])filterDateRange.Values)[0];
                lastDate = (DateTime?)((object[])filterDateRange.Values)[1];
            }
            return new BookedGuestsDetailsReport(firstDate, lastDate);
        }
    }
}
