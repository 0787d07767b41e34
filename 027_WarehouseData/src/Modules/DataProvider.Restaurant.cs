namespace Warehouse.Data;

/// <summary>
/// The restaurant's combo menus (Warehouse.Business.Entities.ComboDefinition): the choice groups
/// of a combo item and the options of each group.
/// </summary>
public abstract partial class DataProvider
{
    /// <summary>Deletes the item's groups and their options.</summary>
    public void DeleteComboDefinition(long itemId)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM combo_options WHERE GroupId IN (SELECT ID FROM combo_groups WHERE ItemId = @item)", new DbParam("item", itemId));
        ExecuteNonQuery("DELETE FROM combo_groups WHERE ItemId = @item", new DbParam("item", itemId));
        transaction.Complete();
    }

    public void AddUpdateComboGroup<T>(T group) => SaveEntity("combo_groups", group);

    public void AddUpdateComboOption<T>(T option) => SaveEntity("combo_options", option);

    /// <summary>The groups of the combo item in their order, or of every combo item with null.</summary>
    public T[] GetComboGroups<T>(long? itemId) =>
        GetEntities<T>("combo_groups", "@item IS NULL OR ItemId = @item", "ItemId, SortOrder, ID", new DbParam("item", itemId)).ToArray();

    /// <summary>The options of the combo item's groups, or of every combo item with null.</summary>
    public T[] GetComboOptions<T>(long? itemId) =>
        GetEntities<T>("combo_options", "@item IS NULL OR GroupId IN (SELECT ID FROM combo_groups WHERE ItemId = @item)", "GroupId, SortOrder, ID",
            new DbParam("item", itemId)).ToArray();
}
