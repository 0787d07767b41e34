#region Using Directives

using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Localization;
using Warehouse.Data;
#endregion

namespace Warehouse.AdvancedOperations.Business.Operations
{
  /// <summary>
  /// An operation that tracks how much of a consigned quantity is still open.
  /// </summary>
  public interface IConsignable
  {
    double RemainingConsignedQuantity { get; set; }
  }

  /// <summary>
  /// How booking time is billed.
  /// </summary>
  public enum BillingInterval
  {
    Daily,
    Hourly,
    // The names the booking page gives the intervals.
    ByNight = Daily,
    Nights = Daily,
    Day = Daily,
    Hours = Hourly
  }

  /// <summary>
  /// What a booking's stays are found to be against its profile (Booking.ProfileEvaluate).
  /// </summary>
  public enum BookingEvaluationResult
  {
    Ok,
    /// <summary>A stay arrives when it departs: it has no time between.</summary>
    ArrivalAfterStay,
    /// <summary>A booking not saved yet arrives before the current time (before today, billed by the night).</summary>
    ArrivalBeforeCurrentTime,
    /// <summary>A stay departs before it arrives.</summary>
    DepartureBeforeArrival,
    /// <summary>A stay is shorter than the profile bills: an hour, or a night.</summary>
    PeriodIsOverTheMaximum
  }

  /// <summary>
  /// Flags, combinable with bitwise OR; each value is a distinct bit so a search can cover several
  /// sources at once.
  /// </summary>
  [Flags]
  public enum CrmActivitySearchSources
  {
    /// <summary>
    /// No sources; tests against other flags give false.
    /// </summary>
    None = 0,

    CustomFields = 1,
    ItemName = 2,
    SerialNumber = 4,
    LotName = 8,
    /// <summary>
    /// Union of every source; a new flag has to be added here too for All to include it.
    /// </summary>
    All = CustomFields | ItemName | SerialNumber | LotName,
    DefaultFields = None,
    Phone = 16,
    Email = 32,
    PartnerWeb = 64,
  }

  /// <summary>
  /// What a booked quantity is multiplied by: one unit, or the count of adults or children.
  /// </summary>
  public enum QuantityMultiplier
  {
    One,
    PerAdult,
    PerChild,
  }

  /// <summary>
  /// The days of a stay a package item is charged on, combinable; the default is every day.
  /// </summary>
  [Flags]
  public enum BookingFolioItemApplication
  {
    ActiveDay = 1,
    FirstDayOfStay = 2,
    LastDayOfStay = 4,
    IncludesSelectedDiscount = ActiveDay | FirstDayOfStay | LastDayOfStay,
  }
}

namespace Warehouse.AdvancedOperations.Business.CRM
{
  /// <summary>
  /// The entity a CRM field is attached to.
  /// </summary>
  public enum CrmTargetEntity
  {
    None,
    Partner,
  }

  /// <summary>
  /// Value type of a CRM custom field, which decides how it is entered and stored.
  /// </summary>
  public enum CrmFieldType
  {
    Text,
    LongText,
    Number,
    Date,
    DateTime,
    Dropdown,
    Partner,
    Boolean,
    Item,
    OrderNumber,
    PhoneNumber,
    SectionHeader,
    Integer = Number,
    TextArea = LongText,
    DropDownList = Dropdown,
    CheckBox = Boolean,
    DetailPicker = Item,
    SingleLineText = Text,
    ItemDetail = Item,
  }

  /// <summary>
  /// Item detail fields shown by CRM, combinable; values are powers of two so each has its own bit.
  /// </summary>
  [Flags]
  public enum CrmItemDetailFields
  {
    /// <summary>
    /// No item details selected.
    /// </summary>
    None = 0,

    SerialNumber = 1,
    ExpirationDate = 2,
    ProductionDate = 4,
    LotName = 8,
    LotLocation = 16,
    Serial = SerialNumber,
    Lot = LotName,
    Product = 32,
    Quantity = 64,
    UnitPrice = 128,
    DiscountAmount = 256,
    Note = 512,
  }
}
