/*
 * Copies single fields from the right-hand item onto the left-hand one, and loads both items'
 * operation counts into their Quantity properties for the dialog's count labels.
 */
using System;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business.Entities;
// ReSharper disable UnusedAnonymousMethodSignature

internal sealed partial class ItemComparisonDialog
{
    /// <summary>
    /// Started through DataHelper.FireAndForget from InitializeForm. Each count is the number of
    /// operations that reference that item id.
    /// </summary>
    private void UpdateOperationCountAndItems()
    {
        Int64 itemId = _oldItem.Id;

        Int64 newItemId = _newItem.Id;

        Int64 itemOpCount = DataProviderExtender.GetOperationsCountByItemId(itemId);

        Int64 newItemOpCount = DataProviderExtender.GetOperationsCountByItemId(newItemId);

        // The swap button can exchange the items while the counts load. If _oldItem no longer has
        // the id read above, the counts are stored crosswise so each count stays with its own
        // item.
        if(_oldItem.Id == itemId)
        {
            _oldItem.Quantity = itemOpCount;
            _newItem.Quantity = newItemOpCount;
        }
        else
        {
            _oldItem.Quantity = newItemOpCount;
            _newItem.Quantity = itemOpCount;
        }

        Warehouse.Component.ComponentHelper.Invoke(UpdateOperationCountLabels, false, false);
    }

    /// <summary>
    /// Rebuilds both labels from Quantity, where a negative value shows as the empty placeholder.
    /// </summary>
    private void UpdateOperationCountLabels()
    {
        _oldOperationCountLabel.Markup = GetOperationCountString(_oldItem.Quantity);
        _newOperationCountLabel.Markup = GetOperationCountString(_newItem.Quantity);
    }

    /// <summary>
    /// Each Merge method changes only the in-memory _oldItem. OnReplaceConfirmButtonClick commits
    /// it when _replacedWithNew is set.
    /// </summary>
    private void MergeItemsCode()
    {
        _oldItem.Code = _newItem.Code;
    }

    private void MergeItemsBarCode()
    {
        _oldItem.BarCode = _newItem.BarCode;
    }

    private void MergeItemsDescription()
    {
        _oldItem.Description = _newItem.Description;
    }

    private void MergeItemsWholesalePrice()
    {
        _oldItem.WholesalePrice = _newItem.WholesalePrice;
    }

    private void MergeItemsPriceGroup1()
    {
        _oldItem.PriceGroup1 = _newItem.PriceGroup1;
    }

    private void MergeItemsPriceGroup2()
    {
        _oldItem.PriceGroup2 = _newItem.PriceGroup2;
    }

    private void MergeItemsPriceGroup3()
    {
        _oldItem.PriceGroup3 = _newItem.PriceGroup3;
    }

    private void MergeItemsPriceGroup4()
    {
        _oldItem.PriceGroup4 = _newItem.PriceGroup4;
    }

    private void MergeItemsPriceGroup7()
    {
        _oldItem.PriceGroup7 = _newItem.PriceGroup7;
    }
}
