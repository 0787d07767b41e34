/// <summary>
/// Carries one item-tag record as plain fields: item and category ids and names, a tag item id and
/// a tag value, each with a Get/Set pair and no checks. ItemTagEditDialog reads itemName as the tag
/// id, tagValue as the linked item's name and tagItemId as the item that holds the tag. The
/// read-only Name, ProductName and Description properties return itemName, tagValue and
/// categoryName under other names.
/// </summary>
internal sealed class ItemEditData
{
    private long itemId;
    private string itemName;
    private long categoryId;
    private string categoryName;
    private long tagItemId;
    private string tagValue;

    public long GetItemId() => itemId;

    public void SetItemId(long value) => itemId = value;

    public string GetItemName() => itemName;

    public void SetItemName(string value) => itemName = value;

    public long GetCategoryId() => categoryId;

    public void SetCategoryId(long value) => categoryId = value;

    public string GetCategoryName() => categoryName;

    public void SetCategoryName(string value) => categoryName = value;

    public long GetTagItemId() => tagItemId;

    public void SetTagItemId(long value) => tagItemId = value;

    public string GetTagValue() => tagValue;

    public void SetTagValue(string value) => tagValue = value;

    // What the tag list's columns and filter read: the tag id, the linked item's name and the template's name.
    public string Name => itemName;

    public string ProductName => tagValue;

    public string Description => categoryName;
}
