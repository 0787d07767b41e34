/*
 * Enumerates the kinds of filter a StaticFilter can carry. StaticFilter serialises the value by
 * name through StringEnumConverter, so renaming a member changes the stored JSON, while the
 * explicit numbers keep ordinal values fixed.
 */
namespace Warehouse.ReportDesigner {
    public enum FilterType {
        Empty = 0,
        DateRange = 1,
        DateTimeRange = 2,
        DateTimeCompare = 3,
        Compare = 4,
        Range = 5,
        Find = 6,
        OperationTypes = 7,
        OperationTypesAndCorrections = 8,
        OperationTypesWithPayments = 9,
        DocumentTypes = 10,
        PriceGroupTypes = 11,
        BasePaymentTypes = 12,
        PaymentTypes = 13,
        PartnerTypes = 14,
        ItemTypes = 15,
        UserAccessLevel = 16,
        TurnoverTypes = 17,
        TurnoverDirection = 18,
        SignTypes = 19,
        PaymentModes = 20,
        GroupName = 21,
        TagName = 22,
        TimeRange = 23,
        BookingStatuses = 24,
        OperationStatuses = 25,
        CountryCodes = 26,
        OperationTypeCategories = 27,
    }
}
