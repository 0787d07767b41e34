namespace Warehouse.Data;

/// <summary>The kind of a group of entities (items, partners, locations) or of the entities it holds.</summary>
public enum GroupType
{
    None,
    All,
    General,
    Simple,
    Service,
    Services,
    CustomService,
    Template,
    Modifiers,
    Location,
    GroupAccount,
    OldApparel
}
