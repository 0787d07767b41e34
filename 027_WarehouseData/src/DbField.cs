namespace Warehouse.Data;

/// <summary>
/// A data field as queries and filters name it; StrongField is the field itself, and a
/// DataField converts to it.
/// </summary>
public class DbField : IEquatable<DbField>
{
    public DataField StrongField { get; }

    public DataField Field => StrongField;

    /// <summary>The name of a column that no DataField names (a report's own column), or null.</summary>
    public string Name { get; }

    public DbField(DataField field)
    {
        StrongField = field;
    }

    /// <summary>A column of the report's own, named by its expression.</summary>
    public DbField(string name) : this(DataField.NotSet, name)
    {
    }

    [Newtonsoft.Json.JsonConstructor]
    public DbField(DataField field, string name) : this(field)
    {
        Name = name;
    }

    // The columns of the extended reports (015) that are named by DbField.
    public static DbField BookedCount { get; } = new DbField(DataField.NotSet, "BookedCount");
    public static DbField BookingArrivalDate { get; } = new DbField(DataField.NotSet, "BookingArrivalDate");
    public static DbField BookingFullName { get; } = new DbField(DataField.NotSet, "BookingFullName");
    public static DbField BookingId { get; } = new DbField(DataField.NotSet, "BookingId");
    public static DbField BookingName { get; } = new DbField(DataField.NotSet, "BookingName");
    public static DbField BookingOperationStatus { get; } = new DbField(DataField.NotSet, "BookingOperationStatus");
    public static DbField BookingProcessingStatus { get; } = new DbField(DataField.NotSet, "BookingProcessingStatus");
    public static DbField BookingSubGroupsCount { get; } = new DbField(DataField.NotSet, "BookingSubGroupsCount");
    public static DbField BookingTags { get; } = new DbField(DataField.NotSet, "BookingTags");
    public static DbField BookingsCount { get; } = new DbField(DataField.NotSet, "BookingsCount");
    public static DbField ClearedCount { get; } = new DbField(DataField.NotSet, "ClearedCount");
    public static DbField DateValue { get; } = new DbField(DataField.NotSet, "DateValue");
    public static DbField FieldName { get; } = new DbField(DataField.NotSet, "FieldName");
    public static DbField HousekeepingNoteText { get; } = new DbField(DataField.NotSet, "HousekeepingNoteText");
    public static DbField InHouseCount { get; } = new DbField(DataField.NotSet, "InHouseCount");
    public static DbField LocationName { get; } = DataField.LocationName;
    public static DbField LocationOperationArrivalDate { get; } = DataField.LocationOperationArrivalDate;
    public static DbField LocationOperationArrivalDateOnly { get; } = new DbField(DataField.NotSet, "LocationOperationArrivalDateOnly");
    public static DbField LocationOperationDepartureDate { get; } = DataField.LocationOperationDepartureDate;
    public static DbField LocationSubGroupName { get; } = DataField.LocationSubGroupName;
    public static DbField LocationsCount { get; } = new DbField(DataField.NotSet, "LocationsCount");
    public static DbField NewValue { get; } = new DbField(DataField.NotSet, "NewValue");
    public static DbField OccupancyRate { get; } = new DbField(DataField.NotSet, "OccupancyRate");
    public static DbField OldValue { get; } = new DbField(DataField.NotSet, "OldValue");
    public static DbField OperationId { get; } = DataField.OperationId;
    public static DbField OperationName { get; } = DataField.OperationName;
    public static DbField OperationOfficialName { get; } = new DbField(DataField.NotSet, "OperationOfficialName");
    public static DbField PartnerCountryId { get; } = new DbField(DataField.NotSet, "PartnerCountryId");
    public static DbField PartnerDocumentExpiry { get; } = new DbField(DataField.NotSet, "PartnerDocumentExpiry");
    public static DbField PartnerDocumentId { get; } = new DbField(DataField.NotSet, "PartnerDocumentId");
    public static DbField PartnerDocumentType { get; } = DataField.PartnerDocumentType;
    public static DbField PartnerEMIOccupationRate { get; } = new DbField(DataField.NotSet, "PartnerEMIOccupationRate");
    public static DbField PartnerEMIRateCode { get; } = new DbField(DataField.NotSet, "PartnerEMIRateCode");
    public static DbField PartnerGroupName { get; } = new DbField(DataField.NotSet, "PartnerGroupName");
    public static DbField PartnerLocationName { get; } = new DbField(DataField.NotSet, "PartnerLocationName");
    public static DbField PartnerName { get; } = DataField.PartnerName;
    public static DbField RoomName { get; } = new DbField(DataField.NotSet, "RoomName");
    public static DbField RoomRateName { get; } = new DbField(DataField.NotSet, "RoomRateName");
    public static DbField RoomType { get; } = new DbField(DataField.NotSet, "RoomType");
    public static DbField TagFullName { get; } = new DbField(DataField.NotSet, "TagFullName");
    public static DbField UNIXTimestamp { get; } = new DbField(DataField.NotSet, "UNIXTimestamp");
    public static DbField UserLogin { get; } = new DbField(DataField.NotSet, "UserLogin");
    public static DbField MealCodeG1 { get; } = new DbField(DataField.NotSet, "MealCodeG1");
    public static DbField MealCodeG2 { get; } = new DbField(DataField.NotSet, "MealCodeG2");
    public static DbField MealCodeG3 { get; } = new DbField(DataField.NotSet, "MealCodeG3");
    public static DbField MealCodeG4 { get; } = new DbField(DataField.NotSet, "MealCodeG4");
    public static DbField MealCodeG1G2 { get; } = new DbField(DataField.NotSet, "MealCodeG1G2");
    public static DbField MealCodeG3G4 { get; } = new DbField(DataField.NotSet, "MealCodeG3G4");
    public static DbField AccommodationMealCodeG1 { get; } = new DbField(DataField.NotSet, "AccommodationMealCodeG1");
    public static DbField AccommodationMealCodeG2 { get; } = new DbField(DataField.NotSet, "AccommodationMealCodeG2");
    public static DbField AccommodationMealCodeG1G2 { get; } = new DbField(DataField.NotSet, "AccommodationMealCodeG1G2");

    public static implicit operator DbField(DataField field) => new DbField(field);

    public bool Equals(DbField other) => other is not null && other.StrongField == StrongField && other.Name == Name;
    public override bool Equals(object obj) => Equals(obj as DbField);
    public override int GetHashCode() => StrongField.GetHashCode();
    public static bool operator ==(DbField left, DbField right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(DbField left, DbField right) => !(left == right);
    public override string ToString() => Name ?? StrongField.ToString();
}
