using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// The lists the exchangers walk: the groups of items, partners and locations, and the ids of
/// the goods, partners and locations that are not deleted.
/// </summary>
public abstract partial class DataProvider
{
    private const string GroupColumns = "ID AS Id, Code, Name, ParentCode, Guid";

    public List<T> GetAllGoodsGroups<T>() => ExecuteList<T>($"SELECT {GroupColumns}, Nomrev FROM goodsgroups ORDER BY Code, ID");

    public List<T> GetAllPartnersGroups<T>() => ExecuteList<T>($"SELECT {GroupColumns} FROM partnersgroups ORDER BY Code, ID");

    public List<T> GetAllPointsOfSaleGroups<T>() => ExecuteList<T>($"SELECT {GroupColumns} FROM objectsgroups ORDER BY Code, ID");

    public List<int> GetAllPointsOfSaleIDs() => ExecuteList<int>("SELECT ID FROM objects WHERE Deleted = 0 ORDER BY ID");

    /// <summary>
    /// The goods of the projects (a comma list of numbers; empty for all) newer than the revision,
    /// two columns of ints: ID and Nomrev; at revision 0 those that are not deleted.
    /// </summary>
    public DataQueryResult IdGoods(DataQuery query, long revision, string projects) => RevisionIds(query, "goods", revision, "ProektID", projects);

    /// <summary>The partners newer than the revision, as <see cref="IdGoods"/> lists the goods.</summary>
    public DataQueryResult IdPartners(DataQuery query, uint revision) => RevisionIds(query, "partners", revision);
}

public abstract partial class DataProvider
{
    /// <summary>The good with the id, as T with the item's property names; null when there is none.</summary>
    public T GetItemById<T>(long id) => ExecuteObject<T>(@"SELECT ID AS Id, Code, BarCode1 AS BarCode, BarCode2, BarCode3, Name, Name2, Measure1 AS MUnit,
            Ratio AS MUnitRatio, PriceIn AS Cost, PriceOut2 AS RetailPrice, TaxGroup AS VatGroupId, Type, GroupID AS GroupId, Deleted, Guid
          FROM goods WHERE ID = @id", new DbParam("id", id));

    /// <summary>The measuring units the goods that are not deleted are measured in, by name, as T with a Name.</summary>
    public List<T> GetAllMeasUnits<T>() => ExecuteList<T>("SELECT DISTINCT Measure1 AS Name FROM goods WHERE Deleted = 0 AND Measure1 <> @empty ORDER BY Measure1",
        new DbParam("empty", string.Empty));
}
