/// <summary>
/// Kinds of data entity the advanced operations act on.
/// </summary>
enum EntityKind
{
    Partners,
    Items,
    ItemsAvailability,
    Users,
    Locations,
    Currencies,
    VatGroups,
    Workstations,
    Recipes,
    PriceRules,
    PaymentTypes,
    PaymentAccounts,
    PaymentAccountRules,
    TurnoverTypes,
    Vouchers,
    GeneralSettings,
    UserSettings,
    WorkstationSettings,
    Operations
}
