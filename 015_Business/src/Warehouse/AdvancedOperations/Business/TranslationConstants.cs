namespace Warehouse.AdvancedOperations.Business
{
    /// <summary>The texts of the booking documents, translated by Translator under the group of the booking documents.</summary>
    public static class TranslationConstants
    {
        public const string BookingBill = "Booking bill";
        public const string BookingConfirmation = "Booking confirmation";
        public const string DateFormat = "Date";
        public const string DetailHeaderDate = "Date";
        public const string SpecificationRegistrationCard = "Registration card";
        public const string Room = "Room";
        public const string RegistrationNumber = "Registration number";
        public const string Sex = "Sex";
        public const string GuestFirstAndLastName = "First and last name";
        public const string GuestDocumentType = "Document type";
        public const string GuestDocumentNumber = "Document number";
        public const string GuestDocumentCountry = "Country of issue";
        public const string GuestPersonalNumber = "Personal number";
        public const string GuestNationality = "Nationality";
        public const string GuestBirthday = "Date of birth";
        public const string Arrival = "Arrival";
        public const string Departure = "Departure";
        public const string Sign = "Signature";
    }

    /// <summary>The groups the texts of TranslationConstants are translated under.</summary>
    public static class TranslationGroupConstants
    {
        public const string AdvancedOperationsBookingDocument = "Booking documents";
    }

    /// <summary>The keys of the values a booked location keeps in the change history: when it was checked in and out, and how many units were booked over the planned.</summary>
    public enum EntityPropertyKey
    {
        CheckInAt,
        CheckOutAt,
        BookedQty
    }

    /// <summary>The key of a change history's planned quantity.</summary>
    public enum ReportParamInternalName
    {
        Qty
    }
}
